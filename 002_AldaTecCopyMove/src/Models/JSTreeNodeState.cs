/*
 * Open, disabled and selected flags of a tree node, all false by default.
 */
namespace AldaTec.CopyMove.Models
{
	public class JSTreeNodeState
	{
		public bool opened;
		public bool disabled;
		public bool selected;

		public JSTreeNodeState()
		{
		}
		public JSTreeNodeState(bool opened, bool disabled, bool selected)
		{
			this.opened = opened;
			this.disabled = disabled;
			this.selected = selected;
		}
	}
}
