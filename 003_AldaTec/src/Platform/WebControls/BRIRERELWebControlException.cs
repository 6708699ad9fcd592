using System;
using System.Security.Permissions;

using Microsoft.SharePoint;

namespace AldaTec.Platform.WebControls
{
    /// <summary>
    /// Exception for errors raised from the platform's web controls.
    /// </summary>
    public class BRIRERELWebControlException : BRIRERELPlatformException
    {
        /// <summary>
        /// Initializes a new instance.
        /// </summary>
        /// <param name="message"></param>
        public BRIRERELWebControlException(string message)
            : base(message)
        {
        }
        /// <summary>
        /// Initializes a new instance.
        /// </summary>
        /// <param name="message"></param>
        /// <param name="inner"></param>
        public BRIRERELWebControlException(string message, Exception inner)
            : base(message, inner)
        {
        }
    }
}
