namespace AldaTec.CopyMove.ApplicationPages
{
    using System;
    using Microsoft.SharePoint;
    using Platform;

    /// <summary>
    /// Displays copy or move progress to user.
    /// </summary>
    ///
    public class ProgressDialog : DialogPage
    {
        /// <summary>
        /// Initializes a new instance of the ProgressDialog class.
        /// </summary>
        ///
        public ProgressDialog()
        {
            Init += this.PageInit;
            Load += this.PageLoad;
        }

        /// <summary>
        /// Handles the Init event of the Page control.
        /// </summary>
        ///
        /// <param name="sender">
        /// The source of the event.
        /// </param>
        ///
        /// <param name="e">
        /// An EventArgs that contains the event data.
        /// </param>
        ///
        private void PageInit(
            object sender,
            EventArgs e)
        {
        }

        /// <summary>
        /// Handles the Load event of the Page control.
        /// </summary>
        ///
        /// <param name="sender">
        /// The source of the event.
        /// </param>
        ///
        /// <param name="e">
        /// An EventArgs that contains the event data.
        /// </param>
        ///
        private void PageLoad(
            object sender,
            EventArgs e)
        {
            // The resource key depends on the operation, e.g.
            // ProgressDialog_MessageLabel_MoveProgress for a move, so each operation needs a
            // matching resource entry.
            string message = Resources.GetText(string.Format("ProgressDialog_MessageLabel_{0}Progress", this.Operation));
            this.SetInformationStatus(message);
        }
    }
}
