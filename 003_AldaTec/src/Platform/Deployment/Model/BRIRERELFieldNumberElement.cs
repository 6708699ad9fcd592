using System;
using System.ComponentModel;
using System.Globalization;
using System.Xml;
using System.Xml.Serialization;

using Microsoft.SharePoint;

namespace AldaTec.Platform.Deployment.Model
{
    /// <summary>
    /// Deployable form of the Number field type. 
    /// </summary>
    [XmlRoot("FieldNumber", Namespace = "http://www.aldatec.com/platform/deployment", IsNullable = false)]
    [Serializable]
    public class BRIRERELFieldNumberElement : BRIRERELFieldElement
    {
        /// <summary>
        /// Range bounds default to Double.MaxValue and Double.MinValue, which WriteSchemaXml
        /// treats as no bound, so a field with one bound writes only that one.
        /// </summary>
        private SPNumberFormatTypes _displayFormat;
        private double _maximumValue = Double.MaxValue;
        private double _minimumValue = Double.MinValue;
        private bool _showAsPercentage;

        /// <summary>
        /// Initializes a new instance of the BRIRERELFieldNumberElement class.
        /// </summary>
        public BRIRERELFieldNumberElement()
        {
            // do nothing.
        }

        /// <summary>
        /// Initializes a new instance of the BRIRERELFieldNumberElement class.
        /// </summary>
        /// <param name="source">A SPFieldNumber instance to initialize from.</param>
        public BRIRERELFieldNumberElement(SPFieldNumber source) : base(source)
        {
            _displayFormat = source.DisplayFormat;
            // An unbounded maximum stays at Double.MaxValue, so it is never written as Max.
            if (source.MaximumValue < Double.MaxValue)
            {
                _maximumValue = source.MaximumValue;
            }
            // Likewise an unbounded minimum stays at Double.MinValue.
            if (source.MinimumValue > Double.MinValue)
            {
                _minimumValue = source.MinimumValue;
            }
            _showAsPercentage = source.ShowAsPercentage;
        }

        /// <summary>
        /// Initializes a new instance of the BRIRERELFieldNumberElement class.
        /// </summary>
        /// <param name="other">A BRIRERELFieldNumberElement instance to initialize from.</param>
        internal BRIRERELFieldNumberElement(BRIRERELFieldNumberElement other) : base(other)
        {
            _displayFormat = other._displayFormat;
            _maximumValue = other._maximumValue;
            _minimumValue = other._minimumValue;
            _showAsPercentage = other._showAsPercentage;
        }

        /// <summary>
        /// Gets the corresponding field type.
        /// </summary>
        public override SPFieldType Type
        {
            get { return SPFieldType.Number; }
        }

        /// <summary>
        /// Represents the value of the Decimals attribute.
        /// </summary>
        [XmlAttribute("format")]
        public SPNumberFormatTypes DisplayFormat
        {
            get { return _displayFormat; }
            set { FailIfFrozen(); _displayFormat = value; }
        }

        /// <summary>
        /// Represents the value of the Max attribute.
        /// </summary>
        [DefaultValue(Double.MaxValue)]
        [XmlAttribute("max")]
        public double MaximumValue
        {
            get { return _maximumValue; }
            set { FailIfFrozen(); _maximumValue = value; }
        }

        /// <summary>
        /// Represents the value of the Min attribute.
        /// </summary>
        [DefaultValue(Double.MinValue)]
        [XmlAttribute("min")]
        public double MinimumValue
        {
            get { return _minimumValue; }
            set { FailIfFrozen(); _minimumValue = value; }
        }

        /// <summary>
        /// Represents the value of the Percentage attribute.
        /// </summary>
        [DefaultValue(false)]
        [XmlAttribute("percentage")]
        public bool ShowAsPercentage
        {
            get { return _showAsPercentage; }
            set { FailIfFrozen(); _showAsPercentage = value; }
        }

        /// <summary>
        /// See <see cref="ISPPDeploymentElementVisitor.Visit(BRIRERELFieldNumberElement,object)"/>.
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
            // Decimals takes the numeric enum value, not its name; for example a member with value
            // 2 writes "2".
            writer.WriteAttributeString("Decimals", ((int)_displayFormat).ToString(CultureInfo.InvariantCulture));
            // Bounds are written only when Max exceeds Min; with Max 5 and Min 10 neither is
            // written.
            if (_maximumValue > _minimumValue)
            {
                if (_maximumValue < Double.MaxValue)
                {
                    // Invariant culture keeps the decimal point, so 2.5 is written "2.5" and not
                    // "2,5".
                    writer.WriteAttributeString("Max", _maximumValue.ToString(CultureInfo.InvariantCulture));
                }
                if (_minimumValue > Double.MinValue)
                {
                    writer.WriteAttributeString("Min", _minimumValue.ToString(CultureInfo.InvariantCulture));
                }
            }
            // Percentage is always written as "TRUE" or "FALSE".
            writer.WriteAttributeString("Percentage", _showAsPercentage.ToString(CultureInfo.InvariantCulture).ToUpper());
        }
    }
}
