/*
 * Tree node that carries its children inline and starts opened; the copying constructor takes over
 * the source node's fields, including its state object.
 */
using System.Collections.Generic;

namespace AldaTec.CopyMove.Models
{
	public class JSTreeNodeWithChildren : JSTreeNode
	{
		public List<JSTreeNode> children = new List<JSTreeNode>();

		public JSTreeNodeWithChildren()
		{
			this.state = new JSTreeNodeState(true, false, false);
		}
		public JSTreeNodeWithChildren(string id)
			: base(id)
		{
			this.state = new JSTreeNodeState(true, false, false);
		}
		public JSTreeNodeWithChildren(JSTreeNode node)
			: base(node.id)
		{
			this.text = node.text;
			this.icon = node.icon;
			this.type = node.type;
			this.state = node.state;
			this.li_attr = node.li_attr;
			this.a_attr = node.a_attr;
			// state is the same object as node.state, so this also opens the source node, and a
			// null source state throws here.
			this.state.opened = true;
		}
	}
}
