/*
 * Holds the external-data binding of a SharePoint business data field on top of the text-field
 * element it extends: its system instance, entity namespace and name, the shown and related field
 * names, the profile and the actions flag. An instance is filled in one of three ways: from a live
 * SPBusinessDataField, by copying another element of this class, or by XmlSerializer through the
 * parameterless constructor and public setters. Every setter calls FailIfFrozen before storing, so
 * the base class's frozen state decides when edits go through.
 */
namespace AldaTec.Platform.Deployment.Model {
    using System;
    using Microsoft.SharePoint;
    using System.ComponentModel;
    using System.Xml.Serialization;

    /// <remarks/>
    [Serializable()]
    [XmlRoot("FieldBDC", Namespace = "http://www.aldatec.com/platform/deployment", IsNullable = false)]
    public class BRIRERELBusinessDataFieldElement : BRIRERELFieldTextElement {
        /// <remarks/>
        public BRIRERELBusinessDataFieldElement() { }

        /// <remarks/>
        public BRIRERELBusinessDataFieldElement(SPBusinessDataField field)
            : base(field) {
            _systemInstance = field.SystemInstanceName;
            _entityName = field.EntityName;
            _entityNamespace = field.EntityNamespace;
            _fieldName = field.BdcFieldName;
            _relatedFieldName = field.RelatedField;
            _secondaryFieldNames = field.GetSecondaryFieldsNames();
            _profile = field.Profile;
            _actions = field.HasActions;
        }

        /// <remarks/>
        internal BRIRERELBusinessDataFieldElement(BRIRERELBusinessDataFieldElement source)
            : base(source) {
            _systemInstance = source._systemInstance;
            _entityName = source._entityName;
            _entityNamespace = source._entityNamespace;
            _fieldName = source._fieldName;
            _relatedFieldName = source._relatedFieldName;
            // Array assignment copies only the reference, so the copy and the source share one
            // array. Changing an entry through either one is seen by both, but assigning a new
            // array through either setter is not.
            _secondaryFieldNames = source._secondaryFieldNames;
            _profile = source._profile;
            _actions = source._actions;
        }

        /// <remarks/>
        [XmlElement(ElementName = "SystemInstance")]
        public string SystemInstance {
            get { return _systemInstance; }
            set { FailIfFrozen(); _systemInstance = value; }
        }

        /// <remarks/>
        [XmlElement(ElementName = "EntityNamespace")]
        public string EntityNamespace {
            get { return _entityNamespace; }
            set { FailIfFrozen(); _entityNamespace = value; }
        }
        /// <remarks/>
        [XmlElement(ElementName = "EntityName")]
        public string EntityName {
            get { return _entityName; }
            set { FailIfFrozen(); _entityName = value; }
        }

        /// <remarks/>
        [XmlElement(ElementName = "FieldName")]
        public string FieldName {
            get { return _fieldName; }
            set { FailIfFrozen(); _fieldName = value; }
        }

        /// <remarks/>
        [XmlElement(ElementName = "RelatedFieldName")]
        public string RelatedFieldName {
            get { return _relatedFieldName; }
            set { FailIfFrozen(); _relatedFieldName = value; }
        }

        /// <remarks/>
        [XmlArray(ElementName = "SecondaryFieldNames")]
        [XmlArrayItem(ElementName = "FieldName")]
        public string[] SecondaryFieldNames {
            // Serialized as a SecondaryFieldNames element holding one FieldName child per entry,
            // so two names give two FieldName children.
            get { return _secondaryFieldNames; }
            set { FailIfFrozen(); _secondaryFieldNames = value; }
        }

        /// <remarks/>
        [XmlElement(ElementName = "Profile")]
        public string Profile {
            get {
                return _profile;
            }
            set {
                FailIfFrozen();
                _profile = value;
            }
        }
        /// <remarks/>
        [XmlElement(ElementName = "Actions")]
        [DefaultValue(false)]
        public bool Actions {
            // Because of DefaultValue(false), XmlSerializer leaves out the Actions element when
            // this is false. Reading a document that lacks the element leaves the value false.
            get {
                return _actions;
            }
            set {
                FailIfFrozen();
                _actions = value;
            }
        }

        /// <remarks/>
        public override SPFieldType Type {
            get {
                // Reports SPFieldType.Invalid rather than a concrete type, so this element is told
                // apart by its class, which is what Accept hands to the visitor.
                return SPFieldType.Invalid;
            }
        }

        /// <remarks/>
        public override void Accept(ISPPDeploymentElementVisitor visitor, object context) {
            // Here this has the static type of this class, so overload resolution picks the
            // visitor's Visit overload for business data fields and passes context through
            // unchanged.
            visitor.Visit(this, context);
        }

        /// <remarks/>
        string _systemInstance;
        /// <remarks/>
        string _entityNamespace;
        /// <remarks/>
        string _entityName;
        /// <remarks/>
        string _fieldName;
        /// <remarks/>
        string _relatedFieldName;
        /// <remarks/>
        string[] _secondaryFieldNames;
        /// <remarks/>
        string _profile;
        /// <remarks/>
        bool _actions;
    }
}
