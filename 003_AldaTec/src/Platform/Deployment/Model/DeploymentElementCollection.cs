/*
 * Restricts ElementCollection to deployment element types and forwards an optional parent
 * deployment element to the base constructor.
 */
using System.Xml.Serialization;
using AldaTec.ComponentModel;

namespace AldaTec.Platform.Deployment.Model;

public abstract class DeploymentElementCollection<T> : ElementCollection<T> where T : BRIRERELDeploymentElement
{
	protected DeploymentElementCollection()
	{
	}

	protected DeploymentElementCollection(BRIRERELDeploymentElement parent)
		: base(parent)
	{
	}
}
