// Stand-in for SharePoint Server 2013: a document set (a folder of a document set content type with its shared properties).
namespace Microsoft.Office.DocumentManagement.DocumentSets
{
    using System;
    using System.Collections;
    using Microsoft.SharePoint;

    public class DocumentSet
    {
        private DocumentSet(SPFolder folder)
        {
            this.Folder = folder;
        }

        public SPFolder Folder { get; private set; }

        public SPListItem Item
        {
            get { return this.Folder.Item; }
        }

        public SPList ParentList
        {
            get { return this.Folder.ParentWeb.Lists[this.Folder.ParentListId]; }
        }

        public SPContentType ContentType
        {
            get { return this.Folder.Item.ContentType; }
        }

        public DocumentSetTemplate ContentTypeTemplate
        {
            get { return DocumentSetTemplate.GetDocumentSetTemplate(this.ContentType); }
        }

        public static DocumentSet Create(SPFolder parentFolder, string name, SPContentTypeId ctid, Hashtable properties)
        {
            return Create(parentFolder, name, ctid, properties, true);
        }

        /// <summary>
        /// Creates the document set as a folder of the content type in the parent folder, with the
        /// given field values (by internal name).
        /// </summary>
        public static DocumentSet Create(SPFolder parentFolder, string name, SPContentTypeId ctid, Hashtable properties, bool provisionDefaultContent)
        {
            // The provisionDefaultContent argument is ignored here and no default documents are
            // added, whereas SharePoint adds the template's default content when it is true.
            SPList list = parentFolder.ParentWeb.Lists[parentFolder.ParentListId];
            SPListItem item = list.AddItem(parentFolder.ServerRelativeUrl, SPFileSystemObjectType.Folder, name);
            item["ContentTypeId"] = ctid;
            if (properties != null)
            {
                foreach (DictionaryEntry entry in properties)
                {
                    if (list.Fields.ContainsField((string)entry.Key))
                    {
                        item[(string)entry.Key] = entry.Value;
                    }
                }
            }

            item.Update();
            return new DocumentSet(item.Folder);
        }

        public static DocumentSet GetDocumentSet(SPFolder folder)
        {
            if (folder == null || folder.Item == null || !folder.Item.ContentTypeId.IsChildOf(SPBuiltInContentTypeId.DocumentSet))
            {
                return null;
            }

            return new DocumentSet(folder);
        }
    }
}
