namespace AldaTec.Platform.Deployment.Model {
    using Microsoft.SharePoint;
    using System;
    using System.Xml.Serialization;
    
    /// <remarks/>
    [Serializable()]
    public class BRIRERELFieldRefElementCollection : DeploymentElementCollection<BRIRERELFieldRefElement> {

        /// <remarks/>
        internal BRIRERELFieldRefElementCollection() { }

        /// <remarks/>
        internal BRIRERELFieldRefElementCollection(BRIRERELContentTypeElement owner) :
            base(owner) {
        }
    }
}
