using System;
using Microsoft.SharePoint;

namespace AldaTec.Platform.Deployment.Model {
    /// <summary>
    /// The role definitions of a web, or the bindings of a role assignment.
    /// </summary>
    [Serializable]
    public class BRIRERELRoleDefinitionElementCollection : DeploymentElementCollection<BRIRERELRoleDefinitionElement> {
        internal BRIRERELRoleDefinitionElementCollection() {}

        internal BRIRERELRoleDefinitionElementCollection(BRIRERELDeploymentElement parent) : base(parent) {}

        /// <summary>
        /// Adds a role definition by id, name and permissions.
        /// </summary>
        public BRIRERELRoleDefinitionElement Add(int id, string name, SPBasePermissions permissions) {
            var element = new BRIRERELRoleDefinitionElement { IntId = id, Name = name, Permissions = (long)permissions };
            Add(element);
            return element;
        }
    }
}
