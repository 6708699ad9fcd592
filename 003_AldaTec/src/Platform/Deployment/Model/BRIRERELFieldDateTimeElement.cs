using System;
using System.Globalization;
using System.Xml;
using System.Xml.Serialization;

using Microsoft.SharePoint;

namespace AldaTec.Platform.Deployment.Model
{
    /// <summary>
    /// Deployable form of the DateTime field type. 
    /// </summary>
    [XmlRoot("FieldDateTime", Namespace = "http://www.aldatec.com/platform/deployment", IsNullable = false)]
    [Serializable]
    public class BRIRERELFieldDateTimeElement : BRIRERELFieldElement
    {
        /// <summary>
        /// Both settings are copied from the source or the copy constructor and are otherwise their
        /// enum defaults.
        /// </summary>
        private SPCalendarType _calendarType;
        private SPDateTimeFieldFormatType _displayFormat;

        /// <summary>
        /// Initializes a new instance of the BRIRERELFieldDateTimeElement class.
        /// </summary>
        public BRIRERELFieldDateTimeElement()
        {
            // do nothing.
        }

        /// <summary>
        /// Initializes a new instance of the BRIRERELFieldDateTimeElement class.
        /// </summary>
        /// <param name="source">A SPFieldDateTime instance to initialize from.</param>
        public BRIRERELFieldDateTimeElement(SPFieldDateTime source) : base(source)
        {
            _calendarType = source.CalendarType;
            _displayFormat = source.DisplayFormat;
        }

        /// <summary>
        /// Initializes a new instance of the BRIRERELFieldDateTimeElement class.
        /// </summary>
        /// <param name="other">A BRIRERELFieldDateTimeElement instance to initialize from.</param>
        internal BRIRERELFieldDateTimeElement(BRIRERELFieldDateTimeElement other) : base(other)
        {
            _calendarType = other._calendarType;
            _displayFormat = other._displayFormat;
        }

        /// <summary>
        /// Gets the corresponding field type.
        /// </summary>
        public override SPFieldType Type
        {
            get { return SPFieldType.DateTime; }
        }

        /// <summary>
        /// Represents the value of the CalType attribute.
        /// </summary>
        [XmlAttribute("calendarType")]
        public SPCalendarType CalendarType
        {
            get { return _calendarType; }
            set { FailIfFrozen(); _calendarType = value; }
        }

        /// <summary>
        /// Represents the value of the Format attribute.
        /// </summary>
        [XmlAttribute("format")]
        public SPDateTimeFieldFormatType DisplayFormat
        {
            get { return _displayFormat; }
            set { FailIfFrozen(); _displayFormat = value; }
        }

        /// <summary>
        /// See <see cref="ISPPDeploymentElementVisitor.Visit(BRIRERELFieldDateTimeElement,object)"/>.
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
            // CalType is the numeric enum value, while Format below uses the enum name.
            writer.WriteAttributeString("CalType", ((int)_calendarType).ToString(CultureInfo.InvariantCulture));
            // The name of the format member is written as the Format text.
            writer.WriteAttributeString("Format", _displayFormat.ToString());
        }
    }
}
