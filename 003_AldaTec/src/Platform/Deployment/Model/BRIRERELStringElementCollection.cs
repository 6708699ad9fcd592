using System;

namespace AldaTec.Platform.Deployment.Model {
    /// <summary>
    /// A list of plain text values (choices of a field, fields of a view).
    /// </summary>
    [Serializable]
    public class BRIRERELStringElementCollection : DeploymentElementCollection<BRIRERELStringElement> {
        internal BRIRERELStringElementCollection() {}

        internal BRIRERELStringElementCollection(BRIRERELDeploymentElement parent) : base(parent) {}

        /// <summary>
        /// Adds a string element with the value.
        /// </summary>
        public void Add(string value) {
            Add(new BRIRERELStringElement(value));
        }
    }
}
