#region Import namespaces

using System;
using AldaTec.Platform.Configuration;
using AldaTec.Platform.Deployment.Model;

#endregion

namespace AldaTec.Platform.Deployment
{
    /// <summary>
    ///   Represents a collection of BRIRERELImportObject elements.
    /// </summary>
    public class BRIRERELImportObjectCollection : ConfigurationElementCollection<BRIRERELImportObject>
    {
        #region Construction

        internal BRIRERELImportObjectCollection()
        {
        }

        internal BRIRERELImportObjectCollection(BRIRERELImportSettings parent) : base(parent)
        {
        }

        #endregion

        #region Public Methods

        public void Add(BRIRERELObjectType type, Guid id)
        {
            this.Add(new BRIRERELImportObject(type, id));
        }

        public void Add(BRIRERELObjectType type, string url)
        {
            this.Add(new BRIRERELImportObject(type, url));
        }

        /// <summary>
        /// Builds a temporary object so that Contains uses BRIRERELImportObject.Equals, which compares
        /// type and id through the base and the URL.
        /// </summary>
        public bool Contains(BRIRERELObjectType type, Guid id)
        {
            return this.Contains(new BRIRERELImportObject(type, id));
        }

        public bool Contains(BRIRERELObjectType type, string url)
        {
            return this.Contains(new BRIRERELImportObject(type, url));
        }

        /// <summary>
        /// An item is included if it matches an entry by id, by exact server URL ignoring case, or
        /// lies under a folder entry whose IncludeElements is None or covers list item data or
        /// files.
        /// </summary>
        public bool Include(BRIRERELListItemElement item)
        {
            foreach (var include in this)
            {
                if (include.Id == item.Id) return true;
                // Assumes item.ServerUrl is not null; include.Url may be null, in which case this
                // comparison is false.
                if (item.ServerUrl.Equals(include.Url, StringComparison.OrdinalIgnoreCase)) return true;
                if (include.Type == BRIRERELObjectType.Folder && !String.IsNullOrEmpty(include.Url))
                {
                    // Get folder items if IncludeElements is not set
                    // or list item data or files are included
                    if (include.IncludeElements == BRIRERELDeploymentElements.None ||
                        (include.IncludeElements & (BRIRERELDeploymentElements.ListItemData | BRIRERELDeploymentElements.ListItemFiles)) > 0)
                    {
                        // A prefix test bounded at a path separator, so a folder "/docs/a" does not
                        // take in items under "/docs/ab".
                        if (item.ServerUrl.StartsWith(include.Url, StringComparison.OrdinalIgnoreCase) &&
                            (item.ServerUrl.Length == include.Url.Length || include.Url.EndsWith("/") || item.ServerUrl[include.Url.Length] == '/')) return true;
                    }
                }
            }
            return false;
        }

        #endregion
    }
}
