// Stand-in for SharePoint Server 2013: the stored definition of a content type.
using System;
using System.Runtime.Serialization;
using System.Collections;
using System.Collections.Generic;

namespace Microsoft.SharePoint.StandIn
{
    /// <summary>A content type: its id (hex string), name and field links.</summary>
    [Serializable]
    internal class ContentTypeData
    {
        public string Id;
        public string Name;
        public string Description = string.Empty;
        public string Group = string.Empty;
        public bool Hidden;
        public bool ReadOnly;
        public bool Sealed;
        public string DocumentTemplate = string.Empty;
        [OptionalField]
        public Guid FeatureId;
        public List<FieldLinkData> FieldLinks = new List<FieldLinkData>();
        /// <summary>Of a document set content type: the ids of the content types allowed in its sets.</summary>
        [OptionalField]
        public List<string> AllowedContentTypes = new List<string>();
        [OptionalField]
        public List<WorkflowAssociationData> WorkflowAssociations = new List<WorkflowAssociationData>();

        public ContentTypeData Clone()
        {
            ContentTypeData copy = (ContentTypeData)this.MemberwiseClone();
            copy.FieldLinks = this.FieldLinks.ConvertAll(l => (FieldLinkData)l.Clone());
            copy.AllowedContentTypes = new List<string>(this.AllowedContentTypes ?? new List<string>());
            return copy;
        }
    }

    /// <summary>A content type's reference to a field.</summary>
    [Serializable]
    internal class FieldLinkData
    {
        public Guid Id;
        public string Name;
        public bool Required;
        public bool Hidden;
        public bool ReadOnly;
        public bool? ShowInDisplayForm;

        public object Clone()
        {
            return this.MemberwiseClone();
        }
    }
}
