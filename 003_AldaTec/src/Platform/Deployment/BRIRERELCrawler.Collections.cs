using System.Collections.Generic;

namespace AldaTec.Platform.Deployment
{
    public sealed partial class BRIRERELCrawler
    {
        /// <summary>
        /// The addresses (web applications, site collections) a crawl starts at.
        /// </summary>
        public interface IStartAddressCollection : ICollection<StartAddress>
        {
        }

        /// <summary>
        /// The features that must be active on an object for it to be crawled.
        /// </summary>
        public interface IRequiredFeatureCollection : ICollection<RequiredFeature>
        {
        }

        /// <summary>
        /// The list template types that are crawled (none = all).
        /// </summary>
        public interface IListTypeCollection : ICollection<int>
        {
        }
    }
}
