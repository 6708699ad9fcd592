namespace AldaTec.Common.Caching
{
	/// <summary>
	/// A scavenged cache that keeps its entries in memory.
	/// </summary>
	public interface IMemoryCache : IScavengedCache {
	}
}
