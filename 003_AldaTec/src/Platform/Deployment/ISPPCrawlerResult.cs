/*
 * Read-only crawl summary: abort flag, error and warning counts, object counts per level, elapsed
 * time and last change token.
 */
using System;
using AldaTec.Platform;

namespace AldaTec.Platform.Deployment
{
    public interface ISPPCrawlerResult
    {
        bool Aborted { get; }
        int ErrorCount { get; }
        int WarningCount { get; }
        int WebApplicationCount { get; }
        int SiteCount { get; }
        int WebCount { get; }
        int ListCount { get; }
        int ItemCount { get; }
        TimeSpan ExecutionTime { get; }

        BRIRERELCrawlerChangeToken LastChangeToken { get; }
    }
}
