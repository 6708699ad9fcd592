using System;

namespace AldaTec.Platform.Deployment.Model
{
	/// <summary>
	/// Represents a collection of role assignments of the deployment model.
	/// </summary>
	[Serializable]
	public class BRIRERELRoleAssignmentElementCollection : DeploymentElementCollection<BRIRERELRoleAssignmentElement>
	{
		/// <exclude/>
		internal BRIRERELRoleAssignmentElementCollection()
			: base()
		{
		}

		/// <exclude/>
		internal BRIRERELRoleAssignmentElementCollection(BRIRERELWebElement parentWeb)
			: base(parentWeb)
		{
		}

		/// <exclude/>
		internal BRIRERELRoleAssignmentElementCollection(BRIRERELListElement parentList)
			: base(parentList)
		{
		}

		/// <exclude/>
		internal BRIRERELRoleAssignmentElementCollection(BRIRERELListItemElement parentItem)
			: base(parentItem)
		{
		}
	}
}
