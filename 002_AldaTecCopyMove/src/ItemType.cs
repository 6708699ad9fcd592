/*
 * The kind of entry being handled; Unknown, which is zero, is the value of an unset field.
 */
using System.Xml.Serialization;

namespace AldaTec.CopyMove
{
	public enum ItemType
	{
		Unknown = 0,
		Folder = 1,
		File = 2,
		Item = 3
	}
}
