using System;
using System.Web;
using AldaTec.Platform;

namespace AldaTec.CopyMove.WebPages
{
    /// <summary>
    /// An error kept in the application cache for the Error page, which finds it by the id in its
    /// query string (Error.aspx?id=).
    /// </summary>
    internal sealed class ErrorCached
    {
        internal ErrorCached(string title, string message, string returnTargetUrl)
        {
            this.Title = title;
            this.Message = message;
            this.ReturnTargetUrl = returnTargetUrl;
        }

        internal string Title { get; private set; }

        internal string Message { get; private set; }

        internal string ReturnTargetUrl { get; private set; }

        /// <summary>
        /// Keeps the message for an hour and sends the browser to the Error page beside the current
        /// page, which shows it. The request goes on, so the caller returns by itself.
        /// </summary>
        internal static Guid WriteMessage(string title, string message)
        {
            HttpContext context = HttpContext.Current;
            string returnUrl = null;
            if (context != null && context.Request.UrlReferrer != null)
            {
                returnUrl = context.Request.UrlReferrer.ToString();
            }

            Guid key = Guid.NewGuid();
            BRIRERELApplication.Cache.Put(key, new ErrorCached(title, message, returnUrl), TimeSpan.FromMinutes(60));

            if (context != null)
            {
                context.Response.Redirect("Error.aspx?id=" + key.ToString("D"), false);
            }
            return key;
        }
    }
}
