using System.Runtime.Serialization;
using System.Xml.Serialization;

namespace AldaTec.CopyMove
{
    /// <summary>
    /// Represents a CopyMove farm wide configuration
    /// </summary>
    [XmlType(TypeName = "CopyMoveFarmConfiguration")]
    [DataContract(Namespace = "http://www.vendor.example/copymove")]
    public class CopyMoveFarmConfiguration : CopyMoveSiteConfiguration
    {
        /// <summary>
        /// None of these farm properties carries DataMember, so a DataContractSerializer skips
        /// them, while XmlSerializer includes them as public read/write members.
        /// </summary>
        internal CopyMoveFarmConfiguration(CopyMoveSettings settings)
            : base(settings)
        {
            // Limits are copied as given, with no range check, so zero or negative values reach
            // the consumers unchanged.
            MaxTransactionItemCount = settings.MaxTransactionItemCount;
            MaxTransactionSize = settings.MaxTransactionSize;
            MaxAdminTransactionItemCount = settings.MaxAdminTransactionItemCount;
            MaxAdminTransactionSize = settings.MaxAdminTransactionSize;

            MaxFolderLoadTimeMs = settings.MaxFolderLoadTimeMs;

            TemporaryFilesLocation = settings.TemporaryFilesLocation;

            EnableTransactionLimits = settings.TransactionLimitsEnabled;

            ReportDetailedErrors = settings.ReportDetailedErrors;

            InjectEventProperties = settings.InjectEventProperties;

            KeepTemporaryFilesUntilCleanup = settings.KeepTemporaryFilesUntilCleanup;

            EventReceiverClass = settings.EventReceiverClass;

            EnablePropertyRemovalInOfficeDocuments = settings.EnablePropertyRemovalInOfficeDocuments;

            RecentDestinationLinksRetentionDays = settings.RecentDestinationLinksRetentionDays;

            UseDistributedCache = settings.UseDistributedCache;

            // The exclusion arrays stay null unless settings reports them present. Consumers must
            // treat null as "none configured", not expect an empty array.
            if (settings.HasCopyExcludeProperties)
            {
                CopyExcludeProperties = settings.CopyExcludeProperties.ToArray();
            }
            if (settings.HasMoveExcludeProperties)
            {
                MoveExcludeProperties = settings.MoveExcludeProperties.ToArray();
            }
        }

        /// <summary>
        /// Gets or sets the maximal number of items to transfer in a single transaction
        /// </summary>
        public int MaxTransactionItemCount
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the maximal size of data to transfer in a single transaction
        /// </summary>
        public int MaxTransactionSize
        {
            get;
            set;
        }


        /// <summary>
        /// Gets or sets the maximal number of simultaneous items to transfer in a single transaction
        /// </summary>
        public int MaxAdminTransactionItemCount
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the maximal size of data to transfer simultaneously in a single transaction
        /// </summary>
        public int MaxAdminTransactionSize
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the maximal time in milliseconds to load a folder
        /// </summary>
        public int MaxFolderLoadTimeMs
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the retention period for recent destination links in days
        /// </summary>
        public int RecentDestinationLinksRetentionDays
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets a value indicating whether to enable transaction limits
        /// </summary>
        public bool EnableTransactionLimits
        {
            get;
            set;
        }

        public bool ReportDetailedErrors
        {
            get;
            set;
        }

        /// <summary>
        /// Indicates whether to inject event receiver responsible for propagation of some properties
        /// </summary>
        public bool InjectEventProperties
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets a value indicating whether to keep temporary files until manual cleanup or until expiration
        /// </summary>
        public bool KeepTemporaryFilesUntilCleanup
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets a value indicating whether to remove personal properties from Office (OpenXml) documents during copy / move
        /// </summary>
        public bool EnablePropertyRemovalInOfficeDocuments
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets a value indicating whether to enable caching with distributed cache
        /// </summary>
        public bool UseDistributedCache
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the temporary files location
        /// </summary>
        public string TemporaryFilesLocation
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the event receiver that will be registered with destination lists during the copy or move operation
        /// </summary>
        public string EventReceiverClass
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the list of custom properties to exclude from copy operation
        /// </summary>
        public string[] CopyExcludeProperties
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the list of custom properties to exclude from move operation
        /// </summary>
        public string[] MoveExcludeProperties
        {
            get;
            set;
        }
    }
}
