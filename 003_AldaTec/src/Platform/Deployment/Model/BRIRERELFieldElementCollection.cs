namespace AldaTec.Platform.Deployment.Model {
    using System;

    #region -- Types ------------------------------------------------------------

    /// <summary>
    /// A collection of <see cref="BRIRERELFieldElement"/> objects.
    /// </summary>
    [Serializable]
    public class BRIRERELFieldElementCollection : DeploymentElementCollection<BRIRERELFieldElement> {
        #region -- Internal Methods ---------------------------------------------

        internal BRIRERELFieldElementCollection() {}
        internal BRIRERELFieldElementCollection(BRIRERELWebElement parent): base(parent) {}
        internal BRIRERELFieldElementCollection(BRIRERELListElement parent): base(parent) {}

        #endregion -- Internal Methods ------------------------------------------

        #region -- Public Properties --------------------------------------------

        /// <summary>
        /// Gets the <see cref="BRIRERELFieldElement"/> with the specified name.
        /// </summary>
        /// <param name="name">The name of the <see cref="BRIRERELFieldElement"/> to find.</param>
        /// <returns>The <see cref="BRIRERELFieldElement"/> with the specified name, or <c>null</c> if it does not exist.</returns>
        public BRIRERELFieldElement this[string name] {
            // Name is matched across the whole collection before Title is tried, so a field whose
            // Name equals another field's Title wins. Both comparisons ignore case. name must not
            // be null, because Equals is called on it.
            get {
                foreach (BRIRERELFieldElement field in this) {
                    if (name.Equals(field.Name, System.StringComparison.OrdinalIgnoreCase)) {
                        return field;
                    }
                }
                foreach (BRIRERELFieldElement field in this) {
                    if (name.Equals(field.Title, System.StringComparison.OrdinalIgnoreCase)) {
                        return field;
                    }
                }
                return null;
            }
        }

        #endregion -- Public Properties -----------------------------------------
    }

    #endregion -- Types ----------------------------------------------------------
}
