using System;
using System.Xml.Serialization;
using System.Xml;
using Microsoft.SharePoint.Administration;

namespace AldaTec.Platform.Configuration
{
    [Serializable]
    public sealed class ConfigurationString : ConfigurationElement
    {
        private string _value;

        /// <summary>
        /// Initializes a new instance of the <see cref="ConfigurationString"/> class.
        /// </summary>
        public ConfigurationString()
        { }

        /// <summary>
        /// Initializes a new instance of the <see cref="ConfigurationString"/> class.
        /// </summary>
        /// <param name="value">config value</param>
        public ConfigurationString(string value)
        {
            _value = value;
        }

        /// <summary>
        /// Passes the source's ElementId to the base so the copy keeps the same identity; source
        /// must not be null.
        /// </summary>
        internal ConfigurationString(ConfigurationString source)
            : base(source.ElementId)
        {
            // Sets the field directly, skipping the FailIfFrozen check in Value; sharing the
            // string is harmless because strings are immutable.
            _value = source._value;
        }

        /// <summary>
        /// Gets or sets the specified string.
        /// </summary>
        /// <value>The specified string.</value>
        [XmlText]
        public string Value { get { return _value; } set { FailIfFrozen(); _value = value; } }
    }
}
