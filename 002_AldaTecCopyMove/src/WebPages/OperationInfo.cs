using System.Collections.Generic;

namespace AldaTec.CopyMove.WebPages
{
    /// <summary>
    /// What the legacy Run page hands to the processor: the operation, the selected items under the
    /// source folder, the destination and the options, with the pages to return to.
    /// </summary>
    internal sealed class OperationInfo
    {
        private readonly TaskOptionInfo taskOptions = new TaskOptionInfo();

        /// <summary>
        /// The cache key of the execution context, used by the page scripts as the job id.
        /// </summary>
        internal string ExecutionId { get; set; }

        internal CopyMoveOperation Operation { get; set; }

        /// <summary>
        /// The selected items: names or URLs under the source folder, or "*" for all of them.
        /// </summary>
        internal IList<string> SelectedItems { get; set; }

        /// <summary>
        /// The absolute URL of the source folder.
        /// </summary>
        internal string SourceUrl { get; set; }

        /// <summary>
        /// The absolute URL of the destination list or folder.
        /// </summary>
        internal string TargetUrl { get; set; }

        internal string ReturnSourceUrl { get; set; }

        internal string ReturnTargetUrl { get; set; }

        internal bool IncludeVersions { get; set; }

        internal bool IncludeItemPermissions { get; set; }

        internal bool UseDestinationContentApproval { get; set; }

        internal TaskOptionInfo TaskOptions
        {
            get { return this.taskOptions; }
        }

        /// <summary>
        /// Options of the task itself rather than of the content.
        /// </summary>
        internal sealed class TaskOptionInfo
        {
            /// <summary>
            /// Whether a move puts the source items in the recycle bin instead of deleting them.
            /// </summary>
            internal bool Recycle { get; set; }
        }
    }
}
