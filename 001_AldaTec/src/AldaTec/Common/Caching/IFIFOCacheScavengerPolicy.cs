namespace AldaTec.Common.Caching
{
	/// <summary>
	/// Scavenging policy removing the oldest items first.
	/// </summary>
	public interface IFIFOCacheScavengerPolicy  : ICacheScavengerPolicy {
		/// <summary>
		/// Gets or sets the prioritization of the search or deletion of the oldest items when the excess of items
		/// has been detected. 
		/// </summary>
		/// <value>
		/// Any value lesser or equal to 0 prioritizes the search, any value greater than 0 prioritizes the deletion.
		/// </value>
		int ScavengingPriority {
			// Only the sign matters: 0 or less favours the search for the oldest items, and above
			// 0 favours deletion.
			get;
			set;
		}
	}
}
