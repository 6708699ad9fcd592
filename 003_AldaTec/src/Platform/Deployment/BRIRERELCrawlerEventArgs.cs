/*
 * Event data that carries a crawler context with an optional message and exception; only this
 * assembly can create it, and the values are read-only to handlers.
 */
using System;
namespace AldaTec.Platform.Deployment {
  public class BRIRERELCrawlerEventArgs : EventArgs {
    private readonly ISPPCrawlerContext context;
    private Exception error;
    private string message;
    public String Message { get { return message; } }
    public Exception Error { get { return error; } }
    public ISPPCrawlerContext Context { get { return context; } }
    /// <summary>
    /// Leaves both Message and Error null.
    /// </summary>
    internal BRIRERELCrawlerEventArgs(ISPPCrawlerContext context) {
      this.context = context;
      error = null;
    }
    internal BRIRERELCrawlerEventArgs(ISPPCrawlerContext context, string message) {
      this.context = context;
      this.message = message;
      error = null;
    }
    /// <summary>
    /// This is the only constructor that sets Error; passing null here gives the same state as the
    /// two-argument form.
    /// </summary>
    internal BRIRERELCrawlerEventArgs(ISPPCrawlerContext context, Exception error, string message) {
      this.context = context;
      this.error = error;
      this.message = message;
    }
  }
}
