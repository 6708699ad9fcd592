/*
 * Plain list of tree nodes with no members of its own.
 */
using System.Collections.Generic;

namespace AldaTec.CopyMove.Models
{
	public class JSTreeNodeList : List<JSTreeNode>
	{
	}
}
