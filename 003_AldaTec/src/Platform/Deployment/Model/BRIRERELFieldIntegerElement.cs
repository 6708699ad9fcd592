using System;
using System.Xml;
using System.Xml.Serialization;

using Microsoft.SharePoint;

namespace AldaTec.Platform.Deployment.Model
{
    /// <summary>
    /// Deployable form of the Integer field type. 
    /// </summary>
    [XmlRoot("FieldInteger", Namespace = "http://www.aldatec.com/platform/deployment", IsNullable = false)]
    [Serializable]
    public class BRIRERELFieldIntegerElement : BRIRERELFieldElement
    {
        /// <summary>
        /// Initializes a new instance of the BRIRERELFieldIntegerElement class.
        /// </summary>
        public BRIRERELFieldIntegerElement()
        {
            // do nothing.
        }

        /// <summary>
        /// Initializes a new instance of the BRIRERELFieldIntegerElement class.
        /// </summary>
        /// <param name="source">A SPFieldNumber instance to initialize from.</param>
        public BRIRERELFieldIntegerElement(SPFieldNumber source) : base(source)
        {
            // do nothing.
        }
        
        /// <summary>
        /// Initializes a new instance of the BRIRERELFieldIntegerElement class.
        /// </summary>
        /// <param name="other">A BRIRERELFieldIntegerElement instance to initialize from.</param>
        internal BRIRERELFieldIntegerElement(BRIRERELFieldIntegerElement other) : base(other)
        {
            // do nothing.
        }

        /// <summary>
        /// Gets the corresponding field type.
        /// </summary>
        public override SPFieldType Type
        {
            // Reports Integer although the source constructor takes an SPFieldNumber.
            get { return SPFieldType.Integer; }
        }

        /// <summary>
        /// See <see cref="ISPPDeploymentElementVisitor.Visit(BRIRERELFieldIntegerElement,object)"/>.
        /// </summary>
        public override void Accept(ISPPDeploymentElementVisitor visitor, object context)
        {
            // Routes to the integer overload of the visitor.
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
