namespace Caching
{
    /// <summary>
    /// Stands for an entry whose data could not be read back: it has a key but no value.
    /// </summary>
    internal class MissingEntry : CacheEntry
    {
        internal MissingEntry(object key) : base(key, null)
        {
        }
    }
}
