using System;
using System.ComponentModel;
using System.Globalization;
using System.Xml;
using System.Xml.Serialization;

using Microsoft.SharePoint;

namespace AldaTec.Platform.Deployment.Model
{
    /// <summary>
    /// Deployable form of the Lookup field type.
    /// </summary>
    [XmlRoot("FieldLookup", Namespace = "http://www.aldatec.com/platform/deployment", IsNullable = false)]
    [Serializable]
    public class BRIRERELFieldLookupElement : BRIRERELFieldElement
    {
        /// <summary>
        /// List and field names are kept as text copied from the source column.
        /// </summary>
        private string _lookupList;
        private string _lookupField;
        private bool _allowMultipleValues;
        private SPRelationshipDeleteBehavior _relationshipDeleteBehavior;

        /// <summary>
        /// Initializes a new instance of the BRIRERELFieldLookupElement class.
        /// </summary>
        public BRIRERELFieldLookupElement()
        {
            // do nothing.
        }

        /// <summary>
        /// Initializes a new instance of the BRIRERELFieldLookupElement class.
        /// </summary>
        /// <param name="source">A SPFieldLookup instance to initialize from.</param>
        public BRIRERELFieldLookupElement(SPFieldLookup source) : base(source)
        {
            _lookupList = source.LookupList;
            _lookupField = source.LookupField;
            _allowMultipleValues = source.AllowMultipleValues;
            _relationshipDeleteBehavior = source.RelationshipDeleteBehavior;
        }

        /// <summary>
        /// Initializes a new instance of the BRIRERELFieldLookupElement class.
        /// </summary>
        /// <param name="other">A BRIRERELFieldLookupElement instance to initialize from.</param>
        internal BRIRERELFieldLookupElement(BRIRERELFieldLookupElement other) : base(other)
        {
            _lookupList = other._lookupList;
            _lookupField = other._lookupField;
            _allowMultipleValues = other._allowMultipleValues;
            _relationshipDeleteBehavior = other._relationshipDeleteBehavior;
        }

        /// <summary>
        /// Gets the corresponding field type.
        /// </summary>
        public override SPFieldType Type
        {
            // Fixed Lookup type, whether or not multiple values are allowed.
            get { return SPFieldType.Lookup; }
        }

        /// <summary>
        /// Represents the value of the Mult attribute.
        /// </summary>
        [XmlAttribute("allowMultipleValues")]
        [DefaultValue(false)]
        public bool AllowMultipleValues
        {
            get { return _allowMultipleValues; }
            set { FailIfFrozen(); _allowMultipleValues = value; }
        }

        /// <summary>
        /// Represents the value of the LookupList element.
        /// </summary>
        [XmlElement(ElementName="LookupList")]
        public string LookupList
        {
            get { return _lookupList; }
            set { FailIfFrozen(); _lookupList = value; }
        }

        /// <summary>
        /// Represents the value of the LookupField element.
        /// </summary>
        [XmlElement(ElementName="LookupField")]
        public string LookupField
        {
            get { return _lookupField; }
            set { FailIfFrozen(); _lookupField = value; }
        }

        /// <summary>
        /// Represents the value of the RelationshipDeleteBehavior element.
        /// </summary>
        [XmlElement(ElementName="RelationshipDeleteBehavior")]
        public SPRelationshipDeleteBehavior RelationshipDeleteBehavior
        {
            get { return _relationshipDeleteBehavior; }
            set { FailIfFrozen(); _relationshipDeleteBehavior = value; }
        }

        /// <summary>
        /// See <see cref="ISPPDeploymentElementVisitor.Visit(BRIRERELFieldLookupElement,object)"/>.
        /// </summary>
        public override void Accept(ISPPDeploymentElementVisitor visitor, object context)
        {
            visitor.Visit(this, context);
        }

        /// <summary>
        /// Provides implementation for <see cref="BRIRERELDeploymentElement.WriteSchemaXml(XmlWriter)"/>.
        /// </summary>
        /// <param name="writer">XmlWriter to output to.</param>
        protected override void WriteSchemaXml(XmlWriter writer)
        {
            // Only Mult is written to the schema; the list, field and delete behaviour are
            // serialized with the element but not emitted here.
            writer.WriteAttributeString("Mult", _allowMultipleValues.ToString(CultureInfo.InvariantCulture).ToUpper());
        }
    }
}
