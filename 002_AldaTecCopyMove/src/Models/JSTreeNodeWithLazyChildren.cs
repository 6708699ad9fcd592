/*
 * Tree node that starts closed and marks its children with a true flag instead of a list.
 */
using System;

namespace AldaTec.CopyMove.Models
{
	public class JSTreeNodeWithLazyChildren : JSTreeNode
	{
		public bool children = true;

		public JSTreeNodeWithLazyChildren()
		{
			this.state = new JSTreeNodeState(false, false, false);
		}
		public JSTreeNodeWithLazyChildren(string id)
			: base(id)
		{
			this.state = new JSTreeNodeState(false, false, false);
		}
		public JSTreeNodeWithLazyChildren(Guid id)
			: this(id.ToString("N"))
		{
		}
		public JSTreeNodeWithLazyChildren(JSTreeNode node)
			: base(node.id)
		{
			this.text = node.text;
			this.icon = node.icon;
			this.type = node.type;
			this.state = node.state;
			this.li_attr = node.li_attr;
			this.a_attr = node.a_attr;
			// state is shared with the source, so the source node is closed as well, and a null
			// source state throws here.
			this.state.opened = false;
		}
	}
}
