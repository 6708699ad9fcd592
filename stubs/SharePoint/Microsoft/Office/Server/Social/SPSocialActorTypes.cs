// Stand-in for SharePoint Server 2013: the kinds of actors a user can follow.
using System;

namespace Microsoft.Office.Server.Social
{
    [Flags]
    public enum SPSocialActorTypes
    {
        None = 0,
        Users = 1,
        Documents = 2,
        Sites = 4,
        Tags = 8,
        All = 15
    }
}
