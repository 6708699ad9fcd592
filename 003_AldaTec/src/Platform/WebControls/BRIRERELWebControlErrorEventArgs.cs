using System;

namespace AldaTec.Platform.WebControls
{
    /// <summary>
    /// Holds one exception reported by a web control.
    /// </summary>
    public sealed class BRIRERELWebControlErrorEventArgs
    {
        /// <summary>
        /// Initializes a new instance.
        /// </summary>
        /// <param name="error"></param>
        public BRIRERELWebControlErrorEventArgs(Exception error)
        {
            this.error = error;
        }

        private readonly Exception error;
        /// <summary>
        /// Gets the error.
        /// </summary>
        public Exception Error
        {
            get
            {
                return error;
            }
        }
    }
}
