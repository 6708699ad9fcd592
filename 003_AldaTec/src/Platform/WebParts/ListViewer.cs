/*
 * Web part that renders SharePoint list items through an XSL view. CreateChildControls builds an
 * XslView only when a list URL is set, configuring the XSL link, optional 15-minute XSL caching
 * and grouping. It gives the view a ListDataSource built from the properties. PreRender data-binds
 * the view and reports ListDataSourceException through SetError. Semicolon-separated view and
 * order-by fields are split into lists, and query string values are substituted into the where
 * expression.
 */
using System;
using Microsoft.SharePoint.WebPartPages;
using System.Web.UI.WebControls.WebParts;
using System.ComponentModel;
using AldaTec.Platform.WebControls;

namespace AldaTec.Platform.WebParts
{
	/// <summary>
	/// A web part to display content from a SharePoint list.
	/// </summary>
	public class ListViewer : BRIRERELWebPart
	{
        /// <summary>
        /// Defaults to 5 rows; zero leaves the data source's own row limit in place.
        /// </summary>
        private uint rowLimit = 5;

		public ListViewer()
		{
		}

		#region Public properties

		[WebBrowsable(true),
		 DisplayName("List URL"),
		 WebDisplayName("List URL"),
		 Category("List Viewer"),
         Description("Please specify the URL of a SharePoint list"),
		 Personalizable(true),
		 WebPartStorage(Storage.Shared)]
		public string ListUrl { get; set; }


		[WebBrowsable(true),
		 DisplayName("XSL URL"),
		 WebDisplayName("XSL URL"),
		 Category("List Viewer"),
        Description("Please specify the URL of an XSL file"),
		 Personalizable(true),
		 WebPartStorage(Storage.Shared)]
		public string XslUrl { get; set; }


		[WebBrowsable(true),
		 DisplayName("View Fields"),
		 WebDisplayName("View Fields"),
		 Category("List Viewer"),
		 Description("Please specify one or more field names separated by semi-colon"),
 		 Personalizable(true),
		 WebPartStorage(Storage.Shared)]
		public string ViewFields { get; set; }


		[WebBrowsable(true),
		 DisplayName("Expression"),
		 WebDisplayName("Expression"),
		 Category("List Viewer"),
		 Personalizable(true),
		 WebPartStorage(Storage.Shared)]
		public string WhereExpression { get; set; }


		[WebBrowsable(true),
		 DisplayName("Order By Fields"),
		 WebDisplayName("Order By Fields"),
		 Category("List Viewer"),
		 Description("Please specify one or more field names separated by semi-colon"),
		 Personalizable(true),
		 WebPartStorage(Storage.Shared)]
		public string OrderByFields { get; set; }


		[WebBrowsable(true),
		 DisplayName("Group By Field"),
		 WebDisplayName("Group By Fields"),
		 Category("List Viewer"),
		 Description("Please specify the name of the field to group the results by"),
		 Personalizable(true),
		 WebPartStorage(Storage.Shared)]
		public string GroupByField { get; set; }


		[WebBrowsable(true),
		 DisplayName("Row Limit"),
		 WebDisplayName("Row Limit"),
		 Category("List Viewer"),
		 Description("Please the maximum number of rows"),
		 Personalizable(true),
		 WebPartStorage(Storage.Shared)]
		public uint RowLimit
		{
			get { return rowLimit; }
			set { rowLimit = value; }
		}

		[WebBrowsable(true),
		 DisplayName("Cache XSL"),
		 WebDisplayName("Cache XSL"),
		 Category("List Viewer"),
		 Personalizable(true),
		 WebPartStorage(Storage.Shared)]
		public bool CacheXsl { get; set; }

		#endregion

        /// <summary>
        /// Null when no list URL is set, in which case PreRender binds nothing.
        /// </summary>
        private XslView view;

		#region Control life cycle events

		protected override void OnInit(System.EventArgs e)
		{
			base.OnInit(e);
			this.PreRender += new System.EventHandler(WebPart_PreRender);
		}

		protected override void CreateChildControls()
		{
			base.CreateChildControls();

            if (!string.IsNullOrEmpty(ListUrl))
            {
                view = new XslView();
                if (!string.IsNullOrEmpty(XslUrl))
                {
                    view.XslLink = XslUrl;
                }

                if (CacheXsl)
                {
                    // When CacheXsl is off the duration is not set, leaving the view's own
                    // default.
                    view.XslCacheDuration = TimeSpan.FromMinutes(15);
                }

                // Passed as is, possibly null; BuildListDataSource adds the same field to the view
                // fields so the data carries it.
                view.GroupByColumn = GroupByField;

                view.DataSource = BuildListDataSource();
                this.Controls.Add(view);
            }
		}

		private void WebPart_PreRender(object sender, EventArgs e)
		{
			try
			{
                if (view != null)
                {
                    // Only ListDataSourceException is caught; other exceptions from binding
                    // propagate to the page.
                    view.DataBind();
                }
			}
            catch (ListDataSourceException dve)
            {
                SetError(dve.Message, dve);
            }
		}

		#endregion

		#region Initialize

		private ListDataSource BuildListDataSource()
		{
            ListDataSource lin = new ListDataSource();

            if (!string.IsNullOrEmpty(ListUrl))
            {
                lin.ListUrl = ListUrl;
            }

            if (!string.IsNullOrEmpty(WhereExpression))
            {
                // Each query string key in braces is replaced by its value. Example: "Status =
                // {s}" with request ?s=Open becomes "Status = Open". Placeholders with no matching
                // key stay as written.
                string exp = WhereExpression;

                //replace query parameters
                foreach (string key in this.Page.Request.QueryString.Keys)
                {
                    string val = this.Page.Request.QueryString[key];
                    string ph = "{" + key + "}";
                    exp = exp.Replace(ph, val);
                }

                lin.WhereExpression = exp;
            }

            if (!string.IsNullOrEmpty(ViewFields))
            {
                // Split on ';' without trimming, so "Title; Author" yields "Title" and " Author"
                // with its leading space, and a trailing semicolon adds an empty name.
                lin.ViewFields.AddRange(ViewFields.Split(';'));
            }

            // Contains is an exact match, so the group field is added unless it is already listed
            // with the same spelling.
            if (!string.IsNullOrEmpty(GroupByField) && !lin.ViewFields.Contains(GroupByField))
            {
                lin.ViewFields.Add(GroupByField);
            }

            if (!string.IsNullOrEmpty(OrderByFields))
            {
                lin.OrderByFields.AddRange(OrderByFields.Split(';'));
            }

            // RowLimit is unsigned, so only zero skips this.
            if (rowLimit > 0)
            {
                lin.RowLimit = rowLimit;
            }

            return lin;
		}

		#endregion
	}
}
