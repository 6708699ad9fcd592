// Stand-in for SharePoint Server 2013: a URL a web application answers under, with its zone.
using System;

namespace Microsoft.SharePoint.Administration
{
    [Serializable]
    public sealed class SPAlternateUrl
    {
        public SPAlternateUrl(Uri uri, SPUrlZone zone)
        {
            this.Uri = uri;
            this.UrlZone = zone;
        }

        public Uri Uri { get; private set; }

        public string IncomingUrl
        {
            get { return this.Uri.GetLeftPart(UriPartial.Authority); }
        }

        public SPUrlZone UrlZone { get; private set; }
    }
}
