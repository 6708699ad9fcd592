/*
 * Stores per-list settings as JSON in the property bag of a list's root folder. Create binds an
 * empty instance to a list, and Load reads and deserializes the stored JSON and binds it,
 * returning null when nothing is stored. Delete and Update act through that bound list. Update
 * writes only when the instance has data and differs from what is stored; otherwise it removes the
 * property. IO and SharePoint failures are rethrown as CopyMoveConfigurationException.
 */
using System;
using System.IO;
using System.Runtime.Serialization;
using Microsoft.SharePoint;

namespace AldaTec.CopyMove
{
    [System.Xml.Serialization.XmlRoot("CopyMoveListConfiguration", Namespace = "http://www.vendor.example/copymove", IsNullable = false)]
    [System.Xml.Serialization.XmlType(TypeName = "CopyMoveListConfiguration")]
    [DataContract(Namespace = "http://www.vendor.example/copymove")]
    public class CopyMoveListConfiguration : CopyMoveBaseConfiguration
    {
        public const string PropertyKey = "CopyMoveConfiguration";

        /// <summary>
        /// The list whose root folder holds the JSON; set by Create and Load, and read by Delete
        /// and Update.
        /// </summary>
        [NonSerialized]
        private SPList _list;

        #region Ctors

        public CopyMoveListConfiguration()
        {
        }

        #endregion

        [DataMember(Order = 2)]
        public bool? HideDestination
        {
            get;
            set;
        }

        [DataMember(Order = 3)]
        public bool? OverrideEnabledActions
        {
            get;
            set;
        }

        [System.Xml.Serialization.XmlIgnore]
        [System.Web.Script.Serialization.ScriptIgnore]
        internal bool HasData
        {
            get
            {
                // true.Equals on a nullable gives false for both null and false, so only an
                // explicit true counts. EnabledActions is not consulted, so a configuration whose
                // only setting is EnabledActions counts as empty, and Update removes the stored
                // property.
                if (true.Equals(OverrideEnabledActions))
                {
                    // Overriding isn't useful unless override is explicitly specified
                    return true;
                }

                if (true.Equals(HideDestination))
                {
                    return true;
                }

                return false;
            }
        }

        // If new configuration is enabled, which isn't applicable to a folder,
        // the methods below must be updated to cover new config options

        /// <summary>
        /// Replaces the values of this configuration with those set in a different one
        /// </summary>
        public override void Merge(CopyMoveListConfiguration other)
        {
            // The base class merges EnabledActions first; afterwards each value here is replaced
            // only when the other one sets it.
            base.Merge(other);

            if (other.HideDestination.HasValue)
            {
                HideDestination = other.HideDestination;
            }
            if (other.OverrideEnabledActions.HasValue)
            {
                OverrideEnabledActions = other.OverrideEnabledActions;
            }
        }

        public static CopyMoveListConfiguration Create(SPList list)
        {
            return new CopyMoveListConfiguration
            {
                _list = list
            };
        }

        public static CopyMoveListConfiguration Load(SPList list)
        {
            CopyMoveListConfiguration result = null;
            try
            {
                // A missing or non-string property yields null and is treated the same as an empty
                // one, so Load returns null.
                var json = list.RootFolder.GetProperty(PropertyKey) as string;

                if (!string.IsNullOrEmpty(json))
                {
                    result = FromJson(json);
                    // Binding after deserialization is what lets Update and Delete run on a loaded
                    // instance.
                    result._list = list;
                }
            }
            catch (IOException e)
            {
                throw new CopyMoveConfigurationException(e.Message, e);
            }
            catch (SPException e)
            {
                throw new CopyMoveConfigurationException(e.Message, e);
            }

            return result;
        }


        public static CopyMoveListConfiguration FromXml(string xml)
        {
            return FromXml<CopyMoveListConfiguration>(xml);
        }

        public static CopyMoveListConfiguration FromJson(string json)
        {
            return FromJson<CopyMoveListConfiguration>(json);
        }

        public void Delete()
        {
            try
            {
                var folder = _list.RootFolder;

                // Skips the folder write when there is nothing to remove.
                if (folder.GetProperty(PropertyKey) != null)
                {
                    folder.Properties.Remove(PropertyKey);
                    folder.Update();
                }
            }
            catch (IOException e)
            {
                throw new CopyMoveConfigurationException(e.Message, e);
            }
            catch (SPException e)
            {
                throw new CopyMoveConfigurationException(e.Message, e);
            }
        }

        public void Update()
        {
            try
            {
                var folder = _list.RootFolder;
                if (HasData)
                {
                    // Reloads what is stored to compare against it; a null result never equals
                    // this, so the first save always writes.
                    var existing = Load(_list);
                    // Equals covers OverrideEnabledActions, HideDestination and EnabledActions, so
                    // a change to any of them triggers a write.
                    if (!Equals(existing))
                    {
                        folder.SetProperty(PropertyKey, ToJson());
                        folder.Update();
                    }
                }
                else if (folder.GetProperty(PropertyKey) != null)
                {
                    folder.Properties.Remove(PropertyKey);
                    folder.Update();
                }
            }
            catch (IOException e)
            {
                throw new CopyMoveConfigurationException(e.Message, e);
            }
            catch (SPException e)
            {
                throw new CopyMoveConfigurationException(e.Message, e);
            }
        }

        public override bool Equals(object obj)
        {
            if (obj == null)
            {
                return false;
            }
            var other = obj as CopyMoveListConfiguration;
            if (other == null)
            {
                return false;
            }

            if (!OverrideEnabledActions.Equals(other.OverrideEnabledActions))
            {
                return false;
            }
            if (!HideDestination.Equals(other.HideDestination))
            {
                return false;
            }

            return base.Equals(obj);
        }

        public override int GetHashCode()
        {
            int hash = base.GetHashCode();

            // GetHashCode returns 0 for nulls
            if (OverrideEnabledActions.HasValue)
            {
                // Adds 29 times hash to hash, so the result is 30 * hash + value. For example,
                // with EnabledActions unset, OverrideEnabledActions true and HideDestination
                // false, hash goes 0 → 1 → 30.
                hash += (29 * hash) + OverrideEnabledActions.GetHashCode();
            }
            if (HideDestination.HasValue)
            {
                hash += (29 * hash) + HideDestination.GetHashCode();
            }

            return hash;
        }
    }
}
