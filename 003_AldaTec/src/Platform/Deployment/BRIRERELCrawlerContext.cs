/*
 * Declares the typed handler for crawler events and a read-only context that exposes one
 * SharePoint object for each level, from farm down to item.
 */
using System.Collections.Generic;
using AldaTec.Platform;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;

namespace AldaTec.Platform.Deployment
{
    /// <summary>
    /// The handler receives the crawler itself, typed, rather than an object sender.
    /// </summary>
    public delegate void BRIRERELCrawlerEventHandler(BRIRERELCrawler sender, BRIRERELCrawlerEventArgs args);

    public interface ISPPCrawlerContext
    {
        SPFarm Farm { get; }
        SPWebApplication WebApplication { get; }
        SPSite Site { get; }
        SPWeb Web { get; }
        SPList List { get; }
        SPItem Item { get; }
    }
}
