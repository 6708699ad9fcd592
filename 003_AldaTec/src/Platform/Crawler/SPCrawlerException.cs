/*
 * Exception for crawler failures, with message and message-plus-inner constructors that pass
 * straight to ApplicationException.
 */
using System;

namespace AldaTec.Platform.Crawler
{
  /// <summary>
  /// Represents crawler exception.
  /// </summary>
  public class SPCrawlerException : ApplicationException
  {
    #region Constructors (2)

    public SPCrawlerException(string message)
      : base(message)
    {
    }

    public SPCrawlerException(string message, Exception inner)
      : base(message, inner)
    {
    }

    #endregion Constructors
  }
}
