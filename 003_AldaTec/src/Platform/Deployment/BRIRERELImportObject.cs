#region Import namespaces

using System;
using System.Xml.Serialization;
using AldaTec.Platform.Configuration;
using AldaTec.Platform.Deployment.Model;

#endregion

namespace AldaTec.Platform.Deployment
{
    /// <summary>
    ///   Represents a SharePoint object that should be imported to the target.
    ///   Keep alphabetically sorted and mimic the order of the properties in the XSD.
    /// </summary>
    [Serializable]
    [XmlRoot("ImportObject", Namespace = "http://www.vendor.example/platform/deployment", IsNullable = false)]
    public class BRIRERELImportObject : BRIRERELDeploymentObject
    {
        #region Private Instance Variables

        /// <summary>
        ///   Url of the SharePoint object to import.
        /// </summary>
        private string _url;

        /// <summary>
        ///     Override the IncludeElements settings for this import object and only import specific
        ///     elements like settings, security etc.
        /// </summary>
        private BRIRERELDeploymentElements _includeElements;

        #endregion

        #region Public Instance Constructor

        /// <summary>
        ///   Create new empty deployment object. 
        /// </summary>
        public BRIRERELImportObject()
        {
        }

        /// <summary>
        ///   Create new deployment object for specific object type. 
        /// </summary>
        /// <param name="type">Type of the deployment object.</param>
        public BRIRERELImportObject(BRIRERELObjectType type) : base(type)
        {
        }

        /// <summary>
        ///   Create new deployment object for specific object type and with a specific ID.
        /// </summary>
        /// <param name="type">SharePoint object type.</param>
        /// <param name="id">ID of this object.</param>
        public BRIRERELImportObject(BRIRERELObjectType type, Guid id) : base(type, id)
        {
        }

        /// <summary>
        ///   Create new deployment object for specific object type and with a specific URL.
        /// </summary>
        /// <param name="type">Type of the deployment object.</param>
        /// <param name="url">Absolute or relative URL of the SharePoint object to import.</param>
        public BRIRERELImportObject(BRIRERELObjectType type, string url)
            : base(type)
        {
            // Only this constructor sets the URL; the others leave it null, which Equals and
            // GetHashCode both handle.
            this._url = url;
        }

        #endregion

        #region Public Runtime Properties

        /// <summary>
        ///   Url of the SharePoint object to import.
        /// </summary>
        [XmlElement(ElementName = "Url")]
        public string Url
        {
            get { return this._url; }
            set
            {
                // Once the settings are frozen, changes fail instead of silently changing a
                // running import.
                FailIfFrozen();
                this._url = value;
            }
        }


        /// <summary>
        ///     Override the IncludeElements settings for this import object and only import specific
        ///     elements like settings, security etc.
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

        #endregion

        #region Public Methods

        /// <summary>
        /// Two import objects are equal only if their URLs match exactly and case-sensitively (null
        /// equals null) and the base comparison also holds.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj == null) return false;
            BRIRERELImportObject t = obj as BRIRERELImportObject;
            if (t == null) return false;
            // Null-safe comparison: a null URL matches only another null URL.
            if (this._url != null ? !this._url.Equals(t._url) : t._url != null) return false;
            return base.Equals(obj);
        }

        /// <summary>
        /// An empty URL adds nothing to the hash, just like a null one, so objects that are equal
        /// still hash alike.
        /// </summary>
        public override int GetHashCode()
        {
            if (!String.IsNullOrEmpty(this._url))
                return base.GetHashCode() ^ this._url.GetHashCode();
            return base.GetHashCode();
        }

        #endregion
    }
}
