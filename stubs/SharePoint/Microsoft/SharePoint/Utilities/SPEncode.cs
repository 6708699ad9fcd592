// Stand-in for SharePoint Server 2013: the older encoding helpers.
using System.Web;

namespace Microsoft.SharePoint.Utilities
{
    public static class SPEncode
    {
        public static string HtmlEncode(string strValue)
        {
            return HttpUtility.HtmlEncode(strValue);
        }

        public static string UrlEncode(string strUrlToEncode)
        {
            return HttpUtility.UrlEncode(strUrlToEncode);
        }

        /// <summary>The text as it is.</summary>
        public static string NoEncode(string str)
        {
            return str;
        }
    }
}
