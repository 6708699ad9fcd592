using System;

namespace AldaTec.Platform.Deployment.Model
{
	/// <summary>
	/// Represents a collection of node elements of the deployment model.
	/// </summary>
	[Serializable]
	public class BRIRERELNavigationNodeElementCollection : DeploymentElementCollection<BRIRERELNavigationNodeElement>
	{
		/// <exclude/>
		internal BRIRERELNavigationNodeElementCollection()
			: base()
		{
		}

		/// <exclude/>
		internal BRIRERELNavigationNodeElementCollection(BRIRERELNavigationElement parentNavigation)
			: base(parentNavigation)
		{
		}

		/// <exclude/>
		internal BRIRERELNavigationNodeElementCollection(BRIRERELNavigationNodeElement parentNode)
			: base(parentNode)
		{
		}
	}
}
