namespace AldaTec.CopyMove
{
    using System;
    using System.Diagnostics.CodeAnalysis;
    using System.ServiceModel;
    using System.ServiceModel.Activation;
    using System.ServiceModel.Web;
    using Microsoft.SharePoint;
    using Microsoft.SharePoint.Utilities;
    using AldaTec.Diagnostics;

    /// <summary>
    /// The CopyMove JSON Proxy service provides file and repository-level properties copy and move
    /// functionality for SharePoint portal or team site collections.
    /// </summary>
    [ServiceBehavior(IncludeExceptionDetailInFaults = false, Namespace = "http://www.aldatec.example/copymove")]
    [AspNetCompatibilityRequirements(RequirementsMode = AspNetCompatibilityRequirementsMode.Allowed)]
    [SetCurrentUICultureFromRequest]
    public class CopyMoveJSONService : ICopyMoveJSONService
    {
        /// <summary>
        /// Create a new instance of the CopyMoveJSONService class that implements the
        /// ICopyMoveJSONService interface.
        /// </summary>
        public CopyMoveJSONService()
        {
        }

        public CopyMoveSiteSettings Settings()
        {
            return new Util().Settings();
        }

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
        public CopyMoveStatus Status(string transactionId)
        {
            return new Util().GetStatus(transactionId);
        }

        public CopyMoveResult Result(string transactionId)
        {
            return new Util().GetResult(transactionId);
        }

        /// <summary>
        /// Reads the current web through SPContext, so this works only inside a SharePoint request.
        /// </summary>
        public CopyMoveItemTransaction SampleItemTransaction()
        {
            return new Util().GetSample();
        }

        public CopyMoveItem[] Items(string folderUrl)
        {
            return new Util().GetItems(folderUrl);
        }

        public string Version()
        {
            return new Util().GetVersion();
        }
    }
}
