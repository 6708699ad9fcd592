/*
 * A typed collection of event receiver definitions, created either with no parent or owned by a
 * list element.
 */
using System;

namespace AldaTec.Platform.Deployment.Model;

[Serializable]
public class BRIRERELEventReceiverDefinitionCollection : DeploymentElementCollection<BRIRERELEventReceiverDefinitionElement>
{
  internal BRIRERELEventReceiverDefinitionCollection()
  {}

  internal BRIRERELEventReceiverDefinitionCollection(BRIRERELListElement parent) : base(parent)
  {}
}
