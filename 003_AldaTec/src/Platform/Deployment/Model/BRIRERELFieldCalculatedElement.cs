using System;
using System.ComponentModel;
using System.Globalization;
using System.Xml;
using System.Xml.Serialization;

using Microsoft.SharePoint;

namespace AldaTec.Platform.Deployment.Model
{
    /// <summary>
    /// Deployable form of the Calculated field type.
    /// </summary>
    [XmlRoot("FieldCalculated", Namespace = "http://www.aldatec.com/platform/deployment", IsNullable = false)]
    [Serializable]
    public class BRIRERELFieldCalculatedElement : BRIRERELFieldElement
    {
        /// <summary>
        /// All six settings start at their type defaults when built by the parameterless
        /// constructor, which the XML serializer uses before assigning attributes.
        /// </summary>
        private SPFieldType _outputType;
        private SPDateTimeFieldFormatType _dateFormat;
        private SPNumberFormatTypes _displayFormat;
        private string _formula;
        private bool _showAsPercentage;
        private int _currencyLocaleId;

        /// <summary>
        /// Initializes a new instance of the BRIRERELFieldCalculatedElement class.
        /// </summary>
        public BRIRERELFieldCalculatedElement()
        {
            // do nothing.
        }

        /// <summary>
        /// Initializes a new instance of the BRIRERELFieldCalculatedElement class.
        /// </summary>
        /// <param name="source">A SPFieldCalculated instance to initialize from.</param>
        public BRIRERELFieldCalculatedElement(SPFieldCalculated source) : base(source)
        {
            // Copies every setting from the live column so the element can be written out without
            // the site being reachable.
            _outputType = source.OutputType;
            _dateFormat = source.DateFormat;
            _displayFormat = source.DisplayFormat;
            _currencyLocaleId = source.CurrencyLocaleId;
            _showAsPercentage = source.ShowAsPercentage;
            _formula = source.Formula;
        }

        /// <summary>
        /// Initializes a new instance of the BRIRERELFieldCalculatedElement class.
        /// </summary>
        /// <param name="other">A BRIRERELFieldCalculatedElement instance to initialize from.</param>
        internal BRIRERELFieldCalculatedElement(BRIRERELFieldCalculatedElement other) : base(other)
        {
            _outputType = other._outputType;
            _dateFormat = other._dateFormat;
            _displayFormat = other._displayFormat;
            _currencyLocaleId = other._currencyLocaleId;
            _showAsPercentage = other._showAsPercentage;
            _formula = other._formula;
        }

        /// <summary>
        /// Gets the corresponding field type.
        /// </summary>
        public override SPFieldType Type
        {
            // Fixed type; the result type of the formula is carried separately in OutputType.
            get { return Microsoft.SharePoint.SPFieldType.Calculated; }
        }

        /// <summary>
        /// Represents the value of the ResultType attribute.
        /// </summary>
        [XmlAttribute("resultType")]
        public SPFieldType OutputType
        {
            get { return _outputType; }
            // Every setter calls FailIfFrozen first, so a frozen element refuses changes before
            // any field is touched.
            set { FailIfFrozen(); _outputType = value; }
        }

        /// <summary>
        /// Represents the value of the Format attribute. 
        /// </summary>
        [XmlAttribute("dateFormat")]
        public SPDateTimeFieldFormatType DateFormat
        {
            get { return _dateFormat; }
            set { FailIfFrozen(); _dateFormat = value; }
        }

        /// <summary>
        /// Represents the number display format. 
        /// </summary>
        [XmlAttribute("displayFormat")]
        public SPNumberFormatTypes DisplayFormat
        {
            get { return _displayFormat; }
            set { FailIfFrozen(); _displayFormat = value; }
        }

        /// <summary>
        /// Represents the value of the LCID attribute. 
        /// </summary>
        [XmlAttribute("locale")]
        public int CurrencyLocaleId
        {
            get { return _currencyLocaleId; }
            set { FailIfFrozen(); _currencyLocaleId = value; }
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
        /// Represents the value of the Formula element.
        /// </summary>
        [XmlElement(ElementName="Formula")]
        public string Formula
        {
            get { return _formula; }
            set { FailIfFrozen(); _formula = value; }
        }

        /// <summary>
        /// See <see cref="ISPPDeploymentElementVisitor.Visit(BRIRERELFieldCalculatedElement,object)"/>.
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
            // The enum name is written as text, so renaming an SPFieldType member would change the
            // emitted schema.
            writer.WriteAttributeString("ResultType", _outputType.ToString());
            // Zero or a negative id leaves LCID out, so the provisioned column keeps its own
            // locale instead of an invalid one.
            if (_currencyLocaleId > 0)
            {
                writer.WriteAttributeString("LCID", _currencyLocaleId.ToString(CultureInfo.InvariantCulture));
            }
            writer.WriteAttributeString("Format", _dateFormat.ToString());
            // Invariant ToString gives "True" or "False"; ToUpper turns it into "TRUE" or "FALSE",
            // the casing used for schema flags.
            writer.WriteAttributeString("Percentage", _showAsPercentage.ToString(CultureInfo.InvariantCulture).ToUpper());
            // A null or empty formula writes no Formula element at all rather than an empty one.
            if (!String.IsNullOrEmpty(_formula))
            {
                writer.WriteStartElement("Formula");
                writer.WriteString(_formula);
                writer.WriteEndElement();
            }
        }
    }
}
