// Stand-in for SharePoint Server 2013: a content type of a web or list.
using System;
using System.Linq;
using Microsoft.SharePoint.StandIn;

namespace Microsoft.SharePoint
{
    public class SPContentType
    {
        private readonly SPContentTypeCollection collection;
        private ContentTypeData detached;
        private string id;

        /// <summary>A new content type, child of the parent, for the collection; SPContentTypeCollection.Add stores it.</summary>
        public SPContentType(SPContentType parentContentType, SPContentTypeCollection parentCollection, string name)
        {
            this.collection = parentCollection;
            this.detached = parentContentType.Data.Clone();
            this.detached.Name = name;
            this.detached.Id = parentContentType.Id + "00" + Guid.NewGuid().ToString("N").ToUpperInvariant();
            this.detached.ReadOnly = false;
            this.detached.Sealed = false;
            this.id = this.detached.Id;
        }

        public SPContentType(SPContentTypeId contentTypeId, SPContentTypeCollection contentTypes, string name)
        {
            this.collection = contentTypes;
            SPContentType parent = contentTypes.Web.AvailableContentTypes[contentTypeId.Parent];
            this.detached = parent == null ? new ContentTypeData() : parent.Data.Clone();
            this.detached.Id = contentTypeId.ToString();
            this.detached.Name = name;
            this.id = this.detached.Id;
        }

        internal SPContentType(SPContentTypeCollection collection, ContentTypeData data)
        {
            this.collection = collection;
            this.id = data.Id;
        }

        /// <summary>The feature that provisioned the content type (Guid.Empty when made by code).</summary>
        public Guid FeatureId
        {
            get { return this.Data.FeatureId; }
        }

        public Microsoft.SharePoint.Workflow.SPWorkflowAssociationCollection WorkflowAssociations
        {
            get { return new Microsoft.SharePoint.Workflow.SPWorkflowAssociationCollection(this.Data.WorkflowAssociations, this); }
        }

        internal ContentTypeData Data
        {
            get
            {
                if (this.detached != null)
                {
                    return this.detached;
                }

                ContentTypeData data = this.collection.Stored.Find(c => c.Id == this.id);
                if (data == null)
                {
                    throw new SPException("The content type " + this.id + " does not exist.");
                }

                return data;
            }
        }

        internal void Attach(string storedId)
        {
            this.detached = null;
            this.id = storedId;
        }

        public SPContentTypeId Id
        {
            get { return new SPContentTypeId(this.id); }
        }

        public string Name
        {
            get { return this.Data.Name; }
            set { this.Data.Name = value; }
        }

        public string Description
        {
            get { return this.Data.Description; }
            set { this.Data.Description = value ?? string.Empty; }
        }

        public string Group
        {
            get { return this.Data.Group; }
            set { this.Data.Group = value ?? string.Empty; }
        }

        public bool Hidden
        {
            get { return this.Data.Hidden; }
            set { this.Data.Hidden = value; }
        }

        public bool ReadOnly
        {
            get { return this.Data.ReadOnly; }
            set { this.Data.ReadOnly = value; }
        }

        public bool Sealed
        {
            get { return this.Data.Sealed; }
            set { this.Data.Sealed = value; }
        }

        public string DocumentTemplate
        {
            get { return this.Data.DocumentTemplate; }
            set { this.Data.DocumentTemplate = value ?? string.Empty; }
        }

        public SPList ParentList
        {
            get { return this.collection.List; }
        }

        public SPContentType Parent
        {
            get
            {
                SPContentTypeId parentId = this.Id.Parent;
                return this.collection.Web.AvailableContentTypes[parentId] ?? this.collection[parentId];
            }
        }

        /// <summary>The folder of the content type's resources (its document template) in the list or web.</summary>
        public SPFolder ResourceFolder
        {
            get
            {
                SPList list = this.collection.List;
                string url = list != null ? list.RootFolder.Url + "/Forms/" + this.Name : "_cts/" + this.Name;
                return new SPFolder(this.collection.Web, url);
            }
        }

        public SPFieldLinkCollection FieldLinks
        {
            get { return new SPFieldLinkCollection(this); }
        }

        /// <summary>The fields the content type links (from its list, or the web's available fields).</summary>
        public SPFieldCollection Fields
        {
            get { return this.collection.List != null ? this.collection.List.Fields : this.collection.Web.AvailableFields; }
        }

        public void Update()
        {
            this.Update(false);
        }

        /// <summary>Writes the changed content type (pushing its field links down to the list content types that inherit it when asked).</summary>
        public void Update(bool updateChildren)
        {
            if (this.detached != null)
            {
                return;
            }

            // Neither ReadOnly nor Sealed is checked here, whereas SharePoint throws
            // SPContentTypeReadOnlyException or SPContentTypeSealedException when such a content
            // type is updated.
            ContentTypeData changed = this.Data.Clone();
            FarmStore.Write(f =>
            {
                int index = this.collection.Stored.FindIndex(c => c.Id == this.id);
                this.collection.Stored[index] = changed;
                // With updateChildren this stub only copies field links missing from derived list
                // content types, and only from a web content type; SharePoint pushes the content
                // type's changes to every derived content type, in webs as well as lists.
                if (updateChildren && this.collection.List == null)
                {
                    foreach (ListData list in this.collection.Web.Site.Data.Webs.SelectMany(w => w.Lists))
                    {
                        foreach (ContentTypeData child in list.ContentTypes.Where(c => c.Id.StartsWith(this.id, StringComparison.OrdinalIgnoreCase)))
                        {
                            foreach (FieldLinkData link in changed.FieldLinks.Where(l => !child.FieldLinks.Any(c => c.Id == l.Id)))
                            {
                                child.FieldLinks.Add((FieldLinkData)link.Clone());
                            }
                        }
                    }
                }
            });
        }

        public void Delete()
        {
            this.collection.Delete(this.Id);
        }

        public override string ToString()
        {
            return this.Name;
        }
    }
}
