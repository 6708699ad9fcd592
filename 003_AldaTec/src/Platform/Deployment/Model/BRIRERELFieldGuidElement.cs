using System;
using System.Xml;
using System.Xml.Serialization;
using System.Runtime.InteropServices;
using Microsoft.SharePoint;

namespace AldaTec.Platform.Deployment.Model
{
    /// <summary>
    /// Deployable form of the Guid field type. 
    /// </summary>
    [XmlRoot("FieldGuid", Namespace = "http://www.aldatec.com/platform/deployment", IsNullable = false)]
    [Serializable]
    public class BRIRERELFieldGuidElement : BRIRERELFieldElement
    {
        /// <summary>
        /// Initializes a new instance of the BRIRERELFieldGuidElement class.
        /// </summary>
        public BRIRERELFieldGuidElement()
        {
            // do nothing.
        }

        /// <summary>
        /// Initializes a new instance of the BRIRERELFieldGuidElement class.
        /// </summary>
        /// <param name="source">A SPFieldGuid instance to initialize from.</param>
        public BRIRERELFieldGuidElement(SPFieldGuid source) : base(source)
        {
            // do nothing.
        }
        
        /// <summary>
        /// Initializes a new instance of the BRIRERELFieldGuidElement class.
        /// </summary>
        /// <param name="other">A BRIRERELFieldGuidElement instance to initialize from.</param>
        internal BRIRERELFieldGuidElement(BRIRERELFieldGuidElement other) : base(other)
        {
            // do nothing.
        }

        /// <summary>
        /// Gets the corresponding field type.
        /// </summary>
        public override SPFieldType Type
        {
            // Fixed Guid type; no extra attributes are stored or written for it.
            get { return SPFieldType.Guid; }
        }

        /// <summary>
        /// See <see cref="ISPPDeploymentElementVisitor.Visit(BRIRERELFieldGuidElement,object)"/>.
        /// </summary>
        public override void Accept(ISPPDeploymentElementVisitor visitor, object context)
        {
            // Each subclass must override Accept so the visitor sees the concrete type.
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
