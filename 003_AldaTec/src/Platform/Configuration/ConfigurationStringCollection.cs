namespace AldaTec.Platform.Configuration
{
    using System;
    using System.Collections.Generic;

    /// <summary>
    /// Represents a collection of strings that can be 
    /// bound to configuration.
    /// </summary>
    [Serializable]
    public sealed class ConfigurationStringCollection : ConfigurationElementCollection<ConfigurationString>
    {
        /// <summary>
        /// Needed for serialization; items added later get this collection as parent.
        /// </summary>
        public ConfigurationStringCollection()
        {
        }

        public ConfigurationStringCollection(ConfigurationElement parent) : base(parent)
        {
        }

        /// <summary>
        /// Adds a string to the collection
        /// </summary>
        public void Add(string item)
        {
            // Wraps the raw string so it gains a parent and change events like other elements.
            Add(new ConfigurationString(item));
        }

        /// <summary>
        /// Adds the strings in the collection to the
        /// current collection
        /// </summary>
        public void AddRange(ICollection<string> items)
        {
            foreach (string item in items)
            {
                Add(new ConfigurationString(item));
            }
        }

        /// <summary>
        /// Determines whether the collection contains the 
        /// specified string value.
        /// </summary>
        public bool Contains(string item)
        {
            // Ordinal, case-sensitive comparison; a stored null value never matches, even when
            // item is null.
            foreach (ConfigurationString cstr in this)
            {
                if (cstr.Value != null && cstr.Value.Equals(item))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Copies the elements of the collection, converted
        /// to strings, into a new <see cref="System.Array">Array</see>.
        /// </summary>
        public string[] ToArray()
        {
            // Array is sized from Count first, so the order matches enumeration order.
            int i = 0;
            string[] array = new string[Count];
            
            foreach (ConfigurationString configurationString in this)
            {
                array[i++] = configurationString.Value;
            }

            return array;
        }
    }
}
