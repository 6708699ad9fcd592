// Stand-in for SharePoint Server 2013: options for adding a field.
using System;

namespace Microsoft.SharePoint
{
    [Flags]
    public enum SPAddFieldOptions
    {
        Default = 0,
        AddToDefaultContentType = 1,
        AddToNoContentType = 2,
        AddToAllContentTypes = 4,
        AddFieldInternalNameHint = 8,
        AddFieldToDefaultView = 16,
        AddFieldCheckDisplayName = 32
    }
}
