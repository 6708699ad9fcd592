using System;

namespace AldaTec.Platform.Deployment.Model {
    /// <summary>
    /// The site collections of a manifest.
    /// </summary>
    [Serializable]
    public class BRIRERELSiteElementCollection : DeploymentElementCollection<BRIRERELSiteElement> {
        internal BRIRERELSiteElementCollection() {}

        internal BRIRERELSiteElementCollection(BRIRERELDeploymentManifest manifest) : base(manifest) {}
    }
}
