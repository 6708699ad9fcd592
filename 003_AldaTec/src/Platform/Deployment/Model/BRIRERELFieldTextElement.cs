using System;
using System.ComponentModel;
using System.Globalization;
using System.Xml;
using System.Xml.Serialization;

using Microsoft.SharePoint;

namespace AldaTec.Platform.Deployment.Model
{
    /// <summary>
    /// Deployable form of the Text field type. 
    /// </summary>
    [XmlRoot("FieldText", Namespace = "http://www.aldatec.com/platform/deployment", IsNullable = false)]
    [Serializable]
    public class BRIRERELFieldTextElement : BRIRERELFieldElement
    {
        /// <summary>
        /// Initial values match the DefaultValue attributes, so unchanged values are left out of
        /// serialized XML and read back the same.
        /// </summary>
        private int _maxLength = 255;
        private int _differencingLimit = 1500;

        /// <summary>
        /// Initializes a new instance of the BRIRERELFieldTextElement class.
        /// </summary>
        public BRIRERELFieldTextElement()
        {
            // do nothing.
        }

        /// <summary>
        /// Initializes a new instance of the BRIRERELFieldTextElement class.
        /// </summary>
        /// <param name="source">A SPFieldText instance to initialize from.</param>
        public BRIRERELFieldTextElement(SPFieldText source) : base(source)
        {
            // Source values replace the defaults of 255 and 1500.
            _maxLength = source.MaxLength;
            _differencingLimit = source.DifferencingLimit;
        }

        /// <summary>
        /// Initializes a new instance of the BRIRERELFieldTextElement class.
        /// </summary>
        /// <param name="other">A BRIRERELFieldTextElement instance to initialize from.</param>
        internal BRIRERELFieldTextElement(BRIRERELFieldTextElement other) : base(other)
        {
            _maxLength = other._maxLength;
            _differencingLimit = other._differencingLimit;
        }

        /// <summary>
        /// Gets the corresponding field type.
        /// </summary>
        public override SPFieldType Type
        {
            get { return SPFieldType.Text; }
        }

        /// <summary>
        /// Represents the value of the MaxLength attribute.
        /// </summary>
        [XmlAttribute("maxLength")]
        [DefaultValue(255)]
        public int MaxLength
        {
            get { return _maxLength; }
            set { FailIfFrozen(); _maxLength = value; }
        }

        /// <summary>
        /// Represents the value of the DifferencingLimit attribute.
        /// </summary>
        [DefaultValue(1500)]
        [XmlAttribute("differencingLimit")]
        public int DifferencingLimit
        {
            get { return _differencingLimit; }
            set { FailIfFrozen(); _differencingLimit = value; }
        }

        /// <summary>
        /// See <see cref="ISPPDeploymentElementVisitor.Visit(BRIRERELFieldTextElement,object)"/>.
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
            // Only MaxLength reaches the schema; DifferencingLimit is stored and serialized but
            // not written here.
            writer.WriteAttributeString("MaxLength", _maxLength.ToString(CultureInfo.InvariantCulture));
        }
    }
}
