using System;

namespace AldaTec.Platform.Crawler
{
  /// <summary>
  /// Represents the crawler results.
  /// </summary>
  public interface ISPCrawlerResult
  {
    #region Properties (10)

    /// <summary>
    /// True when crawling stopped before it finished, so the counts below may be partial.
    /// </summary>
    bool Aborted { get; }

    /// <summary>
    /// The number of errors occurred during crawling.
    /// </summary>
    int ErrorCount { get; }

    /// <summary>
    /// The number of warnings gathered during crawling.
    /// </summary>
    int WarningCount { get; }

    /// <summary>
    /// The number of crawled web applications.
    /// </summary>
    int WebApplicationCount { get; }

    /// <summary>
    /// The number of crawled site collections.
    /// </summary>
    int SiteCount { get; }

    /// <summary>
    /// The number of crawled webs.
    /// </summary>
    int WebCount { get; }

    /// <summary>
    /// The number of crawled lists.
    /// </summary>
    int ListCount { get; }

    /// <summary>
    /// The number of crawled items.
    /// </summary>
    int ItemCount { get; }

    /// <summary>
    /// The total execution time of crawling.
    /// </summary>
    TimeSpan ExecutionTime { get; }

    /// <summary>
    /// The crawler change token.
    /// </summary>
    SPCrawlerChangeToken LastChangeToken { get; }

    #endregion Properties
  }
}
