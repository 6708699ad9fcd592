using System;
using System.Xml;
using System.Xml.Serialization;

using Microsoft.SharePoint;

namespace AldaTec.Platform.Deployment.Model
{
    /// <summary>
    /// Deployable form of the Boolean field type. 
    /// </summary>
    [XmlRoot("FieldBoolean", Namespace = "http://www.aldatec.com/platform/deployment", IsNullable = false)]
    [Serializable]
    public class BRIRERELFieldBooleanElement : BRIRERELFieldElement
    {
        /// <summary>
        /// Initializes a new instance of the BRIRERELFieldBooleanElement class.
        /// </summary>
        public BRIRERELFieldBooleanElement()
        {
            // do nothing.
        }

        /// <summary>
        /// Initializes a new instance of the BRIRERELFieldBooleanElement class.
        /// </summary>
        /// <param name="source">A SPFieldBoolean instance to initialize from.</param>
        public BRIRERELFieldBooleanElement(SPFieldBoolean source) : base(source)
        {
            // do nothing.
        }

        /// <summary>
        /// Initializes a new instance of the BRIRERELFieldBooleanElement class.
        /// </summary>
        /// <param name="source">A SPFieldRecurrence instance to initialize from.</param>
        public BRIRERELFieldBooleanElement(SPFieldRecurrence source) : base(source)
        {
            // do nothing.
        }

        /// <summary>
        /// Initializes a new instance of the BRIRERELFieldBooleanElement class.
        /// </summary>
        /// <param name="other">A BRIRERELFieldBooleanElement instance to initialize from.</param>
        internal BRIRERELFieldBooleanElement(BRIRERELFieldBooleanElement other) : base(other)
        {
            // do nothing.
        }

        /// <summary>
        /// Gets the corresponding field type.
        /// </summary>
        public override SPFieldType Type
        {
            // The schema type written is Boolean even when the element was built from a recurrence
            // field, so both sources deploy the same way.
            get { return SPFieldType.Boolean; }
        }

        /// <summary>
        /// See <see cref="ISPPDeploymentElementVisitor.Visit(BRIRERELFieldBooleanElement,object)"/>.
        /// </summary>
        public override void Accept(ISPPDeploymentElementVisitor visitor, object context)
        {
            // Double dispatch: the visitor overload chosen is the one taking this exact class, so
            // every subclass must override Accept to reach its own overload.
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
