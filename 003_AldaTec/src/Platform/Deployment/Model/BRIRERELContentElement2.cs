using System.Security.Principal;

namespace AldaTec.Platform.Deployment.Model {
	/// <summary>
	/// Represents a SharePoint Products and Technologies deployment model object with basic content information.
	/// </summary>
	public abstract class BRIRERELContentElement2 : BRIRERELDeploymentElement {
		/// <summary>
		/// Initializes a new instance of the <see cref="T:BRIRERELContentElement2"/> class.
		/// </summary>
		protected BRIRERELContentElement2() { }
	}
}
