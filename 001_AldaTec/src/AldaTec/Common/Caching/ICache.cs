using System;

namespace AldaTec.Common.Caching
{
	/// <summary>
	/// The basic caching interface.
	/// </summary>
	public interface ICache : IDisposable {
		/// <summary>
		/// Gets the name of the cache.
		/// </summary>
		string Name {
			// Used to tell caches apart, so implementations should keep it stable for the lifetime
			// of the cache.
			get;
		}
		/// <summary>
		/// Puts an item in the cache with no special
		/// policies.
		/// </summary>
		/// <param name="key">The cache key.</param>
		/// <param name="item">The item to put in the cache.</param>
		void Put(object key, object item);
		/// <summary>
		/// Puts an item in the cache with the given
		/// policies.
		/// </summary>
		/// <param name="key">The cache key.</param>
		/// <param name="item">The item to put in the cache.</param>
		/// <param name="policies">The <see cref="ICacheValuePolicy"/>s associated to this item.</param>
		void Put(object key, object item, params ICacheValuePolicy[] policies);
		/// <summary>
		/// Puts an item in the cache and sets the absolute
		/// expiration.
		/// </summary>
		/// <param name="key">The cache key.</param>
		/// <param name="item">The item to put in the cache.</param>
		/// <param name="absoluteExpiration">The absolute expiration timeSpan.</param>
		void Put(object key, object item, TimeSpan absoluteExpiration);
		/// <summary>
		/// Clears the cache of all entries.
		/// </summary>
		void Clear();
		/// <summary>
		/// Checks to see if an item is contained in the
		/// cache.
		/// </summary>
		/// <param name="key">The cache key.</param>
		/// <returns>
		/// <c>true</c> if the item was found in the cache,
		/// <c>false</c> if it was not.
		/// </returns>
		bool Contains(object key);
		/// <summary>
		/// Gets the number of items of this cache.
		/// </summary>
		int Count {
			// May change between reads when scavenging or expiry runs in the background.
			get;
		}
		/// <summary>
		/// Gets an item from the cache.
		/// </summary>
		/// <param name="key">The cache key.</param>
		/// <returns>The cached item or null if it was not found.</returns>
		object Get(object key);
		/// <summary>
		/// Gets/sets an item from the cache.
		/// </summary>
		object this[object key] {
			// The getter is documented only through Get, which returns null when the key is
			// missing, so a stored null cannot be told apart from a miss.
			get;
			set;
		}
		/// <summary>
		/// Removes an item from the cache.
		/// </summary>
		/// <param name="key">The cache key.</param>
		void Remove(object key);
		/// <summary>
		/// Indicates if the cache supports persistence.
		/// </summary>
		bool SupportsPersistence {
			// Persist is only meaningful when this is true; callers should check it first.
			get;
		}
		/// <summary>
		/// Persists the content of the cache to secondary storage.
		/// </summary>
		void Persist();		
	}
}
