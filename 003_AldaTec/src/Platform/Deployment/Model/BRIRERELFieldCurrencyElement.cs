using System;
using System.Globalization;
using System.Xml;
using System.Xml.Serialization;

using Microsoft.SharePoint;

namespace AldaTec.Platform.Deployment.Model
{
    /// <summary>
    /// Deployable form of the Currency field type. 
    /// </summary>
    [XmlRoot("FieldCurrency", Namespace = "http://www.aldatec.com/platform/deployment", IsNullable = false)]
    [Serializable]
    public class BRIRERELFieldCurrencyElement : BRIRERELFieldNumberElement
    {
        /// <summary>
        /// Only the locale is stored here; number format, range and percentage come from the base
        /// number element.
        /// </summary>
        private int _currencyLocaleId;
        /// <summary>
        /// Initializes a new instance of the BRIRERELFieldCurrencyElement class.
        /// </summary>
        public BRIRERELFieldCurrencyElement()
        {
            // do nothing.
        }

        /// <summary>
        /// Initializes a new instance of the BRIRERELFieldCurrencyElement class.
        /// </summary>
        /// <param name="source">A SPFieldCurrency instance to initialize from.</param>
        public BRIRERELFieldCurrencyElement(SPFieldCurrency source) : base(source)
        {
            // The base constructor has already copied the number settings before the locale is
            // read.
            _currencyLocaleId = source.CurrencyLocaleId;
        }

        /// <summary>
        /// Initializes a new instance of the BRIRERELFieldCurrencyElement class.
        /// </summary>
        /// <param name="other">A BRIRERELFieldCurrencyElement instance to initialize from.</param>
        internal BRIRERELFieldCurrencyElement(BRIRERELFieldCurrencyElement other) : base(other)
        {
            _currencyLocaleId = other._currencyLocaleId;
        }

        /// <summary>
        /// Gets the corresponding field type.
        /// </summary>
        public override SPFieldType Type
        {
            // Overrides the Number type reported by the base class.
            get { return SPFieldType.Currency; }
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
        /// See <see cref="ISPPDeploymentElementVisitor.Visit(BRIRERELFieldCurrencyElement,object)"/>.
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
            // LCID is emitted before the inherited attributes; zero or negative omits it so the
            // site default applies.
            if (_currencyLocaleId > 0)
            {
                writer.WriteAttributeString("LCID", _currencyLocaleId.ToString(CultureInfo.InvariantCulture));
            }
            // Adds Decimals, Max, Min and Percentage from the number element after the locale.
            base.WriteSchemaXml(writer);
        }
    }
}
