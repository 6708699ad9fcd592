using System;

using Microsoft.SharePoint;

namespace AldaTec.Platform.WebControls
{
    /// <summary>
    /// Wraps URL, access, missing-list and SharePoint errors from the list query, and reports
    /// unsupported field types.
    /// </summary>
    public sealed class ListDataSourceException : BRIRERELPlatformException
    {
        /// <summary>
        /// Initializes a new instance.
        /// </summary>
        /// <param name="message"></param>
        public ListDataSourceException(string message)
            : base(message)
        {
        }
        /// <summary>
        /// Initializes a new instance.
        /// </summary>
        /// <param name="message"></param>
        /// <param name="inner"></param>
        public ListDataSourceException(string message, Exception inner)
            : base(message, inner)
        {
        }

    }
}
