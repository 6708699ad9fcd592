/*
 * Typed collection of list view elements; its internal constructors either leave it unattached or
 * attach it to a parent list element.
 */
using System;

namespace AldaTec.Platform.Deployment.Model
{
	[Serializable]
	public class BRIRERELListViewElementCollection : DeploymentElementCollection<BRIRERELListViewElement>
	{
		/// <exclude/>
		internal BRIRERELListViewElementCollection()
			: base()
		{
		}

		/// <exclude/>
		internal BRIRERELListViewElementCollection(BRIRERELListElement parentElement)
			: base(parentElement)
		{
		}
	}
}
