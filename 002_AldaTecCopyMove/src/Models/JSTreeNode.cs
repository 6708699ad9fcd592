/*
 * Tree node whose id is either given as a string or formatted from a GUID as 32 hex digits, with a
 * new GUID when none is given.
 */
using System;

namespace AldaTec.CopyMove.Models
{
	public class JSTreeNode
	{
		public string id;
		public string text;
		public string icon;
		public string type;
		public JSTreeNodeState state;
		public JSTreeNodeAttributes li_attr;
		public JSTreeNodeAttributes a_attr;

		public JSTreeNode()
		{
			this.id = Guid.NewGuid().ToString("N");
		}
		public JSTreeNode(Guid id)
		{
			this.id = id.ToString("N");
		}
		public JSTreeNode(string id)
		{
			this.id = id;
		}
		public void ClearMenu(JSTreeMenuMask mask)
		{
			// Clears only the mask's bits, and a_attr must be assigned first or this throws.
			this.a_attr.menu &= ~(int)mask;
		}
	}
}
