// Stand-in for SharePoint Server 2013: where a web part property is stored (shared or personal).
using System;

namespace Microsoft.SharePoint.WebPartPages
{
    /// <summary>Marks a web part property with the storage its value is personalized in.</summary>
    [AttributeUsage(AttributeTargets.Property)]
    public sealed class WebPartStorageAttribute : Attribute
    {
        public WebPartStorageAttribute(Storage storage)
        {
            this.Storage = storage;
        }

        public Storage Storage { get; private set; }
    }
}
