// Stand-in for SharePoint Server 2013: a field (column) of a list or web, or a new field until it is added.
using System;
using System.Globalization;
using System.Linq;
using Microsoft.SharePoint.StandIn;

namespace Microsoft.SharePoint
{
    public class SPField
    {
        private readonly SPFieldCollection fields;
        private FieldData detached;
        private Guid id;

        /// <summary>A new field of the type (its name as in SPFieldType, e.g. "Text"); SPFieldCollection.Add stores it.</summary>
        public SPField(SPFieldCollection fields, string typeName, string displayName)
        {
            this.fields = fields;
            SPFieldType type;
            bool known = Enum.TryParse(typeName, true, out type);
            this.detached = new FieldData { Title = displayName, InternalName = Fields.EncodeName(displayName), Type = (int)(known ? type : SPFieldType.Invalid), TypeAsString = typeName };
            this.detached.StaticName = this.detached.InternalName;
            this.id = this.detached.Id;
        }

        public SPField(SPFieldCollection fields, string fieldName)
        {
            this.fields = fields;
            this.id = fields.GetFieldByInternalName(fieldName).Id;
        }

        internal SPField(SPFieldCollection fields, FieldData data)
        {
            this.fields = fields;
            this.id = data.Id;
        }

        internal FieldData Data
        {
            get
            {
                if (this.detached != null)
                {
                    return this.detached;
                }

                FieldData data = this.fields.Stored.Find(f => f.Id == this.id);
                if (data == null)
                {
                    throw new ArgumentException("The field " + this.id + " does not exist.");
                }

                return data;
            }
        }

        internal void Attach()
        {
            this.detached = null;
        }

        public Guid Id
        {
            get { return this.id; }
        }

        public SPFieldCollection ParentCollection
        {
            get { return this.fields; }
        }

        public string InternalName
        {
            get { return this.Data.InternalName; }
        }

        public string StaticName
        {
            get { return this.Data.StaticName; }
            set { this.Data.StaticName = value; }
        }

        public string Title
        {
            get { return this.Data.Title; }
            set { this.Data.Title = value; }
        }

        /// <summary>A new control that edits the field's value, by the field's type.</summary>
        public virtual Microsoft.SharePoint.WebControls.BaseFieldControl FieldRenderingControl
        {
            get
            {
                Microsoft.SharePoint.WebControls.BaseFieldControl control;
                // This getter gives DateTime, Note and MultiChoice their own control and every
                // other type a TextField, and SPFieldBoolean does not override it, whereas
                // SharePoint gives a yes/no field a BooleanField.
                switch (this.Type)
                {
                    case SPFieldType.DateTime:
                        control = new Microsoft.SharePoint.WebControls.DateTimeField();
                        break;
                    case SPFieldType.Note:
                        control = new Microsoft.SharePoint.WebControls.NoteField();
                        break;
                    case SPFieldType.MultiChoice:
                        control = new Microsoft.SharePoint.WebControls.CheckBoxChoiceField();
                        break;
                    default:
                        control = new Microsoft.SharePoint.WebControls.TextField();
                        break;
                }

                control.FieldName = this.InternalName;
                return control;
            }
        }

        public SPFieldType Type
        {
            get { return (SPFieldType)this.Data.Type; }
            set { this.Data.Type = (int)value; this.Data.TypeAsString = value.ToString(); }
        }

        public string TypeAsString
        {
            get { return this.Data.TypeAsString ?? this.Type.ToString(); }
        }

        public string Group
        {
            get { return this.Data.Group; }
            set { this.Data.Group = value ?? string.Empty; }
        }

        public string Description
        {
            get { return this.Data.Description; }
            set { this.Data.Description = value ?? string.Empty; }
        }

        public bool Required
        {
            get { return this.Data.Required; }
            set { this.Data.Required = value; }
        }

        public bool Hidden
        {
            get { return this.Data.Hidden; }
            set { this.Data.Hidden = value; }
        }

        public bool CanToggleHidden
        {
            get { return this.Data.CanToggleHidden ?? !this.Data.FromBaseType; }
        }

        // SharePoint's own setter of a field's boolean attributes (reached by reflection by callers
        // that unlock CanToggleHidden); changes the field's schema until Update.
        internal void SetFieldBoolValue(string name, bool value)
        {
            if (name == "CanToggleHidden")
            {
                this.Data.CanToggleHidden = value;
            }
            else
            {
                throw new ArgumentException("Unknown field attribute " + name, "name");
            }
        }

        public bool ReadOnlyField
        {
            get { return this.Data.ReadOnlyField; }
            set { this.Data.ReadOnlyField = value; }
        }

        public bool Sealed
        {
            get { return this.Data.Sealed; }
            set { this.Data.Sealed = value; }
        }

        public bool FromBaseType
        {
            get { return this.Data.FromBaseType; }
        }

        public bool Indexed
        {
            get { return this.Data.Indexed; }
            set { this.Data.Indexed = value; }
        }

        public bool EnforceUniqueValues
        {
            get { return this.Data.EnforceUniqueValues; }
            set { this.Data.EnforceUniqueValues = value; }
        }

        public string DefaultValue
        {
            get { return this.Data.DefaultValue; }
            set { this.Data.DefaultValue = value; }
        }

