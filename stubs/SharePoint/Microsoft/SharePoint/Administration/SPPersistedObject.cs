// Stand-in for SharePoint Server 2013: an object stored in the configuration database (the farm file).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Microsoft.SharePoint.StandIn;

namespace Microsoft.SharePoint.Administration
{
    /// <summary>
    /// Stored by type name, Id, Name, parent Id and the values of its [Persisted] fields (over the class
    /// hierarchy); materialised again through its parameterless constructor, as SharePoint does.
    /// </summary>
    public abstract class SPPersistedObject
    {
        private Guid id;
        private string name;
        private Guid parentId;
        internal int storedVersion;

        [Persisted]
        private Hashtable properties;

        [Persisted]
        private SPObjectStatus status;

        protected SPPersistedObject()
        {
        }

        protected SPPersistedObject(string name, SPPersistedObject parent)
            : this(name, parent, Guid.NewGuid())
        {
        }

        protected SPPersistedObject(string name, SPPersistedObject parent, Guid id)
        {
            if (parent == null && !(this is SPFarm))
            {
                throw new ArgumentNullException("parent");
            }

            this.name = name ?? string.Empty;
            this.parentId = parent == null ? Guid.Empty : parent.Id;
            this.id = id;
        }

        public Guid Id
        {
            get { return this.id; }
            set { this.id = value; }
        }

        public string Name
        {
            get { return this.name; }
            set { this.name = value; }
        }

        public virtual string DisplayName
        {
            get { return this.name; }
        }

        public virtual string TypeName
        {
            get { return this.GetType().FullName; }
        }

        public SPPersistedObject Parent
        {
            get { return this.parentId == Guid.Empty ? null : Materialize(this.parentId); }
        }

        public SPFarm Farm
        {
            get { return SPFarm.Local; }
        }

        public SPObjectStatus Status
        {
            get { return this.status; }
            set { this.status = value; }
        }

        public Hashtable Properties
        {
            get { return this.properties ?? (this.properties = new Hashtable()); }
        }

        /// <summary>Writes the object (new or changed) to the farm.</summary>
        public virtual void Update()
        {
            this.Update(false);
        }

        public virtual void Update(bool ensure)
        {
            SPConfigurationChangeType change = SPConfigurationChangeType.Update;
            FarmStore.Write(farm =>
            {
                PersistedObjectData record = farm.FindObject(this.id);
                if (record == null)
                {
                    if (this.storedVersion > 0 && !ensure)
                    {
                        throw new SPDeletedConcurrencyException();
                    }

                    string typeName = StoredTypeName(this.GetType());
                    if (farm.Objects.Any(o => o.ParentId == this.parentId && o.TypeName == typeName && string.Equals(o.Name, this.name, StringComparison.OrdinalIgnoreCase) && !string.IsNullOrEmpty(this.name)))
                    {
                        throw new SPDuplicateObjectException("An object of the type " + this.GetType().FullName + " named \"" + this.name + "\" already exists under the parent " + this.parentId + ".");
                    }

                    record = new PersistedObjectData { Id = this.id, TypeName = typeName };
                    change = SPConfigurationChangeType.Add;
                    farm.Objects.Add(record);
                }
                else if (record.Version != this.storedVersion && !ensure)
                {
                    throw new SPUpdatedConcurrencyException("An update conflict has occurred: the object " + this.GetType().FullName + " \"" + this.name + "\" was updated by another process since it was read.");
                }

                record.Name = this.name;
                record.ParentId = this.parentId;
                record.Fields.Clear();
                foreach (FieldInfo field in PersistedFields(this.GetType()))
                {
                    object value = field.GetValue(this);
                    if (value != null)
                    {
                        record.Fields[field.DeclaringType.Name + "." + field.Name] = FarmStore.Serialize(value);
                    }
                }

                record.Version++;
                this.storedVersion = record.Version;
                FarmStore.ObjectCache[this.id] = this;
            });
            SPFarm.RaiseObjectChanged(this, change);
        }

