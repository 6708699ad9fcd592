using System;
using System.Xml.Serialization;

namespace AldaTec.Platform.Deployment
{
    /// <summary>
    ///   Represents a SharePoint object that should be exported (or left out of an export),
    ///   named by ID or URL.
    /// </summary>
    [Serializable]
    [XmlRoot("ExportObject", Namespace = "http://www.deployvendor.example/platform/deployment", IsNullable = false)]
    public class BRIRERELExportObject : BRIRERELDeploymentObject
    {
        private string _url;
        private string _rootFolderUrl;
        private Guid _parentId = Guid.Empty;
        private BRIRERELDeploymentElements _includeElements = BRIRERELDeploymentElements.None;

        /// <summary>
        ///   Create new empty export object.
        /// </summary>
        public BRIRERELExportObject()
        {
        }

        /// <summary>
        ///   Create new export object for specific object type.
        /// </summary>
        public BRIRERELExportObject(BRIRERELObjectType type) : base(type)
        {
        }

        /// <summary>
        ///   Create new export object for specific object type and with a specific URL.
        /// </summary>
        public BRIRERELExportObject(BRIRERELObjectType type, string url) : base(type)
        {
            this._url = url;
        }

        /// <summary>
        ///   Url of the SharePoint object to export.
        /// </summary>
        [XmlElement(ElementName = "Url")]
        public string Url
        {
            get { return this._url; }
            set
            {
                FailIfFrozen();
                this._url = value;
            }
        }

        /// <summary>
        ///   Url of the folder the exported file names are taken relative to.
        /// </summary>
        [XmlElement(ElementName = "RootFolderUrl")]
        public string RootFolderUrl
        {
            get { return this._rootFolderUrl; }
            set
            {
                FailIfFrozen();
                this._rootFolderUrl = value;
            }
        }

        /// <summary>
        ///   ID of the parent object (the list of a list item).
        /// </summary>
        [XmlElement(ElementName = "ParentId")]
        public Guid ParentId
        {
            get { return this._parentId; }
            set
            {
                FailIfFrozen();
                this._parentId = value;
            }
        }

        /// <summary>
        ///   Overrides the IncludeElements of the settings for this object (None = no override).
        /// </summary>
        [XmlElement(ElementName = "IncludeElements")]
        public BRIRERELDeploymentElements IncludeElements
        {
            get { return this._includeElements; }
            set
            {
                FailIfFrozen();
                this._includeElements = value;
            }
        }

        public override bool Equals(object obj)
        {
            BRIRERELExportObject t = obj as BRIRERELExportObject;
            if (t == null) return false;
            if (!string.Equals(this._url, t._url)) return false;
            return base.Equals(obj);
        }

        public override int GetHashCode()
        {
            if (!String.IsNullOrEmpty(this._url))
                return base.GetHashCode() ^ this._url.GetHashCode();
            return base.GetHashCode();
        }
    }
}
