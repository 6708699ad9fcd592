using System;
using System.ComponentModel;
using System.Globalization;
using System.Xml;
using System.Xml.Serialization;

using Microsoft.SharePoint;

namespace AldaTec.Platform.Deployment.Model
{
    /// <summary>
    /// Deployable form of the MultiChoice field type.
    /// </summary>
    [XmlRoot("FieldMultiChoice", Namespace = "http://www.aldatec.com/platform/deployment", IsNullable = false)]
    [Serializable]
    public class BRIRERELFieldMultiChoiceElement : BRIRERELFieldElement
    {
        private bool _fillInChoice;
        /// <summary>
        /// Stays null until a constructor fills it or Choices is first read while unfrozen.
        /// </summary>
        private BRIRERELStringElementCollection _choices;

        /// <summary>
        /// Initializes a new instance of the BRIRERELFieldMultiChoiceElement class.
        /// </summary>
        public BRIRERELFieldMultiChoiceElement()
        {
            // do nothing.
        }

        /// <summary>
        /// Initializes a new instance of the BRIRERELFieldMultiChoiceElement class.
        /// </summary>
        /// <param name="source">A SPFieldMultiChoice instance to initialize from.</param>
        public BRIRERELFieldMultiChoiceElement(SPFieldMultiChoice source) : base(source)
        {
            _fillInChoice = source.FillInChoice;
            // The collection is created with this element as owner before any choice is added.
            _choices = new BRIRERELStringElementCollection(this);
            foreach (string value in source.Choices)
            {
                _choices.Add(new BRIRERELStringElement(value));
            }
        }
        
        /// <summary>
        /// Initializes a new instance of the BRIRERELFieldMultiChoiceElement class.
        /// </summary>
        /// <param name="other">A BRIRERELFieldMultiChoiceElement instance to initialize from.</param>
        internal BRIRERELFieldMultiChoiceElement(BRIRERELFieldMultiChoiceElement other) : base(other)
        {
            _fillInChoice = other._fillInChoice;
            _choices = new BRIRERELStringElementCollection(this);
            // Each choice is rebuilt from its value, so the copy shares no choice elements with
            // the original.
            if (other.HasChoices)
            {
                foreach (BRIRERELStringElement c in other.Choices)
                {
                    _choices.Add(new BRIRERELStringElement(c.Value));
                }
            }
        }

        /// <summary>
        /// Gets the corresponding field type.
        /// </summary>
        public override SPFieldType Type
        {
            get { return SPFieldType.MultiChoice; }
        }

        /// <summary>
        /// Represents the value of the FillInChoice attribute.
        /// </summary>
        [DefaultValue(false)]
        [XmlAttribute("fillInChoice")]
        public bool FillInChoice
        {
            get { return _fillInChoice; }
            set { FailIfFrozen(); _fillInChoice = value; }
        }

        /// <summary>
        /// Is a convenience property that provides read/write access to the Choices element.
        /// </summary>
        [XmlArray(ElementName="Choices")]
        [XmlArrayItem(ElementName="Choice")]
        public BRIRERELStringElementCollection Choices
        {
            get
            {
                // Created lazily only while unfrozen; once frozen, an element with no choices
                // returns null instead of an empty list.
                if (_choices == null && !IsFrozen)
                {
                    _choices = new BRIRERELStringElementCollection(this);
                }     
                return _choices;
            }
        }

        /// <summary>
        /// Indicates whether or not this object has choices specified.
        /// </summary>
        /// <returns>true if there are any choices.</returns>
        public bool HasChoices
        {
            // Checks the field directly so that asking does not create an empty collection.
            get { return _choices != null && _choices.Count > 0; }
        }

        /// <summary>
        /// See <see cref="ISPPDeploymentElementVisitor.Visit(BRIRERELFieldMultiChoiceElement,object)"/>.
        /// </summary>
        public override void Accept(ISPPDeploymentElementVisitor visitor, object context)
        {
            visitor.Visit(this, context);
        }

        /// <summary>
        /// Inheritors may override this OnFreeze() to freeze a copy of their own stuff.
        /// </summary>
        protected override void OnFreeze()
        {
            // A non-empty list is frozen with the element; an empty one is dropped so the frozen
            // element has no choices list.
            if (HasChoices)
            {
                _choices.Freeze();
            }
            else
            {
                _choices = null;
            }
        }

        /// <summary>
        /// Provides implementation for <see cref="BRIRERELDeploymentElement.WriteSchemaXml(XmlWriter)"/>.
        /// </summary>
        /// <param name="writer">XmlWriter to output to.</param>
        protected override void WriteSchemaXml(XmlWriter writer)
        {
            writer.WriteAttributeString("FillInChoice", _fillInChoice.ToString(CultureInfo.InvariantCulture).ToUpper());
            // CHOICES is always written, even empty, giving an empty element when there are no
            // choices.
            writer.WriteStartElement("CHOICES");
            if (HasChoices)
            {
                foreach (BRIRERELStringElement choice in _choices)
                {
                    writer.WriteStartElement("CHOICE");
                    writer.WriteString(choice.Value);
                    writer.WriteEndElement();
                }
            }
            writer.WriteEndElement();
        }
    }
}
