/*
 * Types the crawler passes around: a change token that wraps a string, event arguments that carry
 * the crawl context with an optional message and exception, and the handler delegate that receives
 * them together with the SPCrawler that raised the event. A token is either taken as given or
 * built from a start time, and ToString returns the stored text unchanged.
 */
using System;

using AldaTec.Diagnostics;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;
using Microsoft.SharePoint.Utilities;
using Microsoft.SharePoint.WebPartPages;

namespace AldaTec.Platform.Crawler
{
  /// <summary>
  /// Represents the SharePoint crawler change token.
  /// </summary>
  public class SPCrawlerChangeToken
  {
    #region Fields (1)

    private string token;

    #endregion Fields

    #region Constructors (2)

    public SPCrawlerChangeToken(string token)
    {
      this.token = token;
    }

    public SPCrawlerChangeToken(DateTime changeStartTime)
    {
      // The start-time form is CST: followed by the tick count; for example, 0001-01-01 plus one
      // second gives CST:10000000.
      this.token = "CST:" + changeStartTime.Ticks.ToString();
    }

    #endregion Constructors

    #region Methods (1)

    public override string ToString()
    {
      return this.token;
    }

    #endregion Methods
  }

  /// <summary>
  /// Represents SharePoint crawler event arguments.
  /// </summary>
  public class SPCrawlerEventArgs : EventArgs
  {
    #region Fields (3)

    private readonly ISPCrawlerContext context;
    private Exception error;
    private string message;

    #endregion Fields

    #region Constructors (3)

    /// <summary>
    /// The context-only and message constructors leave error null, so Error is non-null only when
    /// the three-argument constructor is used.
    /// </summary>
    internal SPCrawlerEventArgs(ISPCrawlerContext context)
    {
      this.context = context;
      this.error = null;
    }

    internal SPCrawlerEventArgs(ISPCrawlerContext context, string message)
    {
      this.context = context;
      this.message = message;
      this.error = null;
    }

    internal SPCrawlerEventArgs(ISPCrawlerContext context, Exception error, string message)
    {
      this.context = context;
      this.error = error;
      this.message = message;
    }

    #endregion Constructors

    #region Properties (3)

    public ISPCrawlerContext Context
    {
      get
      {
        return this.context;
      }
    }

    public Exception Error
    {
      get { return this.error; }
    }

    public string Message
    {
      get { return this.message; }
    }

    #endregion Properties
  }

  public delegate void SPCrawlerEventHandler(SPCrawler sender, SPCrawlerEventArgs args);
}
