// Stand-in for SharePoint Server 2013: options for moving a file.
using System;

namespace Microsoft.SharePoint
{
    [Flags]
    public enum SPMoveOperations
    {
        None = 0,
        Overwrite = 1,
        AllowBrokenThickets = 2,
        BypassApprovePermission = 4,
        BypassSharedLock = 8,
        IgnoreChildren = 16
    }
}
