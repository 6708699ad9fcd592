namespace AldaTec.Platform.Deployment.Batch
{
	/// <summary>
	/// Commands of a batch method; a method is sent with the command's name.
	/// </summary>
	public enum BRIRERELBatchCommand
	{
		/// <summary>Creates a Web Part page in a library.</summary>
		NewWebPage,

		/// <summary>Saves values of a list item.</summary>
		Save
	}
}
