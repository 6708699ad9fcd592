// Stand-in for SharePoint Server 2013: a document set (a folder of a document set content type).
using System;
using System.Collections;
using Microsoft.SharePoint;

namespace Microsoft.Office.DocumentManagement.DocumentSets
{
    /// <summary>A folder whose item has a content type derived from Document Set (0x0120D520).</summary>
    public class DocumentSet
    {
        private readonly SPFolder folder;

        private DocumentSet(SPFolder folder)
        {
            this.folder = folder;
        }

        public SPFolder Folder
        {
            get { return this.folder; }
        }

        public SPListItem Item
        {
            get { return this.folder.Item; }
        }

        public SPContentType ContentType
        {
            get { return this.folder.Item.ContentType; }
        }

        public DocumentSetTemplate ContentTypeTemplate
        {
            get { return DocumentSetTemplate.GetDocumentSetTemplate(this.ContentType); }
        }

        public static DocumentSet Create(SPFolder parentFolder, string name, SPContentTypeId ctid, Hashtable properties)
        {
            return Create(parentFolder, name, ctid, properties, true);
        }

        /// <summary>Adds a folder item of the content type to the parent folder's list and writes the properties into its fields.</summary>
        public static DocumentSet Create(SPFolder parentFolder, string name, SPContentTypeId ctid, Hashtable properties, bool provisionDefaultContent)
        {
            if (!ctid.IsChildOf(SPBuiltInContentTypeId.DocumentSet))
            {
                throw new ArgumentException("The content type " + ctid + " is not a document set content type.");
            }

            SPList list = parentFolder.DocumentLibrary;
            if (list == null)
            {
                throw new ArgumentException("Document sets can only be created in a document library.");
            }

            SPListItem item = list.AddItem(parentFolder.ServerRelativeUrl, SPFileSystemObjectType.Folder, name);
            item["ContentTypeId"] = ctid.ToString();
            item["Title"] = name;
            if (properties != null)
            {
                foreach (DictionaryEntry property in properties)
                {
                    item[property.Key.ToString()] = property.Value;
                }
            }

            item.Update();
            return new DocumentSet(item.Folder);
        }

        /// <summary>The document set of the folder, or null when the folder is no document set.</summary>
        public static DocumentSet GetDocumentSet(SPFolder folder)
        {
            SPListItem item = folder.Item;
            return item != null && item.ContentTypeId.IsChildOf(SPBuiltInContentTypeId.DocumentSet) ? new DocumentSet(folder) : null;
        }
    }
}
