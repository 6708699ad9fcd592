namespace AldaTec.Platform.Deployment.Batch
{
	using AldaTec.Collections.Generic;

	/// <summary>
	/// The internal constructor means only BRIRERELBatchData creates this collection.
	/// </summary>
	public sealed class BRIRERELBatchMethodCollection : Collection<BRIRERELBatchMethod>
	{
		internal BRIRERELBatchMethodCollection()
		{
		}
	}
}
