// Stand-in for SharePoint Server 2013: HTML and URL encoding.
using System.Web;

namespace Microsoft.SharePoint.Utilities
{
    public static class SPHttpUtility
    {
        public static string HtmlEncode(string html)
        {
            return HttpUtility.HtmlEncode(html);
        }

        public static string HtmlDecode(string html)
        {
            return HttpUtility.HtmlDecode(html);
        }

        public static string HtmlUrlAttributeEncode(string urlAttributeValue)
        {
            // This stub only attribute-encodes the text, whereas SharePoint's method also checks
            // the URL's protocol and gives an empty string for one it does not allow.
            return HttpUtility.HtmlAttributeEncode(urlAttributeValue);
        }

        public static string EcmaScriptStringLiteralEncode(string scriptLiteralToEncode)
        {
            return HttpUtility.JavaScriptStringEncode(scriptLiteralToEncode);
        }

        /// <summary>The text as it is (what SharePoint's NoEncode does).</summary>
        public static string NoEncode(string str)
        {
            return str;
        }

        public static string NoEncode(object obj)
        {
            return obj == null ? null : obj.ToString();
        }
    }
}
