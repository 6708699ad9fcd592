using System;
using System.ComponentModel;
using System.Globalization;
using System.Xml;
using System.Xml.Serialization;

using Microsoft.SharePoint;

namespace AldaTec.Platform.Deployment.Model
{
    /// <summary>
    /// Deployable form of the SPFieldMultiLineText field type. 
    /// </summary>
    [XmlRoot("FieldMultiLineText", Namespace = "http://www.aldatec.com/platform/deployment", IsNullable = false)]
    [Serializable]
    public class BRIRERELFieldMultiLineTextElement : BRIRERELFieldElement
    {
        /// <summary>
        /// NumberOfLines of zero means unset; WriteSchemaXml then omits NumLines.
        /// </summary>
        private int _numberOfLines;
        private bool _restrictedMode;
        private bool _richText;
        private bool _appendOnly;
        private bool _allowHyperlink;
        private bool _isolateStyles;
        private SPRichTextMode _richTextMode;

        /// <summary>
        /// Initializes a new instance of the BRIRERELFieldMultiLineTextElement class.
        /// </summary>
        public BRIRERELFieldMultiLineTextElement()
        {
            // do nothing.
        }

        /// <summary>
        /// Initializes a new instance of the BRIRERELFieldMultiLineTextElement class.
        /// </summary>
        /// <param name="source">A SPFieldMultiLineText instance to initialize from.</param>
        public BRIRERELFieldMultiLineTextElement(SPFieldMultiLineText source) : base(source)
        {
            // Seven settings are copied as they stand from the live column.
            _numberOfLines = source.NumberOfLines;
            _restrictedMode = source.RestrictedMode;
            _richText = source.RichText;
            _appendOnly = source.AppendOnly;
            _allowHyperlink = source.AllowHyperlink;
            _isolateStyles = source.IsolateStyles;
            _richTextMode = source.RichTextMode;
        }

        /// <summary>
        /// Initializes a new instance of the BRIRERELFieldMultiLineTextElement class.
        /// </summary>
        /// <param name="other">A BRIRERELFieldMultiLineTextElement instance to initialize from.</param>
        internal BRIRERELFieldMultiLineTextElement(BRIRERELFieldMultiLineTextElement other) : base(other)
        {
            _numberOfLines = other._numberOfLines;
            _restrictedMode = other._restrictedMode;
            _richText = other._richText;
            _appendOnly = other._appendOnly;
            _allowHyperlink = other._allowHyperlink;
            _isolateStyles = other._isolateStyles;
            _richTextMode = other._richTextMode;
        }

        /// <summary>
        /// Gets the corresponding field type.
        /// </summary>
        public override SPFieldType Type
        {
            // Multi-line text is reported as the Note field type.
            get { return SPFieldType.Note; }
        }

        /// <summary>
        /// Represents the value of the NumLines attribute.
        /// </summary>
        [XmlAttribute("numLines")]
        public int NumberOfLines
        {
            get { return _numberOfLines; }
            set { FailIfFrozen(); _numberOfLines = value; }
        }

        /// <summary>
        /// Represents the value of the RestrictedMode attribute.
        /// </summary>
        [XmlAttribute("restrictedMode")]
        [DefaultValue(false)]
        public bool RestrictedMode
        {
            get { return _restrictedMode; }
            set { FailIfFrozen(); _restrictedMode = value; }
        }

        /// <summary>
        /// Represents the value of the RichText attribute.
        /// </summary>
        [DefaultValue(false)]
        [XmlAttribute("richText")]
        public bool RichText
        {
            get { return _richText; }
            set { FailIfFrozen(); _richText = value; }
        }

        /// <summary>
        /// Represents the value of the RichTextMode attribute.
        /// </summary>
        [XmlAttribute("richTextMode")]
        public SPRichTextMode RichTextMode
        {
            get { return _richTextMode; }
            set { FailIfFrozen(); _richTextMode = value; }
        }

        /// <summary>
        /// Represents the value of the AppendOnly attribute.
        /// </summary>
        [DefaultValue(false)]
        [XmlAttribute("append")]
        public bool AppendOnly
        {
            get { return _appendOnly; }
            set { FailIfFrozen(); _appendOnly = value; }
        }

        /// <summary>
        /// Represents the value of the AllowHyperlink attribute.
        /// </summary>
        [DefaultValue(false)]
        [XmlAttribute("allowHyperlink")]
        public bool AllowHyperlink
        {
            get { return _allowHyperlink; }
            set { FailIfFrozen(); _allowHyperlink = value; }
        }

        /// <summary>
        /// Represents the value of the IsolateStyles attribute.
        /// </summary>
        [DefaultValue(false)]
        [XmlAttribute("isolateStyles")]
        public bool IsolateStyles
        {
            get { return _isolateStyles; }
            set { FailIfFrozen(); _isolateStyles = value; }
        }

        /// <summary>
        /// See <see cref="ISPPDeploymentElementVisitor.Visit(BRIRERELFieldMultiLineTextElement,object)"/>.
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
            // Boolean flags are always written as "TRUE" or "FALSE", even when false.
            writer.WriteAttributeString("AppendOnly", _appendOnly.ToString(CultureInfo.InvariantCulture).ToUpper());
            writer.WriteAttributeString("AllowHyperlink", _allowHyperlink.ToString(CultureInfo.InvariantCulture).ToUpper());
            writer.WriteAttributeString("IsolateStyles", _isolateStyles.ToString(CultureInfo.InvariantCulture).ToUpper());
            // Zero or a negative line count omits NumLines so the site default applies.
            if (_numberOfLines > 0)
            {
                writer.WriteAttributeString("NumLines", _numberOfLines.ToString(CultureInfo.InvariantCulture));
            }
            writer.WriteAttributeString("RestrictedMode", _restrictedMode.ToString(CultureInfo.InvariantCulture).ToUpper());
            writer.WriteAttributeString("RichText", _richText.ToString(CultureInfo.InvariantCulture).ToUpper());
            // Rich text mode is written as the enum member name.
            writer.WriteAttributeString("RichTextMode", _richTextMode.ToString());
        }
    }
}
