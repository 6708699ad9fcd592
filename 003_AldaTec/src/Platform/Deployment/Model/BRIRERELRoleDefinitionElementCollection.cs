using System;

namespace AldaTec.Platform.Deployment.Model {
    /// <summary>
    /// The role definitions of a web, or the bindings of a role assignment.
    /// </summary>
    [Serializable]
    public class BRIRERELRoleDefinitionElementCollection : DeploymentElementCollection<BRIRERELRoleDefinitionElement> {
        internal BRIRERELRoleDefinitionElementCollection() {}

        internal BRIRERELRoleDefinitionElementCollection(BRIRERELDeploymentElement parent) : base(parent) {}
    }
}
