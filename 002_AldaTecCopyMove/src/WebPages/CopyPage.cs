/*
 * Shows the copy form for the items a user picked in a source list and hands the submit over to
 * the run page. During init the copy button is rendered disabled and set to post across to
 * Run.aspx with Operation=Copy, so the copy starts there and not on this page. On load, once the
 * base page has a source list, the two title literals and the description are filled from
 * localized resources built around the list title, and the grid header shows the source folder's
 * server-relative URL.
 */
using System;
using System.Web.UI;
using System.Web.UI.WebControls;
using Microsoft.SharePoint.WebControls;
using AldaTec.Platform.WebPages;

namespace AldaTec.CopyMove.WebPages
{
    public class CopyPage : UserInputPage
    {
        protected EncodedLiteral titleLiteral1;
        protected EncodedLiteral titleLiteral2;
        protected EncodedLiteral descriptionLiteral;
        protected Button copyButton;

        public CopyPage()
        {
        }

        #region Page controls behavior

        protected override void OnInit(EventArgs e)
        {
            base.OnInit(e);

            this.Load += Page_Load;

            if (copyButton != null)
            {
                // The disabled attribute is written into the rendered HTML, so the button cannot
                // be clicked in the browser until it is enabled again on the client.
                copyButton.Attributes["disabled"] = "true";
                copyButton.PostBackUrl = "Run.aspx?Operation=Copy";
            }
        }

        private void Page_Load(object sender, EventArgs e)
        {
            if (sourceList != null)
            {
                InitializeTitles();
            }
        }

        private void InitializeTitles()
        {
            string title = Resources.Get("CopyPage_Title", sourceList.Title);
            if (title != null)
            {
                if (titleLiteral1 != null)
                {
                    titleLiteral1.Text = title;
                }
                if (titleLiteral2 != null)
                {
                    titleLiteral2.Text = title;
                }
            }
            string description = Resources.Get("CopyPage_Description", sourceList.Title);
            if (description != null && descriptionLiteral != null)
            {
                descriptionLiteral.Text = description;
            }
            // This needs both the header literal and the source folder; the folder URL fills the
            // template's first format slot.
            if (gridViewHeaderLiteral != null && sourceListFolder != null)
            {
                string template = Resources.GetString("CopyPage_GridViewHeaderText");
                gridViewHeaderLiteral.Text = string.Format(template, sourceListFolder.ServerRelativeUrl);
            }
        }
        #endregion
    }
}
