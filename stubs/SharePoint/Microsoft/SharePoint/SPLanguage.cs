// Stand-in for SharePoint Server 2013: an installed language.
using System.Globalization;

namespace Microsoft.SharePoint
{
    public sealed class SPLanguage
    {
        internal SPLanguage(int lcid)
        {
            this.LCID = lcid;
        }

        public int LCID { get; private set; }

        public string DisplayName
        {
            get { return new CultureInfo(this.LCID).DisplayName; }
        }
    }
}
