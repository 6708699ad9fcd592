/*
 * Stores one string in the SharePoint configuration database. The [Persisted] field is written
 * when the object is saved with Update, while Value only reads and writes that field in memory.
 */
namespace AldaTec.Platform.Configuration
{
    using System;
    using System.Runtime.InteropServices;

    using Microsoft.SharePoint;
    using Microsoft.SharePoint.Administration;
    using Microsoft.SharePoint.Utilities;

    [Guid("FC200FB3-4678-48ac-A9BD-352F7EED1A57")]
    public class PersistedConfigurationString : SPPersistedObject
    {
        [Persisted]
        private string str;

        #region Constructors

        /// <summary>
        /// Parameterless constructor used when the object is loaded back from the store.
        /// </summary>
        public PersistedConfigurationString()
        {
        }

        public PersistedConfigurationString(string name, SPPersistedObject parent)
            : base(name, parent)
        {
        }

        #endregion

        public string Value
        {
            get
            {
                return str;
            }

            set
            {
                str = value;
            }
        }
    }
}
