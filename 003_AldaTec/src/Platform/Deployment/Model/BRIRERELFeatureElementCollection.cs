/*
 * A typed collection of feature elements whose owner may be a site element or a web element, or
 * none when built by the parameterless constructor.
 */
using System;

namespace AldaTec.Platform.Deployment.Model;

/// <summary>
/// Represents a collection of features.
/// </summary>
[Serializable]
public class BRIRERELFeatureElementCollection : DeploymentElementCollection<BRIRERELFeatureElement>
{
  internal BRIRERELFeatureElementCollection()
  {}

  internal BRIRERELFeatureElementCollection(BRIRERELSiteElement parent) : base(parent)
  {}

  internal BRIRERELFeatureElementCollection(BRIRERELWebElement parent) : base(parent)
  {}
}
