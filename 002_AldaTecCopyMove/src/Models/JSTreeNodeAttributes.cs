/*
 * Node attributes: a value, a sort key and a menu bit field that SetMenu adds bits to and
 * JSTreeNode.ClearMenu removes bits from.
 */
namespace AldaTec.CopyMove.Models
{
	public class JSTreeNodeAttributes
	{
		public string value;
		public string sort;
		public int menu;

		public JSTreeNodeAttributes()
		{
		}
		public JSTreeNodeAttributes(string value, JSTreeMenuMask menu = JSTreeMenuMask.None)
		{
			this.value = value;
			this.menu = (int)menu;
		}
		internal void SetMenu(JSTreeMenuMask mask)
		{
			this.menu |= (int)mask;
		}
	}
}
