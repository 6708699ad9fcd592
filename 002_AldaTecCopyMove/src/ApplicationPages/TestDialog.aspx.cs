/*
 * Diagnostic page that lists every query-string and form parameter of the request in two labels.
 * Each parameter appears as an HTML-encoded "key = value" line.
 */
namespace AldaTec.CopyMove.ApplicationPages
{
    using System;
    using System.Web;
    using System.Web.UI.WebControls;

    public class TestDialog : DialogPage
    {
        protected Label UrlParamsLabel;
        protected Label FormParamsLabel;

        public TestDialog()
        {
            this.Load += this.PageLoad;
        }

        private void PageLoad(object sender, EventArgs e)
        {
            // A label keeps its markup default when its collection is empty. Keys and values are
            // HTML-encoded, while the <br/> separators stay as markup.
            if (this.Page.Request.QueryString.Count > 0)
            {
                this.UrlParamsLabel.Text = string.Empty;
                foreach (string key in this.Page.Request.QueryString.AllKeys)
                {
                    this.UrlParamsLabel.Text += HttpUtility.HtmlEncode(key);
                    this.UrlParamsLabel.Text += @" = ";
                    this.UrlParamsLabel.Text += HttpUtility.HtmlEncode(this.Page.Request.QueryString[key]);
                    this.UrlParamsLabel.Text += @"<br/>";
                }
            }

            if (this.Page.Request.Form.Count > 0)
            {
                this.FormParamsLabel.Text = string.Empty;
                foreach (string key in this.Page.Request.Form.AllKeys)
                {
                    this.FormParamsLabel.Text += HttpUtility.HtmlEncode(key);
                    this.FormParamsLabel.Text += @" = ";
                    this.FormParamsLabel.Text += HttpUtility.HtmlEncode(this.Page.Request.Form[key]);
                    this.FormParamsLabel.Text += @"<br/>";
                }
            }
        }
    }
}
