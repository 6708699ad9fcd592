// Stand-in for SharePoint Server 2013: the options of SharePoint's internal file upload.
using System;

namespace Microsoft.SharePoint.Library
{
    [Flags]
    public enum PutFileOpt
    {
        PFO_None = 0,
        PFO_Overwrite = 1,
        PFO_MigrationSemantics = 2,
        PFO_PreserveContentModify = 4,
        PFO_UseTimeLastModifyParam = 8,
        PFO_CheckRequiredFields = 16,
        PFO_AutoCheckoutOnInvalidData = 32,
        PFO_SkipUserConversion = 64
    }
}
