namespace AldaTec.Platform.Deployment.Model {
    using System;
    using System.Xml.Serialization;

    #region -- Types ------------------------------------------------------------

    /// <summary>
    /// A collection of <see cref="BRIRERELFileElement"/> objects.
    /// </summary>
    [Serializable]
    public class BRIRERELFileElementCollection : DeploymentElementCollection<BRIRERELFileElement> {
        #region -- Internal Methods ---------------------------------------------

        internal BRIRERELFileElementCollection() {}
        /// <summary>
        /// The parent must be the web, because ParentWeb casts ParentElement to BRIRERELWebElement.
        /// </summary>
        internal BRIRERELFileElementCollection(BRIRERELWebElement parent): base(parent) {}

        #endregion -- Internal Methods ------------------------------------------

        #region -- Public Properties --------------------------------------------

        /// <summary>
        /// Gets the containing web element.
        /// </summary>
        [XmlIgnore]
        public BRIRERELWebElement ParentWeb => (BRIRERELWebElement) ParentElement;

        #endregion -- Public Properties -----------------------------------------

        #region -- Public Methods -----------------------------------------------

        /// <summary>
        /// Gets a file with the specified URL.
        /// </summary>
        /// <param name="url">The file URL (relative to the parent web).</param>
        /// <returns>A file with the specified URL.</returns>
        public BRIRERELFileElement GetFile(string url) {
            // Exact, case-insensitive match on the web-relative URL with no slash trimming, so
            // "/Pages/a.aspx" does not match "Pages/a.aspx". The first match wins, and null is
            // returned when there is none.
            foreach (BRIRERELFileElement file in this) {
                if (file.Url.Equals(url, StringComparison.OrdinalIgnoreCase)) {
                    return file;
                }
            }
            return null;
        }

        #endregion -- Public Methods --------------------------------------------
    }

    #endregion -- Types ----------------------------------------------------------
}
