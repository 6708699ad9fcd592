// Stand-in for SharePoint Server 2013: something a user follows (a user, document, site or tag).
using System;

namespace Microsoft.Office.Server.Social
{
    public class SPSocialActor
    {
        internal SPSocialActor(string id, string name, Uri uri)
        {
            this.Id = id;
            this.Name = name;
            this.Uri = uri;
        }

        public string Id { get; private set; }

        public string Name { get; private set; }

        public Uri Uri { get; private set; }
    }
}
