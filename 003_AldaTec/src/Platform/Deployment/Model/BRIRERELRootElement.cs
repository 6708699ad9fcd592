/*
 * Models an object named for export as a manifest element that carries an id, an object type and a
 * URL, written as XML attributes, along with the collection that holds such elements under a
 * manifest. The setters call FailIfFrozen, so values can change only before the element is frozen.
 * Accept hands the element to the visitor's matching Visit overload.
 */
using System;
using System.Xml.Serialization;

namespace AldaTec.Platform.Deployment.Model {
    /// <summary>
    /// An object named for export (site, web, list, folder, file or list item): its id, type and
    /// URL, written at the head of the manifest.
    /// </summary>
    [Serializable]
    [XmlRoot(Namespace = "http://www.aldatec.com/platform/deployment", ElementName = "RootElement",
        IsNullable = false)]
    public class BRIRERELRootElement : BRIRERELDeploymentElement {
        private BRIRERELObjectType _type;
        private string _url;

        /// <summary>
        /// Leaves the type at Undefined (0) and the URL null until they are set.
        /// </summary>
        public BRIRERELRootElement() {}

        public BRIRERELRootElement(Guid id, BRIRERELObjectType type, string url) : base(id) {
            _type = type;
            _url = url;
        }

        /// <summary>
        /// Passes only the source's ElementId to the base and copies type and URL from its fields;
        /// no other base state of the source is carried over.
        /// </summary>
        internal BRIRERELRootElement(BRIRERELRootElement source) : base(source.ElementId) {
            _type = source._type;
            _url = source._url;
        }

        [XmlAttribute(AttributeName = "type")]
        public BRIRERELObjectType Type {
            get { return _type; }
            set {
                FailIfFrozen();
                _type = value;
            }
        }

        [XmlAttribute(AttributeName = "url")]
        public string Url {
            get { return _url; }
            set {
                FailIfFrozen();
                _url = value;
            }
        }

        public override void Accept(ISPPDeploymentElementVisitor visitor, object context) {
            visitor.Visit(this, context);
        }
    }

    [Serializable]
    public class BRIRERELRootElementCollection : DeploymentElementCollection<BRIRERELRootElement> {
        internal BRIRERELRootElementCollection() {}

        internal BRIRERELRootElementCollection(BRIRERELDeploymentManifest manifest) : base(manifest) {}
    }
}
