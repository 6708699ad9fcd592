namespace AldaTec.CopyMove
{
    /// <summary>
    /// Specifies the data for the <see cref="T:AldaTec.CopyMove.CopyMoveEventReceiver"/> class.
    /// </summary>
    public class CopyMoveEventProperties
    {
        private string _transactionId;
        /// <summary>
        /// Every value except RedirectUrl has an internal setter, so only this assembly fills it
        /// and receivers can only read it.
        /// </summary>
        private CopyMoveOperation _operation;
        private string _sourceUrl;
        private string _targetUrl;
        /// <summary>
        /// IDs of the items being transferred; the array itself is handed out, so a receiver can
        /// change its elements.
        /// </summary>
        private int[] _items;
        /// <summary>
        /// The only member receivers can set, so it is how an extension chooses where the user goes
        /// after the transfer.
        /// </summary>
        private string _redirectUrl;

        public CopyMoveEventProperties()
        {
        }

        /// <summary>
        /// Gets the transaction ID.
        /// </summary>
        /// <value>The transaction ID.</value>
        public string TransactionId { get { return _transactionId; } internal set { _transactionId = value; } }

        /// <summary>
        /// Gets the operation.
        /// </summary>
        /// <value>The operation.</value>
        public CopyMoveOperation Operation { get { return _operation; } internal set { _operation = value; } }

        /// <summary>
        /// Gets the source URL.
        /// </summary>
        /// <value>The source URL.</value>
        public string SourceUrl { get { return _sourceUrl; } internal set { _sourceUrl = value; } }

        /// <summary>
        /// Gets the target URL.
        /// </summary>
        /// <value>The target URL.</value>
        public string TargetUrl { get { return _targetUrl; } internal set { _targetUrl = value; } }

        /// <summary>
        /// Gets the items.
        /// </summary>
        /// <value>The items.</value>
        public int[] Items { get { return _items; } internal set { _items = value; } }

        /// <summary>
        /// Gets or sets the redirect URL.
        /// </summary>
        /// <value>The redirect URL.</value>
        public string RedirectUrl { get { return _redirectUrl; } set { _redirectUrl = value; } }
    }
}
