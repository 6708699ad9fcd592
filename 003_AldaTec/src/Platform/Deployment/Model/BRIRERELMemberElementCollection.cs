/*
 * Typed collection of member elements; its internal constructors either leave it unattached or
 * attach it to a parent group element.
 */
using System;

namespace AldaTec.Platform.Deployment.Model
{
	[Serializable]
	public class BRIRERELMemberElementCollection : DeploymentElementCollection<BRIRERELMemberElement>
	{
		/// <exclude/>
		internal BRIRERELMemberElementCollection()
			: base()
		{
		}

		/// <exclude/>
		internal BRIRERELMemberElementCollection(BRIRERELGroupElement parentElement)
			: base(parentElement)
		{
		}
	}
}
