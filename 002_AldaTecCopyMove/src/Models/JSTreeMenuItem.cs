/*
 * One context-menu entry, where submenu nests another keyed menu to any depth.
 */
namespace AldaTec.CopyMove.Models
{
	public class JSTreeMenuItem
	{
		public string label;
		public string action;
		public string icon;
		public bool separator_before;
		public bool separator_after;
		public JSTreeMenu submenu;
	}
}
