namespace AldaTec.Platform.Deployment.Model
{
	/// <summary>
	/// Constants of the deployment model.
	/// </summary>
	public static class DeploymentModel
	{
		/// <summary>
		/// Xml namespace of the engine's own manifest format.
		/// </summary>
		public const string SchemaNamespace = "http://www.aldatec.com/platform/deployment";
	}
}
