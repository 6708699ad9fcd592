/*
 * Whether a transaction copies or moves; DoCopyMove receives Copy or Move, never Unknown.
 */
using System.Xml.Serialization;

namespace AldaTec.CopyMove
{
	public enum OperationType
	{
		Unknown = 0,
		Copy = 1,
		Move = 2
	}
}
