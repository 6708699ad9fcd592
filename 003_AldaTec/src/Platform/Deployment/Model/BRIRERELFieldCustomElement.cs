/*
 * Describes a custom SharePoint field by recording the full name of the field object's runtime
 * class and of its assembly, alongside the common settings captured by the base field element.
 * Both names come from reflection on a live field, from the copy constructor or from XML. Setters
 * go through FailIfFrozen, and WriteSchemaXml adds no attributes of its own.
 */
namespace AldaTec.Platform.Deployment.Model {
    using Microsoft.SharePoint;
    using System;
    using System.Xml.Serialization;
    using System.Xml;
    
    /// <remarks/>
    [Serializable()]
    [XmlRoot("FieldCustom", Namespace="http://www.aldatec.com/platform/deployment", IsNullable=false)]
    public class BRIRERELFieldCustomElement : BRIRERELFieldElement {
        /// <remarks/>
        public BRIRERELFieldCustomElement() { }

        /// <remarks/>
        public BRIRERELFieldCustomElement(SPField customField):
            base(customField) {
            // GetType() returns the actual subclass rather than SPField, so the stored name is the
            // namespace-qualified name of the concrete field class. Assembly.FullName adds the
            // assembly's version, culture and public key token.
            _typeName = customField.GetType().FullName;
            _assemblyName = customField.GetType().Assembly.FullName;
        }

        /// <remarks/>
        internal BRIRERELFieldCustomElement(BRIRERELFieldCustomElement source) :
            base(source) {
            _typeName = source._typeName;
            _assemblyName = source._assemblyName;
        }

        /// <remarks/>
        [XmlElement(ElementName="AssemblyName")]
        public string AssemblyName {
            get { return _assemblyName; }
            set { FailIfFrozen(); _assemblyName = value; }
        }

        /// <remarks/>
        [XmlElement(ElementName="TypeName")]
        public string TypeName {
            get { return _typeName; }
            set { FailIfFrozen(); _typeName = value; }
        }

        /// <remarks/>
        public override SPFieldType Type {
            // Reports SPFieldType.Invalid, so the concrete field class is identified by TypeName
            // and AssemblyName instead.
            get {
                return SPFieldType.Invalid;
            }
        }

        #region Visitor Pattern
        /// <remarks/>
        public override void Accept(ISPPDeploymentElementVisitor visitor, object context) {
            visitor.Visit(this, context);
        }
        #endregion

        /// <remarks/>
        protected override void WriteSchemaXml(XmlWriter writer) {
        }

        /// <remarks/>
        private string _typeName;
        /// <remarks/>
        private string _assemblyName;
    }
}
