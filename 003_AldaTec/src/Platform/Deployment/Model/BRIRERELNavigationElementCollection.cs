using System;

namespace AldaTec.Platform.Deployment.Model
{
	/// <summary>
	/// Represents a collection of navigation elements of the deployment model.
	/// </summary>
	[Serializable]
	public class BRIRERELNavigationElementCollection : DeploymentElementCollection<BRIRERELNavigationElement>
	{
		/// <exclude/>
		internal BRIRERELNavigationElementCollection()
			: base()
		{
		}
	}
}
