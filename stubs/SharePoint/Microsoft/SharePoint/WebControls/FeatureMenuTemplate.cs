// Stand-in for SharePoint Server 2013: the part of a menu that the active features' custom actions (ControlClass) fill.
namespace Microsoft.SharePoint.WebControls
{
    using System;
    using System.Web.UI;
    using System.Xml.Linq;
    using Microsoft.SharePoint.StandIn;

    public class FeatureMenuTemplate : Control
    {
        public string Location { get; set; }

        public string GroupId { get; set; }

        protected override void CreateChildControls()
        {
            SPContext context = SPContext.Current;
            foreach (XElement action in FeatureElements.CustomActions(context, this.Location, context == null ? null : context.List))
            {
                if (!string.IsNullOrEmpty(this.GroupId) && !string.Equals((string)action.Attribute("GroupId"), this.GroupId, StringComparison.OrdinalIgnoreCase))
                {
                    continue;
                }

                Control control = FeatureElements.CreateControl(action);
                if (control != null)
                {
                    this.Controls.Add(control);
                }
            }
        }

        protected override void OnInit(EventArgs e)
        {
            base.OnInit(e);
            this.EnsureChildControls();
        }
    }
}
