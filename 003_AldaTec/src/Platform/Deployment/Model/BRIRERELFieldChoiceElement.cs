using System;
using System.Xml;
using System.Xml.Serialization;

using Microsoft.SharePoint;

namespace AldaTec.Platform.Deployment.Model
{
    /// <summary>
    /// Deployable form of the Choice field type.
    /// </summary>
    [XmlRoot("FieldChoice", Namespace = "http://www.aldatec.com/platform/deployment", IsNullable = false)]
    [Serializable]
    public class BRIRERELFieldChoiceElement : BRIRERELFieldMultiChoiceElement
    {
        private string _editFormat;
        private string _fillinChoiceJumpTo;

        /// <summary>
        /// Initializes a new instance of the BRIRERELFieldChoiceElement class.
        /// </summary>
        public BRIRERELFieldChoiceElement()
        {
            // do nothing.
        }

        /// <summary>
        /// Initializes a new instance of the BRIRERELFieldChoiceElement class.
        /// </summary>
        /// <param name="source">A SPFieldChoice instance to initialize from.</param>
        public BRIRERELFieldChoiceElement(SPFieldChoice source) : base(source)
        {
            // The edit format is kept as the enum member name text, not its number.
            _editFormat = source.EditFormat.ToString();
            _fillinChoiceJumpTo = source.FillinChoiceJumpTo;
        }
        
        /// <summary>
        /// Initializes a new instance of the BRIRERELFieldChoiceElement class.
        /// </summary>
        /// <param name="other">A BRIRERELFieldChoiceElement instance to initialize from.</param>
        internal BRIRERELFieldChoiceElement(BRIRERELFieldChoiceElement other) : base(other)
        {
            _editFormat = other._editFormat;
            _fillinChoiceJumpTo = other._fillinChoiceJumpTo;
        }

        /// <summary>
        /// Gets the corresponding field type.
        /// </summary>
        public override SPFieldType Type
        {
            get { return SPFieldType.Choice; }
        }

        /// <summary>
        /// Represents the value of the Format attribute.
        /// </summary>
        [XmlAttribute("editFormat")]
        public string EditFormat
        {
            get { return _editFormat; }
            set
            {
                FailIfFrozen();
                _editFormat = value;
            }
        }

        /// <summary>
        /// Represents the value of the FillinChoiceJumpTo attribute.
        /// </summary>
        [XmlAttribute("fillinChoiceJumpTo")]
        public string FillinChoiceJumpTo
        {
            get { return _fillinChoiceJumpTo; }
            set { FailIfFrozen(); _fillinChoiceJumpTo = value; }
        }

        /// <summary>
        /// See <see cref="ISPPDeploymentElementVisitor.Visit(BRIRERELFieldChoiceElement,object)"/>.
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
            // Format is written before the inherited FillInChoice attribute and CHOICES list; a
            // null or empty value omits it.
            if (!String.IsNullOrEmpty(_editFormat))
            {
                writer.WriteAttributeString("Format", _editFormat);
            }
            // Attributes must come before the child CHOICES element, so the base call stays last.
            base.WriteSchemaXml(writer);
        }
    }
}
