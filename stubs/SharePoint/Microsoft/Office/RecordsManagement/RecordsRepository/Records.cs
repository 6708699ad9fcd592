// Stand-in for SharePoint Server 2013: in-place records management.
using System;
using Microsoft.SharePoint;

namespace Microsoft.Office.RecordsManagement.RecordsRepository
{
    public static class Records
    {
        /// <summary>An in-place record carries "_vti_ItemHoldRecordStatus" 273 and its declaration time in "_vti_ItemDeclaredRecord".</summary>
        public static void DeclareItemAsRecord(SPListItem item)
        {
            if (IsRecord(item))
            {
                throw new SPException("The item " + item.Url + " is already a record.");
            }

            item.Properties["_vti_ItemHoldRecordStatus"] = 273;
            item.Properties["_vti_ItemDeclaredRecord"] = DateTime.UtcNow;
            if (item.Fields.ContainsField("_vti_ItemDeclaredRecord"))
            {
                item["_vti_ItemDeclaredRecord"] = DateTime.Now;
            }

            item.SystemUpdate();
        }

        public static bool IsRecord(SPListItem item)
        {
            object status = item.Properties["_vti_ItemHoldRecordStatus"];
            int value;
            return status != null && int.TryParse(status.ToString(), out value) && (value & 0x110) != 0;
        }
    }
}
