// Stand-in for SharePoint Server 2013: options of SPUtility.Redirect.
using System;

namespace Microsoft.SharePoint.Utilities
{
    [Flags]
    public enum SPRedirectFlags
    {
        Default = 0,
        CheckUrl = 1,
        Trusted = 2,
        RelativeToLayoutsPage = 4,
        UseSource = 8,
        DoNotEncodeUrl = 16,
        Static = 32,
        DoNotEndResponse = 64,
        RelativeToLocalizedLayoutsPage = 128
    }
}
