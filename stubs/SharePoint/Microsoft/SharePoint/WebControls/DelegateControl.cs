// Stand-in for SharePoint Server 2013: a place on a page that the active features fill with their controls (Control elements).
namespace Microsoft.SharePoint.WebControls
{
    using System;
    using System.Linq;
    using System.Web.UI;
    using System.Xml.Linq;
    using Microsoft.SharePoint.StandIn;

    public class DelegateControl : Control
    {
        public string ControlId { get; set; }

        public bool AllowMultipleControls { get; set; }

        /// <summary>
        /// The controls of the Control elements with this id, lowest Sequence first; only the first
        /// unless multiple controls are allowed.
        /// </summary>
        protected override void CreateChildControls()
        {
            var elements = FeatureElements.Active(SPContext.Current)
                .Where(e => e.Name == FeatureElements.Ns + "Control" && string.Equals((string)e.Attribute("Id"), this.ControlId, StringComparison.OrdinalIgnoreCase))
                .OrderBy(e => (int?)e.Attribute("Sequence") ?? 0)
                .ToList();
            foreach (XElement element in this.AllowMultipleControls ? elements : elements.Take(1).ToList())
            {
                Control control = FeatureElements.CreateControl(element);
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
