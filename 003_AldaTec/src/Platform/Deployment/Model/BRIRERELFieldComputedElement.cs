using System;
using System.ComponentModel;
using System.Globalization;
using System.Xml;
using System.Xml.Serialization;

using Microsoft.SharePoint;

namespace AldaTec.Platform.Deployment.Model
{
    /// <summary>
    /// Deployable form of the Computed field type. 
    /// </summary>
    [XmlRoot("FieldComputed", Namespace = "http://www.aldatec.com/platform/deployment", IsNullable = false)]
    [Serializable]
    public class BRIRERELFieldComputedElement : BRIRERELFieldElement
    {
        /// <summary>
        /// False unless copied from a source or set, matching the DefaultValue that keeps it out of
        /// serialized XML.
        /// </summary>
        private bool _enableLookup;

        /// <summary>
        /// Initializes a new instance of the BRIRERELFieldComputedElement class.
        /// </summary>
        public BRIRERELFieldComputedElement()
        {
            // do nothing.
        }

        /// <summary>
        /// Initializes a new instance of the BRIRERELFieldComputedElement class.
        /// </summary>
        /// <param name="source">A SPFieldComputed instance to initialize from.</param>
        public BRIRERELFieldComputedElement(SPFieldComputed source) : base(source)
        {
            _enableLookup = source.EnableLookup;
        }
        
        /// <summary>
        /// Initializes a new instance of the BRIRERELFieldComputedElement class.
        /// </summary>
        /// <param name="other">A BRIRERELFieldComputedElement instance to initialize from.</param>
        internal BRIRERELFieldComputedElement(BRIRERELFieldComputedElement other) : base(other)
        {
            _enableLookup = other._enableLookup;
        }

        /// <summary>
        /// Gets the corresponding field type.
        /// </summary>
        public override SPFieldType Type
        {
            // Every element reports a fixed field type that matches the class, independent of the
            // source it was copied from.
            get { return SPFieldType.Computed; }
        }

        /// <summary>
        /// Represents the value of the EnableLookup attribute.
        /// </summary>
        [XmlAttribute("enableLookup")]
        [DefaultValue(false)]
        public bool EnableLookup
        {
            get { return _enableLookup; }
            set { FailIfFrozen(); _enableLookup = value; }
        }

        /// <summary>
        /// See <see cref="ISPPDeploymentElementVisitor.Visit(BRIRERELFieldComputedElement,object)"/>.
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
            // Always written, even when false, so the attribute is explicit in the schema; the
            // value is "TRUE" or "FALSE".
            writer.WriteAttributeString("EnableLookup", _enableLookup.ToString(CultureInfo.InvariantCulture).ToUpper());
        }
    }
}