        public object DefaultValueTyped
        {
            get { return this.Data.DefaultValue == null ? null : this.GetFieldValue(this.Data.DefaultValue); }
        }

        public bool ShowInNewForm
        {
            get { return this.Data.Attribute("ShowInNewForm") != "FALSE"; }
            set { this.Data.Attributes["ShowInNewForm"] = value ? "TRUE" : "FALSE"; }
        }

        public bool ShowInEditForm
        {
            get { return this.Data.Attribute("ShowInEditForm") != "FALSE"; }
            set { this.Data.Attributes["ShowInEditForm"] = value ? "TRUE" : "FALSE"; }
        }

        public bool ShowInDisplayForm
        {
            get { return this.Data.Attribute("ShowInDisplayForm") != "FALSE"; }
            set { this.Data.Attributes["ShowInDisplayForm"] = value ? "TRUE" : "FALSE"; }
        }

        /// <summary>Whether the field may be deleted (null when the schema does not say), as SharePoint's Nullable&lt;bool&gt;.</summary>
        public bool? AllowDeletion
        {
            get { string value = this.Data.Attribute("AllowDeletion"); return value == null ? (bool?)null : value != "FALSE"; }
            set { if (value.HasValue) { this.Data.Attributes["AllowDeletion"] = value.Value ? "TRUE" : "FALSE"; } else { this.Data.Attributes.Remove("AllowDeletion"); } }
        }

        public bool NoCrawl
        {
            get { return this.Data.Attribute("NoCrawl") == "TRUE"; }
            set { this.Data.Attributes["NoCrawl"] = value ? "TRUE" : "FALSE"; }
        }

        public string ValidationFormula
        {
            get { return this.Data.Attribute("ValidationFormula"); }
            set { this.Data.Attributes["ValidationFormula"] = value; }
        }

        public string ValidationMessage
        {
            get { return this.Data.Attribute("ValidationMessage"); }
            set { this.Data.Attributes["ValidationMessage"] = value; }
        }

        public string JSLink
        {
            get { return this.Data.Attribute("JSLink"); }
            set { this.Data.Attributes["JSLink"] = value; }
        }

        public virtual Type FieldValueType
        {
            get { return typeof(string); }
        }

        /// <summary>The typed value of a stored (string) value: a number, date, user or lookup value …</summary>
        public virtual object GetFieldValue(string value)
        {
            return value;
        }

        public virtual string GetFieldValueAsText(object value)
        {
            return value == null ? string.Empty : Convert.ToString(value, CultureInfo.CurrentCulture);
        }

        /// <summary>Writes the changed field definition.</summary>
        public virtual void Update()
        {
            this.Update(false);
        }

        /// <summary>
        /// pushChangesToLists is ignored in this stub: only the field in this collection is
        /// replaced, whereas SharePoint with true also pushes a site column's change to the lists
        /// that use it.
        /// </summary>
        public void Update(bool pushChangesToLists)
        {
            if (this.detached != null)
            {
                return;
            }

            FieldData changed = FarmStore.Copy(this.Data);
            FarmStore.Write(f =>
            {
                int index = this.fields.Stored.FindIndex(d => d.Id == this.id);
                this.fields.Stored[index] = changed;
            });
        }

        public void Delete()
        {
            this.fields.Delete(this.InternalName);
        }

        public override string ToString()
        {
            return this.Title;
        }

        /// <summary>A handle of the class that belongs to the field's type.</summary>
        internal static SPField Create(SPFieldCollection fields, FieldData data)
        {
            if (data.TypeAsString == "BusinessData")
            {
                return new SPBusinessDataField(fields, data);
            }

            if (data.TypeAsString == "TaxonomyFieldType" || data.TypeAsString == "TaxonomyFieldTypeMulti")
            {
                return new Taxonomy.TaxonomyField(fields, data);
            }

            switch ((SPFieldType)data.Type)
            {
                case SPFieldType.Text: return new SPFieldText(fields, data);
                case SPFieldType.Note: return new SPFieldMultiLineText(fields, data);
                case SPFieldType.Number: return new SPFieldNumber(fields, data);
                case SPFieldType.Currency: return new SPFieldCurrency(fields, data);
                case SPFieldType.Integer:
                case SPFieldType.Counter: return new SPFieldNumber(fields, data);
                case SPFieldType.DateTime: return new SPFieldDateTime(fields, data);
                case SPFieldType.Boolean: return new SPFieldBoolean(fields, data);
                case SPFieldType.Choice: return new SPFieldChoice(fields, data);
                case SPFieldType.MultiChoice: return new SPFieldMultiChoice(fields, data);
                case SPFieldType.User: return new SPFieldUser(fields, data);
                case SPFieldType.Lookup: return data.Attributes.ContainsKey("List") ? new SPFieldLookup(fields, data) : new SPField(fields, data);
                case SPFieldType.URL: return new SPFieldUrl(fields, data);
                case SPFieldType.Calculated: return new SPFieldCalculated(fields, data);
                case SPFieldType.Computed: return new SPFieldComputed(fields, data);
                case SPFieldType.Guid: return new SPFieldGuid(fields, data);
                default: return new SPField(fields, data);
            }
        }
    }
}
