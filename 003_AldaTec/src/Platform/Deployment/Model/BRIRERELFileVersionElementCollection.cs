/*
 * Orders a file element's versions oldest first by parsing each label as a System.Version, leaving
 * the newest last, where LastVersion reads it.
 */
namespace AldaTec.Platform.Deployment.Model {
    using System;
    using System.Collections.Generic;

    #region -- Types ------------------------------------------------------------

    /// <summary>
    /// A collection of <see cref="BRIRERELFileVersionElement"/> objects.
    /// </summary>
    [Serializable]
    public class BRIRERELFileVersionElementCollection : DeploymentElementCollection<BRIRERELFileVersionElement> {
        #region -- Internal Methods ---------------------------------------------

        internal BRIRERELFileVersionElementCollection() {}
        /// <summary>
        /// The owning file element, as passed by BRIRERELFileElement.Versions.
        /// </summary>
        internal BRIRERELFileVersionElementCollection(BRIRERELFileElement parent): base(parent) {}

        #endregion -- Internal Methods ------------------------------------------

        #region -- Public Methods -----------------------------------------------

        /// <summary>
        /// Sorts the content by version number starting with the oldest one.
        /// </summary>
        public void Sort() {
            Sort(new VersionComparer());
        }

        /// <summary>
        /// Compares labels numerically by component: "1.10" versus "1.9" compares 10 with 9, so
        /// 1.10 sorts later, unlike an ordinal string comparison.
        /// </summary>
        private class VersionComparer : IComparer<BRIRERELFileVersionElement> {
            public int Compare(BRIRERELFileVersionElement x, BRIRERELFileVersionElement y) {
                // A null entry counts as equal to any other.
                if (x == null || y == null) {
                    return 0;
                }
                // Throws for a null label or one not made of two to four numeric parts, such as
                // "3".
                Version version1 = new Version(x.Version);
                Version version2 = new Version(y.Version);
                return version1.CompareTo(version2);
            }
        }

        #endregion -- Public Methods --------------------------------------------
    }

    #endregion -- Types ----------------------------------------------------------
}
