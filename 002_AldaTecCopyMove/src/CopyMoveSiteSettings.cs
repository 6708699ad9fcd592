/*
 * Copies the client-visible values of a site collection's CopyMoveSettings into a flat object that
 * both DataContractSerializer and XmlSerializer can write. Every property is a public get/set
 * DataMember, so either serializer can rebuild the object from its data. The copying constructor
 * takes a snapshot once; nothing keeps it in step with the settings afterwards.
 */
using System.Runtime.Serialization;
using System.Xml.Serialization;

namespace AldaTec.CopyMove
{
    /// <summary>
    /// The settings of a site collection as the services hand them to a client: the actions that
    /// are on, the option states of the dialogs and the transaction limits. Farm-only values
    /// (temporary files location, event receiver, install information) are not exposed.
    /// </summary>
    [XmlType(TypeName = "CopyMoveSiteSettings")]
    [DataContract(Namespace = "http://www.aldatec.com/copymove")]
    public class CopyMoveSiteSettings : CopyMoveElement
    {
        /// <summary>
        /// Serializers need this to create an instance when reading. Each property then keeps its
        /// default (false, 0 or null) until it is set.
        /// </summary>
        public CopyMoveSiteSettings()
        {
        }

        /// <summary>
        /// Reads each exposed value of settings once. A null settings throws NullReferenceException
        /// at the first read. Later changes to settings do not reach the bool, int and string
        /// properties.
        /// </summary>
        public CopyMoveSiteSettings(CopyMoveSettings settings)
        {
            this.CopyActionEnabled = settings.CopyActionEnabled;
            this.MoveActionEnabled = settings.MoveActionEnabled;
            this.ExportActionEnabled = settings.ExportActionEnabled;
            this.ImportActionEnabled = settings.ImportActionEnabled;
            this.CopyPropertiesOptionState = settings.CopyPropertiesOptionState;
            this.CopyVersionsOptionState = settings.CopyVersionsOptionState;
            this.CopyPermissionsOptionState = settings.CopyPermissionsOptionState;
            this.MovePropertiesOptionState = settings.MovePropertiesOptionState;
            this.MoveVersionsOptionState = settings.MoveVersionsOptionState;
            this.MovePermissionsOptionState = settings.MovePermissionsOptionState;
            this.UseRecycleBin = settings.UseRecycleBin;
            this.UsePermissionLevels = settings.UsePermissionLevels;
            // The flag and both limits are copied independently, so the limits are sent even when
            // the flag is false. A client has to check TransactionLimitsEnabled before applying
            // them.
            this.TransactionLimitsEnabled = settings.TransactionLimitsEnabled;
            this.MaxTransactionItemCount = settings.MaxTransactionItemCount;
            // Passed through as an int with no range check; zero or negative values reach the
            // client unchanged.
            this.MaxTransactionSize = settings.MaxTransactionSize;
            this.CustomJSUrl = settings.CustomJSUrl;
        }

        /// <summary>
        /// With no Name or Order given, DataContractSerializer names each member after its property
        /// and orders the members alphabetically.
        /// </summary>
        [DataMember] public bool CopyActionEnabled { get; set; }

        [DataMember] public bool MoveActionEnabled { get; set; }

        [DataMember] public bool ExportActionEnabled { get; set; }

        [DataMember] public bool ImportActionEnabled { get; set; }

        [DataMember] public CopyMoveOptionState CopyPropertiesOptionState { get; set; }

        [DataMember] public CopyMoveOptionState CopyVersionsOptionState { get; set; }

        [DataMember] public CopyMoveOptionState CopyPermissionsOptionState { get; set; }

        [DataMember] public CopyMoveOptionState MovePropertiesOptionState { get; set; }

        [DataMember] public CopyMoveOptionState MoveVersionsOptionState { get; set; }

        [DataMember] public CopyMoveOptionState MovePermissionsOptionState { get; set; }

        [DataMember] public bool UseRecycleBin { get; set; }

        [DataMember] public bool UsePermissionLevels { get; set; }

        [DataMember] public bool TransactionLimitsEnabled { get; set; }

        [DataMember] public int MaxTransactionItemCount { get; set; }

        [DataMember] public int MaxTransactionSize { get; set; }

        /// <summary>
        /// Passed as stored; it may be null or empty, and the client must handle that.
        /// </summary>
        [DataMember] public string CustomJSUrl { get; set; }
    }
}
