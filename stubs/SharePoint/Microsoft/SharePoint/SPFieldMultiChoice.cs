// Stand-in for SharePoint Server 2013: a field whose value is one or more of its choices.
using System;
using System.Collections.Specialized;
using System.Globalization;
using Microsoft.SharePoint.StandIn;

namespace Microsoft.SharePoint
{
    public class SPFieldMultiChoice : SPField
    {
        public SPFieldMultiChoice(SPFieldCollection fields, string fieldName)
            : base(fields, fieldName)
        {
        }

        public SPFieldMultiChoice(SPFieldCollection fields, string typeName, string displayName)
            : base(fields, typeName, displayName)
        {
        }

        internal SPFieldMultiChoice(SPFieldCollection fields, FieldData data)
            : base(fields, data)
        {
        }

        /// <summary>
        /// Changes made through the returned StringCollection do not reach the field's data,
        /// because ChoiceList hides Add, Remove and Clear with new rather than overriding them; in
        /// SharePoint, edits to Choices are saved by the field's Update.
        /// </summary>
        public StringCollection Choices
        {
            get
            {
                ChoiceList choices = new ChoiceList(this.Data);
                choices.AddRange(this.Data.Choices.ToArray());
                choices.Attached = true;
                return choices;
            }
        }

        public bool FillInChoice
        {
            get { return this.Data.Attribute("FillInChoice") == "TRUE"; }
            set { this.Data.Attributes["FillInChoice"] = value ? "TRUE" : "FALSE"; }
        }

        public override object GetFieldValue(string value)
        {
            return this.Type == SPFieldType.MultiChoice ? (object)new SPFieldMultiChoiceValue(value) : value;
        }

        /// <summary>The choices, written back to the field's data as they change.</summary>
        private sealed class ChoiceList : StringCollection
        {
            private readonly FieldData data;

            public ChoiceList(FieldData data)
            {
                this.data = data;
            }

            public bool Attached { get; set; }

            public new int Add(string value)
            {
                int index = base.Add(value);
                this.Sync();
                return index;
            }

            public new void Remove(string value)
            {
                base.Remove(value);
                this.Sync();
            }

            public new void Clear()
            {
                base.Clear();
                this.Sync();
            }

            private void Sync()
            {
                if (this.Attached)
                {
                    this.data.Choices = new System.Collections.Generic.List<string>();
                    foreach (string choice in this)
                    {
                        this.data.Choices.Add(choice);
                    }
                }
            }
        }
    }
}
