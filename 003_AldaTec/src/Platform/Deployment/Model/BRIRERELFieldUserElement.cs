/*
 * Models a SharePoint person-or-group field, keeping its display, multi-value, presence, selection
 * group and selection mode settings alongside the base field element. The values come from a live
 * SPFieldUser, from another element of this class, or from XML attributes, and setters go through
 * FailIfFrozen. Two outputs use the values differently. XmlSerializer writes the lowercase model
 * attributes, omitting the booleans when false and the group when 0, while WriteSchemaXml renders
 * the capitalised field-schema attributes.
 */
namespace AldaTec.Platform.Deployment.Model {
    using Microsoft.SharePoint;
    using System;
    using System.ComponentModel;
    using System.Xml.Serialization;
    using System.Globalization;
    using System.Xml;
    
    /// <remarks/>
    [Serializable()]
    [XmlRoot("FieldUser", Namespace="http://www.aldatec.com/platform/deployment", IsNullable=false)]
    public class BRIRERELFieldUserElement : BRIRERELFieldElement {
        /// <remarks/>
        public BRIRERELFieldUserElement() { }

        /// <remarks/>
        public BRIRERELFieldUserElement(SPFieldUser source) :
            base(source) {
            _allowDisplay = source.AllowDisplay;
            _allowMultipleValues = source.AllowMultipleValues;
            _presence = source.Presence;
            _selectionGroup = source.SelectionGroup;
            _selectionMode = source.SelectionMode;   
        }

        /// <remarks/>
        internal BRIRERELFieldUserElement(BRIRERELFieldUserElement source) :
            base(source) {
            _allowDisplay = source._allowDisplay;
            _allowMultipleValues = source._allowMultipleValues;
            _presence = source._presence;
            _selectionGroup = source._selectionGroup;
            _selectionMode = source._selectionMode;
        }

        /// <remarks/>
        [XmlAttribute(AttributeName="display")]
        [DefaultValue(false)]
        public bool AllowDisplay {
            get { return _allowDisplay; }
            set { FailIfFrozen(); _allowDisplay = value; }
        }
        /// <remarks/>
        [XmlAttribute(AttributeName = "multipleValues")]
        [DefaultValue(false)]
        public bool AllowMultipleValues {
            get { return _allowMultipleValues; }
            set { FailIfFrozen(); _allowMultipleValues = value; }
        }

        /// <remarks/>
        [XmlAttribute(AttributeName="presence")]
        [DefaultValue(false)]
        public bool Presence {
            get { return _presence; }
            set { FailIfFrozen(); _presence = value; }
        }

        /// <remarks/>
        [XmlAttribute(AttributeName="selectionGroup")]
        [DefaultValue(0)]
        public int SelectionGroup {
            // A value of 0 means no group. It is the default that XmlSerializer skips, and
            // WriteSchemaXml writes UserSelectionGroup only for values above 0.
            get { return _selectionGroup; }
            set { FailIfFrozen(); _selectionGroup = value; }
        }

        /// <remarks/>
        [XmlAttribute(AttributeName="selectionMode")]
        public SPFieldUserSelectionMode SelectionMode {
            get { return _selectionMode; }
            set { FailIfFrozen(); _selectionMode = value; }
        }

        /// <remarks/>
        public override SPFieldType Type {
            get {
                return SPFieldType.User;
            }
        }

        #region Visitor Pattern
        /// <remarks/>
        public override void Accept(ISPPDeploymentElementVisitor visitor, object context) {
            visitor.Visit(this, context);
        }
        #endregion

        /// <remarks/>
        protected override void WriteSchemaXml(XmlWriter writer) {
            // bool.ToString gives True or False whatever the culture, and ToUpper turns that into
            // TRUE or FALSE, so a multi-value field gets Mult="TRUE". Both Mult and Presence are
            // written every time.
            writer.WriteAttributeString("Mult", _allowMultipleValues.ToString(CultureInfo.InvariantCulture).ToUpper());
            writer.WriteAttributeString("Presence", _presence.ToString(CultureInfo.InvariantCulture).ToUpper());
            // Written as the enum member name, for example UserSelectionMode="PeopleOnly".
            writer.WriteAttributeString("UserSelectionMode", _selectionMode.ToString());
            // Groups of 0 or less are left out, so a group of 12 gives UserSelectionGroup="12"
            // while 0 writes nothing.
            if (_selectionGroup>0) {
                writer.WriteAttributeString("UserSelectionGroup", _selectionGroup.ToString(CultureInfo.InvariantCulture));
            }
        }

        /// <remarks/>
        private bool _allowDisplay;
        /// <remarks/>
        private bool _allowMultipleValues;
        /// <remarks/>
        private bool _presence;
        /// <remarks/>
        private int _selectionGroup;
        /// <remarks/>
        private SPFieldUserSelectionMode _selectionMode;
    }
}
