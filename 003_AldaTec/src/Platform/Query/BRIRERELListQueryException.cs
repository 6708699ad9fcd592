namespace AldaTec.Platform.Query
{
    using System;

    using AldaTec.Query;

    /// <summary>
    ///     BRIRERELListQuery specific exception.
    /// </summary>
    [Serializable]
    public class BRIRERELListQueryException : BRIRERELPlatformException
    {
        #region Constructors and Destructors

        /// <summary>
        ///     Initializes a new instance of the <see cref="BRIRERELListQueryException" /> class.
        /// </summary>
        public BRIRERELListQueryException()
        {
        }

        /// <summary>
        ///     Initializes a new instance of the <see cref="BRIRERELListQueryException" /> class.
        /// </summary>
        /// <param name="message">
        ///     The message.
        /// </param>
        public BRIRERELListQueryException(string message)
            : base(message)
        {
        }

        /// <summary>
        ///     Initializes a new instance of the <see cref="BRIRERELListQueryException" /> class.
        /// </summary>
        /// <param name="message">
        ///     The message.
        /// </param>
        /// <param name="inner">
        ///     The inner exception.
        /// </param>
        public BRIRERELListQueryException(string message, Exception inner)
            : base(message, inner)
        {
        }

        #endregion
    }
}
