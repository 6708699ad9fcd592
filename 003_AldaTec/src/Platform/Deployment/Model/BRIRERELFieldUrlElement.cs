/*
 * Models a SharePoint hyperlink-or-picture field and adds only its display format to the base
 * field element. The format is taken from a live SPFieldUrl, copied from another element, or read
 * from the lowercase format XML attribute. WriteSchemaXml then emits it into the field schema.
 */
namespace AldaTec.Platform.Deployment.Model {
    using Microsoft.SharePoint;
    using System;
    using System.Xml.Serialization;
    using System.Xml;

    /// <remarks/>
    [Serializable()]
    [XmlRoot("FieldLink", Namespace="http://www.aldatec.com/platform/deployment", IsNullable=false)]
    public class BRIRERELFieldUrlElement : BRIRERELFieldElement {
        /// <remarks/>
        public BRIRERELFieldUrlElement() { }

        /// <remarks/>
        public BRIRERELFieldUrlElement(SPFieldUrl source) :
            base(source) {
            _displayFormat = source.DisplayFormat;
        }

        /// <remarks/>
        internal BRIRERELFieldUrlElement(BRIRERELFieldUrlElement source) :
            base(source) {
            _displayFormat = source._displayFormat;
        }

        /// <remarks/>
        [XmlAttribute(AttributeName="format")]
        public SPUrlFieldFormatType DisplayFormat {
            get { return _displayFormat; }
            set { FailIfFrozen(); _displayFormat = value; }
        }

        /// <remarks/>
        public override SPFieldType Type {
            get {
                return SPFieldType.URL;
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
            // Enum ToString writes the member name, so the Image format gives Format="Image" and
            // Hyperlink gives Format="Hyperlink". The attribute is written in every case, with no
            // default skipped.
            writer.WriteAttributeString("Format", _displayFormat.ToString());
        }

        /// <remarks/>
        private SPUrlFieldFormatType _displayFormat;
    }
}
