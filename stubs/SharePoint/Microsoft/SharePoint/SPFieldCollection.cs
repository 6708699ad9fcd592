// Stand-in for SharePoint Server 2013: the fields of a list, or the site columns of a web.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Microsoft.SharePoint.StandIn;

namespace Microsoft.SharePoint
{
    public class SPFieldCollection : IEnumerable
    {
        private readonly SPWeb web;
        private readonly SPList list;
        private readonly bool available;

        internal SPFieldCollection(SPWeb web, SPList list, bool available = false)
        {
            this.web = web;
            this.list = list;
            this.available = available;
        }

        public SPWeb Web
        {
            get { return this.web; }
        }

        /// <summary>The stored fields (of the list, or of the web; for AvailableFields also of its parent webs).</summary>
        internal List<FieldData> Stored
        {
            get
            {
                if (this.list != null)
                {
                    return this.list.Data.Fields;
                }

                if (!this.available)
                {
                    return this.web.Data.Fields;
                }

                List<FieldData> all = new List<FieldData>();
                for (WebData w = this.web.Data; w != null; w = w.ParentWebId == Guid.Empty ? null : this.web.Site.Data.FindWeb(w.ParentWebId))
                {
                    all.AddRange(w.Fields.Where(f => !all.Any(a => a.Id == f.Id)));
                }

                return all;
            }
        }

        public int Count
        {
            get { return this.Stored.Count; }
        }

        public SPField this[int index]
        {
            get { return SPField.Create(this, this.Stored[index]); }
        }

        public SPField this[Guid id]
        {
            get
            {
                FieldData field = this.Stored.Find(f => f.Id == id);
                if (field == null)
                {
                    throw new ArgumentException("Value does not fall within the expected range. (Field " + id + ")");
                }

                return SPField.Create(this, field);
            }
        }

        /// <summary>The field with the display name (or, failing that, the internal name).</summary>
        public SPField this[string strDisplayName]
        {
            get { return this.GetField(strDisplayName); }
        }

        public SPField GetField(string strName)
        {
            FieldData field = this.Stored.Find(f => f.Title == strName) ?? this.Stored.Find(f => f.InternalName == strName) ?? this.Stored.Find(f => string.Equals(f.Title, strName, StringComparison.OrdinalIgnoreCase));
            if (field == null)
            {
                throw new ArgumentException("Field " + strName + " does not exist.");
            }

            return SPField.Create(this, field);
        }

        public SPField GetFieldByInternalName(string strName)
        {
            FieldData field = this.Stored.Find(f => f.InternalName == strName);
            if (field == null)
            {
                throw new ArgumentException("Field with internal name " + strName + " does not exist.");
            }

            return SPField.Create(this, field);
        }

        public SPField TryGetFieldByStaticName(string staticName)
        {
            FieldData field = this.Stored.Find(f => f.StaticName == staticName);
            return field == null ? null : SPField.Create(this, field);
        }

        public bool ContainsField(string fieldName)
        {
            return this.Stored.Any(f => f.InternalName == fieldName || f.Title == fieldName);
        }

        public bool Contains(Guid id)
        {
            return this.Stored.Any(f => f.Id == id);
        }

        /// <summary>Adds a field of the type with the display name; returns its internal name.</summary>
        public string Add(string strDisplayName, SPFieldType type, bool bRequired)
        {
            SPField field = new SPField(this, type.ToString(), strDisplayName) { Required = bRequired };
            return this.Add(field);
        }

        /// <summary>Adds a new field (made with a field constructor); returns its internal name (made unique).</summary>
        public string Add(SPField field)
        {
            FieldData data = FarmStore.Copy(field.Data);
            FarmStore.Write(f =>
            {
                List<FieldData> stored = this.Stored;
                if (stored.Any(d => d.Id == data.Id))
                {
                    throw new SPException("A duplicate field name \"" + data.InternalName + "\" was found.");
                }

                string name = data.InternalName;
                for (int i = 0; stored.Any(d => d.InternalName == name); i++)
                {
                    name = data.InternalName + i;
                }

                data.InternalName = name;
                data.StaticName = data.StaticName ?? name;
                stored.Add(data);
                this.AddToContentTypes(data, SPAddFieldOptions.AddToDefaultContentType);
            });
            return data.InternalName;
        }

        /// <summary>Adds the field a Field element describes (with its ID when it has one); returns its internal name.</summary>
        public string AddFieldAsXml(string schemaXml, bool addToDefaultView, SPAddFieldOptions op)
        {
            FieldData data = new FieldData();
            Fields.FromSchema(XElement.Parse(schemaXml), data);
            FarmStore.Write(f =>
            {
                List<FieldData> stored = this.Stored;
                if (stored.Any(d => d.Id == data.Id))
                {
                    throw new SPException("A field with id " + data.Id + " was found in this collection.");
                }

                if (stored.Any(d => d.InternalName == data.InternalName))
                {
                    if ((op & SPAddFieldOptions.AddFieldInternalNameHint) == 0 && this.list == null)
                    {
                        throw new SPException("A duplicate field name \"" + data.InternalName + "\" was found.");
                    }

                    string name = data.InternalName;
                    for (int i = 0; stored.Any(d => d.InternalName == name); i++)
                    {
                        name = data.InternalName + i;
                    }

                    data.InternalName = name;
                }

                stored.Add(data);
                this.AddToContentTypes(data, op);
                if (addToDefaultView && this.list != null)
                {
                    ViewData view = this.list.Data.Views.FirstOrDefault(v => v.DefaultView);
                    if (view != null)
                    {
                        view.ViewFields.Add(data.InternalName);
                    }
                }
            });
            return data.InternalName;
        }

        public void Delete(string strName)
        {
            FarmStore.Write(f =>
            {
                FieldData field = this.Stored.Find(d => d.InternalName == strName) ?? this.Stored.Find(d => d.Title == strName);
                if (field == null)
                {
                    throw new ArgumentException("Field " + strName + " does not exist.");
                }

                // Only FromBaseType and Sealed block deletion in this stub, whereas SharePoint
                // also refuses to delete a field whose AllowDeletion is false.
                if (field.FromBaseType || field.Sealed)
                {
                    throw new SPException("The field " + strName + " cannot be deleted.");
                }

                this.Stored.Remove(field);
                if (this.list != null)
                {
                    foreach (ContentTypeData type in this.list.Data.ContentTypes)
                    {
                        type.FieldLinks.RemoveAll(l => l.Id == field.Id);
                    }
                }
            });
        }

        public IEnumerator GetEnumerator()
        {
            return this.Stored.Select(f => SPField.Create(this, f)).ToList().GetEnumerator();
        }

        private void AddToContentTypes(FieldData data, SPAddFieldOptions op)
        {
            if (this.list == null || (op & SPAddFieldOptions.AddToNoContentType) != 0)
            {
                return;
            }

            IEnumerable<ContentTypeData> types = (op & SPAddFieldOptions.AddToAllContentTypes) != 0 ? this.list.Data.ContentTypes : this.list.Data.ContentTypes.Take(1);
            foreach (ContentTypeData type in types.Where(t => !t.FieldLinks.Any(l => l.Id == data.Id)))
            {
                type.FieldLinks.Add(new FieldLinkData { Id = data.Id, Name = data.InternalName });
            }
        }
    }
}
