// Stand-in for SharePoint Server 2013: declaring items as records (in-place records management).
using System;
using Microsoft.SharePoint;

namespace Microsoft.Office.RecordsManagement.RecordsRepository
{
    /// <summary>A record is an item whose property bag holds _vti_ItemDeclaredRecord (the time it was declared).</summary>
    public static class Records
    {
        private const string DeclaredProperty = "_vti_ItemDeclaredRecord";

        public static bool IsRecord(SPListItem item)
        {
            return item.Properties[DeclaredProperty] != null;
        }

        public static void DeclareItemAsRecord(SPListItem item)
        {
            if (IsRecord(item))
            {
                return;
            }

            item.Properties[DeclaredProperty] = DateTime.UtcNow;
            Write(item);
        }

        private static void Write(SPListItem item)
        {
            if (item.File != null)
            {
                item.File.Update();
            }
            else if (item.Folder != null)
            {
                item.Folder.Update();
            }
            else
            {
                item.SystemUpdate(false);
            }
        }
    }
}
