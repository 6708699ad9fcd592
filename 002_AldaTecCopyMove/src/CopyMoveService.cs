namespace AldaTec.CopyMove
{
    using System.Diagnostics.CodeAnalysis;
    using System.ServiceModel;
    using System.ServiceModel.Activation;
    using System.ServiceModel.Web;
    using Microsoft.SharePoint;
    using Microsoft.SharePoint.Client.Services;
    using Microsoft.SharePoint.Utilities;
    using AldaTec.Diagnostics;

    /// <summary>
    /// The CopyMove Web service provides file and repository-level properties copy and move
    /// functionality for SharePoint portal or team site collections.
    /// </summary>
    [AspNetCompatibilityRequirements(RequirementsMode = AspNetCompatibilityRequirementsMode.Required)]
    [BasicHttpBindingServiceMetadataExchangeEndpointAttribute]
    [ServiceBehavior(IncludeExceptionDetailInFaults = false, Namespace = "http://www.aldatec.example/copymove")]
    [SetCurrentUICultureFromRequest]
    public class CopyMoveService : ICopyMoveService
    {

        /// <summary>
        /// Create a new instance of the CopyMoveService class that implements the
        /// ICopyMoveService interface.
        /// </summary>
        public CopyMoveService()
        {
        }

        /// <summary>
        /// Each operation creates its own Util, so no state is shared between calls; the Util
        /// constructor initializes the application on first use.
        /// </summary>
        public CopyMoveResult Copy(CopyMoveItemTransaction transaction)
        {
            return new Util().Copy(transaction);
        }

        public CopyMoveResult Move(CopyMoveItemTransaction transaction)
        {
            return new Util().Move(transaction);
        }

        /// <summary>
        /// Unknown ids come back as a NotFound fault rather than as null.
        /// </summary>
        public CopyMoveStatus GetStatus(string transactionId)
        {
            return new Util().GetStatus(transactionId);
        }

        public CopyMoveResult GetResult(string transactionId)
        {
            return new Util().GetResult(transactionId);
        }

        public string GetVersion()
        {
            return new Util().GetVersion();
        }

        public CopyMoveItem[] GetItems(string folderUrl)
        {
            return new Util().GetItems(folderUrl);
        }
    }
}
