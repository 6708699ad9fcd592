/*
 * Defines a deployment entry that marks an object for exclusion and serializes as an ExcludeObject
 * XML element, plus a configuration collection of such entries owned by export or import settings.
 * The collection's Add builds an entry from a type and id and appends it.
 */
using System;
using System.Xml.Serialization;

namespace AldaTec.Platform.Deployment
{
    [XmlRootAttribute("ExcludeObject", Namespace = "http://www.aldatec.com/platform/deployment", IsNullable = false)]
    public class BRIRERELExcludeObject : BRIRERELDeploymentObject
    {
        public BRIRERELExcludeObject() : base() { }
        public BRIRERELExcludeObject(BRIRERELObjectType type) : base(type) { }
        public BRIRERELExcludeObject(BRIRERELObjectType type, Guid id) : base(type, id) { }

        /// <summary>
        /// Only another BRIRERELExcludeObject can be equal; after that the base comparison decides.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj == null) return false;

            // The is check also accepts subclasses of BRIRERELExcludeObject, so from here the base
            // comparison alone decides equality.
            if (!(obj is BRIRERELExcludeObject))
            {
                return false;
            }

            return base.Equals(obj);
        }

        /// <summary>
        /// Delegates to the base so that any two objects the base comparison treats as equal also
        /// hash alike.
        /// </summary>
        public override int GetHashCode()
        {
            return base.GetHashCode();
        }
    }

    public class BRIRERELExcludeObjectCollection : Configuration.ConfigurationElementCollection<BRIRERELExcludeObject>
    {
        internal BRIRERELExcludeObjectCollection() { }
        internal BRIRERELExcludeObjectCollection(BRIRERELExportSettings parent) : base(parent) { }
        internal BRIRERELExcludeObjectCollection(BRIRERELImportSettings parent) : base(parent) { }

        public BRIRERELExcludeObject Add(BRIRERELObjectType type, Guid id)
        {
            // The new entry is returned so the caller can work with it without searching the
            // collection.
            BRIRERELExcludeObject newItem = new BRIRERELExcludeObject(type, id);
            Add(newItem);
            return newItem;
        }
    }
}
