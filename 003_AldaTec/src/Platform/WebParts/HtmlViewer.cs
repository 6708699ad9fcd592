/*
 * Web part that shows the body of an HTML file stored in SharePoint. In PreRender it opens the
 * site and web for the configured URL, reads the file and keeps the text between the body tags. It
 * then replaces ~sitecollection and ~site tokens with server-relative paths and shows the result
 * unencoded in a literal. URL, file-not-found and SharePoint errors go through SetError and leave
 * the literal without text.
 */
using System.Runtime.InteropServices;
using System.Text;
using System.Web.UI.WebControls.WebParts;
using System.ComponentModel;
using Microsoft.SharePoint;
using Microsoft.SharePoint.WebControls;
using Microsoft.SharePoint.WebPartPages;
using System.IO;

namespace AldaTec.Platform.WebParts
{
	[Guid("0EE94666-B4AB-4d2e-88F1-BCE2987C7A87")]
	public class HtmlViewer : BRIRERELWebPart
	{
		private EncodedLiteral literal;

		[WebBrowsable(true),
		 DisplayName("Page URL"),
		 WebDisplayName("Page URL"),
		 Category("Html Viewer Web Part"),
		 Description("Please specify the URL of a HTML file"),
		 Personalizable(true),
		 WebPartStorage(Storage.Shared)]
		public string PageUrl { get; set; }

		public HtmlViewer()
		{
		}

		protected override void OnInit(System.EventArgs e)
		{
			base.OnInit(e);
			this.PreRender += WebPart_PreRender;
		}

		protected override void CreateChildControls()
		{
			base.CreateChildControls();

			literal = new EncodedLiteral();
			literal.EncodeMethod = SPEncodeMethod.NoEncode;
			Controls.Add(literal);
		}

		private void WebPart_PreRender(object sender, System.EventArgs e)
		{
			if (!string.IsNullOrEmpty(PageUrl))
			{
				literal.Text = GetPageFromUrl(PageUrl);
			}
		}

		private string GetPageFromUrl(string pageUrl)
		{
			BRIRERELUrl spPageUrl = null;
			SPSite parentSite = null;
			SPWeb siteRoot = null;

			try
			{
				spPageUrl = new BRIRERELUrl(pageUrl);
				parentSite = new SPSite(spPageUrl.ToString());
				siteRoot = parentSite.OpenWeb();

				byte[] content = siteRoot.GetFile(spPageUrl.CanonicalPath).OpenBinary();
				// Bytes are decoded with the system's default code page, not from any charset the
				// file declares.
				string page = Encoding.Default.GetString(content);

				// Extract content within Body tags
				int i = page.IndexOf("<body", System.StringComparison.OrdinalIgnoreCase);
				// If <body, its closing > or a later </body> is missing, the whole file is kept.
				// Example: "<body class=x>Hi</body>" yields "Hi".
				if (i >= 0)
				{
					int j = page.IndexOf('>', i);
					if (j > i)
					{
						int k = page.IndexOf("</body>", System.StringComparison.OrdinalIgnoreCase);
						if (k > j)
						{
							int l = k - j - 1;
							page = page.Substring(j + 1, l);
						}
					}
				}

				string toReplace = parentSite.ServerRelativeUrl;
				if (toReplace == "/")
				{
					toReplace = "";
				}
				else if (toReplace.EndsWith("/"))
				{
					toReplace = toReplace.Substring(0, toReplace.Length - 1);
				}

				// Render the output by replacing references to help relative URLs
				page = page.Replace("~sitecollection", toReplace);

				string toReplace2 = siteRoot.ServerRelativeUrl;
				if (toReplace2 == "/")
				{
					toReplace2 = "";
				}
				else if (toReplace2.EndsWith("/"))
				{
					toReplace2 = toReplace2.Substring(0, toReplace2.Length - 1);
				}

				return page.Replace("~site", toReplace2);
			}
			catch (System.UriFormatException e)
			{
				string msg = string.Format("Invalid URL: {0}", pageUrl);
				SetError(msg, e);
			}
			catch (System.ArgumentException e)
			{
				string msg = "Invalid URL: {0}";
				if (spPageUrl != null)
				{
					msg = string.Format(msg, spPageUrl);
				}
				else
				{
					msg = string.Format(msg, pageUrl);
				}

				SetError(msg, e);
			}
			catch (FileNotFoundException e)
			{
				SetError(e.Message, e);
			}
			catch (SPException e)
			{
				SetError(e.Message, e);
			}
			finally
			{
				// Both objects were opened in this method, so they are disposed on every path,
				// including the error paths that return null.
				if (siteRoot != null)
				{
					siteRoot.Dispose();
				}

				if (parentSite != null)
				{
					parentSite.Dispose();
				}
			}

			return null;
		}
	}
}
