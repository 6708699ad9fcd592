using AldaTec.Diagnostics;
using AldaTec.Platform;
using AldaTec.Platform.WebPages;

namespace AldaTec.CopyMove.WebPages
{
    public abstract class ExecutionPage : UserPageBase
    {
        protected ExecutionPage() { }

        private static readonly ILog log = LogManager.GetLogger("ExecutionPage");

        #region ExecutionContext
        /// <summary>
        /// Gets the <see cref="ExecutionContext"/> associated with this page, if any.
        /// </summary>
        /// <returns>The <see cref="ExecutionContext"/> or a null reference if not found.</returns>
        internal ExecutionContext GetExecutionContext()
        {
            // The JobId query parameter is the cache key for the context. A missing or empty value
            // returns null without touching the cache.
            string cacheKey = this.Page.Request.QueryString["JobId"];
            if (!string.IsNullOrEmpty(cacheKey))
            {
                return GetExecutionContext(cacheKey);
            }
            return null;
        }

        /// <summary>
        /// Gets the <see cref="ExecutionContext"/> associated with the specified key, if any.
        /// </summary>
        /// <returns>The <see cref="ExecutionContext"/> or a null reference if not found.</returns>
        internal static ExecutionContext GetExecutionContext(string cacheKey)
        {
            log.Debug("Attempting to locate cached execution context");

            // The as cast returns null both on a cache miss and when the key holds an object of
            // another type.
            ExecutionContext context = BRIRERELApplication.Cache[cacheKey] as ExecutionContext;
            if (context != null)
            {
                log.Debug("Cache hit! Cached execution context found.");
            }
            else
            {
                log.Debug("Cache miss! Could not locate cached execution context.");
            }
            return context;
        }

        protected void CloseExecutionContext()
        {
            string cacheKey = this.Page.Request.QueryString["JobId"];
            if (!string.IsNullOrEmpty(cacheKey))
            {
                // Nothing is removed when the page has no JobId.
                CloseExecutionContext(cacheKey);
            }
        }

        protected void CloseExecutionContext(string cacheKey)
        {
            log.Debug("Removing background process from cache.");
            // After removal, any further lookup with this key, from a page or a progress callback,
            // is a miss.
            BRIRERELApplication.Cache.Remove(cacheKey);
        }
        #endregion

    }
}
