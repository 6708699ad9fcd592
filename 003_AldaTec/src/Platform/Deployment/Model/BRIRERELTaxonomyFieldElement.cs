/*
 * Models a SharePoint managed metadata field on top of the base field element, recording the term
 * store and term set it is bound to plus its keyword and multi-value flags. The main constructor
 * takes a general SPField but accepts only a TaxonomyField. An element can also be copied from
 * another one or rebuilt by XmlSerializer. Setters go through FailIfFrozen, Type reports
 * SPFieldType.Invalid and WriteSchemaXml adds nothing, so the binding data lives only in the
 * serialized model.
 */
namespace AldaTec.Platform.Deployment.Model {
    using System;
    using Microsoft.SharePoint;
    using Microsoft.SharePoint.Taxonomy;
    using System.ComponentModel;
    using System.Xml.Serialization;
    using System.Xml;

    
    /// <remarks/>
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlRootAttribute("TaxonomyField", Namespace="http://www.aldatec.com/platform/deployment", IsNullable=false)]
    public class BRIRERELTaxonomyFieldElement : BRIRERELFieldElement {
        
        /// <remarks/>
        public BRIRERELTaxonomyFieldElement() { }

        /// <remarks/>
        public BRIRERELTaxonomyFieldElement(SPField taxonomyField):
            base(taxonomyField) {
            // The base constructor has already run on the field by the time of this check. A field
            // of any other class makes the cast give null and ends in ArgumentException.
            TaxonomyField taxonomy = taxonomyField as TaxonomyField;
            if(null == taxonomy) {
                throw new ArgumentException("The specified source field must be of type Microsoft.SharePoint.Taxonomy.TaxonomyField");
            }

            // The two Guids bind the field to its term store and its term set within that store.
            // With the two flags below, they are all this class adds to the base data.
            _sspId = taxonomy.SspId;
            _termSetId = taxonomy.TermSetId;
            _isKeyword = taxonomy.IsKeyword;
            _allowMultipleValues = taxonomy.AllowMultipleValues;
        }

        /// <remarks/>
        internal BRIRERELTaxonomyFieldElement(BRIRERELTaxonomyFieldElement source) :
            base(source) {
            _sspId = source._sspId;
            _termSetId = source._termSetId;
            _isKeyword = source._isKeyword;
            _allowMultipleValues = source._allowMultipleValues;
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(ElementName = "SspId")]
        public Guid SspId {
            // SspId and TermSetId are serialized as child elements. IsKeyword and
            // AllowMultipleValues are attributes, left out when false.
            get { return _sspId; }
            set { FailIfFrozen(); _sspId = value; }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(ElementName="TermSetId")]
        public Guid TermSetId {
            get { return _termSetId; }
            set { FailIfFrozen(); _termSetId = value; }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute(AttributeName = "isKeyword")]
        [DefaultValue(false)]
        public bool IsKeyword {
            get { return _isKeyword; }
            set { FailIfFrozen(); _isKeyword = value; }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute(AttributeName="allowMultipleValues")]
        [DefaultValue(false)]
        public bool AllowMultipleValues {
            get { return _allowMultipleValues; }
            set { FailIfFrozen(); _allowMultipleValues = value; }
        }

        /// <remarks/>
        public override SPFieldType Type {
            get {
                return SPFieldType.Invalid;
            }
        }

        #region Visitor Pattern
        /// <remarks/>
        public override void Accept(ISPPDeploymentElementVisitor visitor, object context) {
            // Here this has the static type of this class, so overload resolution picks the
            // visitor's Visit overload for taxonomy fields.
            visitor.Visit(this, context);
        }
        #endregion

        /// <remarks/>
        protected override void WriteSchemaXml(XmlWriter writer) {
        }

        /// <remarks/>
        private Guid _sspId;

        /// <remarks/>
        private Guid _termSetId;

        /// <remarks/>
        private bool _isKeyword;

        /// <remarks/>
        private bool _allowMultipleValues;
        }
}
