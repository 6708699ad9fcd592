using System;
using System.Xml;
using System.Xml.Serialization;

using Microsoft.SharePoint;

namespace AldaTec.Platform.Deployment.Model
{
    /// <summary>
    /// Deployable form of the Decimal field type. 
    /// </summary>
    [XmlRoot("FieldDecimal", Namespace = "http://www.aldatec.com/platform/deployment", IsNullable = false)]
    [Serializable]
    public class BRIRERELFieldDecimalElement : BRIRERELFieldElement
    {
        /// <summary>
        /// Initializes a new instance of the BRIRERELFieldDecimalElement class.
        /// </summary>
        public BRIRERELFieldDecimalElement()
        {
            // do nothing.
        }

        /// <summary>
        /// Initializes a new instance of the BRIRERELFieldDecimalElement class.
        /// </summary>
        /// <param name="source">A SPFieldDecimal instance to initialize from.</param>
        public BRIRERELFieldDecimalElement(SPFieldDecimal source) : base(source)
        {
            // do nothing.
        }
        
        /// <summary>
        /// Initializes a new instance of the BRIRERELFieldDecimalElement class.
        /// </summary>
        /// <param name="other">A BRIRERELFieldDecimalElement instance to initialize from.</param>
        internal BRIRERELFieldDecimalElement(BRIRERELFieldDecimalElement other) : base(other)
        {
            // do nothing.
        }

        /// <summary>
        /// Gets the corresponding field type.
        /// </summary>
        public override SPFieldType Type
        {
            // Reports Number rather than a separate decimal type, so it provisions as a number
            // column.
            get { return SPFieldType.Number; }
        }

        /// <summary>
        /// See <see cref="ISPPDeploymentElementVisitor.Visit(BRIRERELFieldDecimalElement,object)"/>.
        /// </summary>
        public override void Accept(ISPPDeploymentElementVisitor visitor, object context)
        {
            // Dispatches to the decimal overload, not the number one, even though the field type
            // is Number.
            visitor.Visit(this, context);
        }

        /// <summary>
        /// Provides implementation for <see cref="BRIRERELDeploymentElement.WriteSchemaXml(XmlWriter)"/>.
        /// </summary>
        /// <param name="writer">XmlWriter to output to.</param>
        protected override void WriteSchemaXml(XmlWriter writer)
        {
            // do nothing.
        }
    }
}
