using System;
using System.Xml.Serialization;
using AldaTec.Platform.Configuration;

namespace AldaTec.Platform.Deployment
{
    /// <summary>
    ///   A SharePoint object named in deployment settings by its type and, optionally, its ID.
    /// </summary>
    [Serializable]
    public abstract class BRIRERELDeploymentObject : ConfigurationElement
    {
        private BRIRERELObjectType _type;
        private Guid _id = Guid.Empty;

        /// <summary>
        ///   Create new empty deployment object.
        /// </summary>
        protected BRIRERELDeploymentObject()
        {
        }

        /// <summary>
        ///   Create new deployment object for specific object type.
        /// </summary>
        protected BRIRERELDeploymentObject(BRIRERELObjectType type)
        {
            this._type = type;
        }

        /// <summary>
        ///   Create new deployment object for specific object type and with a specific ID.
        /// </summary>
        protected BRIRERELDeploymentObject(BRIRERELObjectType type, Guid id)
        {
            this._type = type;
            this._id = id;
        }

        /// <summary>
        ///   Type of the SharePoint object.
        /// </summary>
        [XmlElement(ElementName = "Type")]
        public BRIRERELObjectType Type
        {
            get { return this._type; }
            set
            {
                FailIfFrozen();
                this._type = value;
            }
        }

        /// <summary>
        ///   ID of the SharePoint object (Guid.Empty when the object is named by URL).
        /// </summary>
        [XmlElement(ElementName = "Id")]
        public Guid Id
        {
            get { return this._id; }
            set
            {
                FailIfFrozen();
                this._id = value;
            }
        }

        /// <summary>
        ///   Two deployment objects are equal when type and ID match.
        /// </summary>
        public override bool Equals(object obj)
        {
            BRIRERELDeploymentObject t = obj as BRIRERELDeploymentObject;
            if (t == null) return false;
            return this._type == t._type && this._id == t._id;
        }

        public override int GetHashCode()
        {
            return this._type.GetHashCode() ^ this._id.GetHashCode();
        }
    }
}
