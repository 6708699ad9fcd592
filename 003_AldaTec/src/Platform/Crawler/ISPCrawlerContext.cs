using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;

namespace AldaTec.Platform.Crawler
{
  /// <summary>
  /// Represents the crawler context.
  /// </summary>
  public interface ISPCrawlerContext
  {
    #region Properties (6)

    /// <summary>
    /// The farm.
    /// </summary>
    Microsoft.SharePoint.Administration.SPFarm Farm { get; }

    /// <summary>
    /// The Web application.
    /// </summary>
    Microsoft.SharePoint.Administration.SPWebApplication WebApplication { get; }

    /// <summary>
    /// The site collection.
    /// </summary>
    Microsoft.SharePoint.SPSite Site { get; }

    /// <summary>
    /// The Web.
    /// </summary>
    Microsoft.SharePoint.SPWeb Web { get; }

    /// <summary>
    /// The list.
    /// </summary>
    Microsoft.SharePoint.SPList List { get; }

    /// <summary>
    /// The item.
    /// </summary>
    Microsoft.SharePoint.SPItem Item { get; }

    #endregion Properties
  }
}
