// Stand-in for SharePoint Server 2013: the field control of multi-choice fields (one check box a choice).
namespace Microsoft.SharePoint.WebControls
{
    using System.Linq;
    using System.Web.UI;
    using System.Web.UI.WebControls;

    public class CheckBoxChoiceField : BaseFieldControl
    {
        /// <summary>
        /// Only the field's choices get a check box here, whereas SharePoint also adds a fill-in
        /// box when the field allows fill-in choices.
        /// </summary>
        protected override void CreateInputs(Control container)
        {
            var list = new CheckBoxList { ID = "CheckBoxList" };
            var field = this.Field as SPFieldMultiChoice;
            if (field != null)
            {
                foreach (string choice in field.Choices)
                {
                    list.Items.Add(choice);
                }
            }

            container.Controls.Add(list);
        }

        protected override bool HasPostedValue()
        {
            return true;
        }

        protected override object ReadValue()
        {
            var value = new SPFieldMultiChoiceValue();
            foreach (ListItem item in ((CheckBoxList)this.TemplateContainer.FindControl("CheckBoxList")).Items.Cast<ListItem>().Where(i => i.Selected))
            {
                value.Add(item.Value);
            }

            return value.Count == 0 ? null : value;
        }

        protected override void WriteValue(object value)
        {
            var choices = value as SPFieldMultiChoiceValue ?? new SPFieldMultiChoiceValue(value == null ? null : value.ToString());
            foreach (ListItem item in ((CheckBoxList)this.TemplateContainer.FindControl("CheckBoxList")).Items)
            {
                item.Selected = Enumerable.Range(0, choices.Count).Any(i => choices[i] == item.Value);
            }
        }
    }
}
