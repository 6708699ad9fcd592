namespace AldaTec.Platform.Deployment
{
    /// <summary>
    /// Xml formats of a deployment manifest.
    /// </summary>
    public enum BRIRERELDeploymentFormat
    {
        /// <summary>Not recognised.</summary>
        Unknown = 0,

        /// <summary>The platform's own manifest (DeploymentManifest).</summary>
        BRIREREL,

        /// <summary>SharePoint's content migration manifest (SPObjects).</summary>
        Microsoft,

        /// <summary>The platform's own manifest as written for CopyMove 4.0 packages.</summary>
        CmpExport40 = BRIREREL
    }
}
