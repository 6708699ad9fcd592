// Stand-in for SharePoint Server 2013: the value of a publishing image field (an img element).
using System.Text.RegularExpressions;
using System.Web;

namespace Microsoft.SharePoint.Publishing.Fields
{
    /// <summary>Stored as the field's HTML, &lt;img src="…" alt="…" /&gt;.</summary>
    public class ImageFieldValue
    {
        public ImageFieldValue()
        {
        }

        public ImageFieldValue(string fieldValue)
        {
            string html = fieldValue ?? string.Empty;
            // Only src and alt are read here, so attributes such as width, height or a hyperlink
            // are dropped, unlike the publishing class, which keeps them.
            Match src = Regex.Match(html, "src\\s*=\\s*\"([^\"]*)\"", RegexOptions.IgnoreCase);
            Match alt = Regex.Match(html, "alt\\s*=\\s*\"([^\"]*)\"", RegexOptions.IgnoreCase);
            this.ImageUrl = src.Success ? HttpUtility.HtmlDecode(src.Groups[1].Value) : string.Empty;
            this.AlternateText = alt.Success ? HttpUtility.HtmlDecode(alt.Groups[1].Value) : string.Empty;
        }

        public string ImageUrl { get; set; }

        public string AlternateText { get; set; }

        public override string ToString()
        {
            return "<img alt=\"" + HttpUtility.HtmlAttributeEncode(this.AlternateText ?? string.Empty) + "\" src=\"" + HttpUtility.HtmlAttributeEncode(this.ImageUrl ?? string.Empty) + "\" style=\"BORDER: 0px solid; \">";
        }
    }
}
