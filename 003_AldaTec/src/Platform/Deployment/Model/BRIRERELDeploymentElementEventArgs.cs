namespace AldaTec.Platform.Deployment.Model
{
	using System;

	/// <summary>
	/// Defines event arguments that belong to an event raised during a SharePoint deployment operation.
	/// </summary>
	public class BRIRERELDeploymentElementEventArgs : EventArgs
	{
		private readonly BRIRERELDeploymentElement element = null;

		/// <summary>
		/// Internal, so only this assembly creates these arguments. The element is fixed for the
		/// life of the instance.
		/// </summary>
		internal BRIRERELDeploymentElementEventArgs(BRIRERELDeploymentElement element)
		{			
			this.element = element;
		}

        /// <summary>
        /// Gets the deployment element whose processing triggered the event.
        /// </summary>
        public BRIRERELDeploymentElement Element
        {
            get { return this.element; }
        }
	}
}