        /// <summary>Removes the object and every object under it from the farm.</summary>
        public virtual void Delete()
        {
            FarmStore.Write(farm =>
            {
                List<Guid> removed = new List<Guid> { this.id };
                for (int i = 0; i < removed.Count; i++)
                {
                    removed.AddRange(farm.Objects.Where(o => o.ParentId == removed[i]).Select(o => o.Id));
                }

                farm.Objects.RemoveAll(o => removed.Contains(o.Id));
                foreach (Guid gone in removed)
                {
                    FarmStore.ObjectCache.Remove(gone);
                }

                farm.Sites.RemoveAll(s => removed.Contains(s.WebApplicationId));
            });
            SPFarm.RaiseObjectChanged(this, SPConfigurationChangeType.Delete);
        }

        /// <summary>The child of this object with the given name and type.</summary>
        public T GetChild<T>(string name) where T : SPPersistedObject
        {
            return this.GetChildren<T>().FirstOrDefault(c => string.Equals(c.Name, name, StringComparison.OrdinalIgnoreCase));
        }

        public T GetChild<T>() where T : SPPersistedObject
        {
            return this.GetChildren<T>().FirstOrDefault();
        }

        /// <summary>Every child of this object that is a T (children whose type this process cannot load are skipped).</summary>
        internal IEnumerable<T> GetChildren<T>() where T : SPPersistedObject
        {
            FarmData farm = FarmStore.Data;
            if (farm == null)
            {
                return Enumerable.Empty<T>();
            }

            return farm.Objects.Where(o => o.ParentId == this.id).ToList().Select(o => Materialize(o.Id) as T).Where(o => o != null).ToList();
        }

        public override string ToString()
        {
            return this.DisplayName;
        }

        public override bool Equals(object obj)
        {
            SPPersistedObject other = obj as SPPersistedObject;
            return other != null && other.id == this.id && other.GetType() == this.GetType();
        }

        public override int GetHashCode()
        {
            return this.id.GetHashCode();
        }

        internal static string StoredTypeName(Type type)
        {
            return type.FullName + ", " + type.Assembly.GetName().Name;
        }

        /// <summary>The object stored under id, from the cache or made again through its parameterless constructor.</summary>
        internal static SPPersistedObject Materialize(Guid id)
        {
            FarmData farm = FarmStore.Data;
            if (farm == null)
            {
                return null;
            }

            PersistedObjectData record = farm.FindObject(id);
            if (record == null)
            {
                return null;
            }

            object cached;
            if (FarmStore.ObjectCache.TryGetValue(id, out cached) && ((SPPersistedObject)cached).storedVersion == record.Version)
            {
                return (SPPersistedObject)cached;
            }

            Type type = ResolveType(record.TypeName);
            if (type == null)
            {
                return null;
            }

            SPPersistedObject value = (SPPersistedObject)Activator.CreateInstance(type, true);
            value.id = record.Id;
            value.name = record.Name;
            value.parentId = record.ParentId;
            value.storedVersion = record.Version;
            foreach (FieldInfo field in PersistedFields(type))
            {
                byte[] bytes;
                if (record.Fields.TryGetValue(field.DeclaringType.Name + "." + field.Name, out bytes))
                {
                    try
                    {
                        field.SetValue(value, FarmStore.Deserialize(bytes));
                    }
                    catch (Exception e) when (e is System.Runtime.Serialization.SerializationException || e is ArgumentException || e is System.IO.FileNotFoundException)
                    {
                        // A value of a type this process cannot load keeps the field's default.
                    }
                }
            }

            FarmStore.ObjectCache[id] = value;
            return value;
        }

        internal static Type ResolveType(string typeName)
        {
            Type type = null;
            try
            {
                type = Type.GetType(typeName, false);
            }
            catch (Exception e) when (e is System.IO.FileLoadException || e is BadImageFormatException)
            {
            }

            if (type == null)
            {
                string fullName = typeName.Split(',')[0].Trim();
                foreach (Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())
                {
                    type = assembly.GetType(fullName, false);
                    if (type != null)
                    {
                        break;
                    }
                }
            }

            return type;
        }

        private static IEnumerable<FieldInfo> PersistedFields(Type type)
        {
            for (Type t = type; t != null && t != typeof(object); t = t.BaseType)
            {
                foreach (FieldInfo field in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (field.IsDefined(typeof(PersistedAttribute), false))
                    {
                        yield return field;
                    }
                }
            }
        }
    }
}
