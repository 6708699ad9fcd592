namespace AldaTec.CopyMove.ApplicationPages
{
    using System;
    using System.Web.UI.WebControls;

    /// <summary>
    /// Provides functionality for moving SharePoint content.
    /// </summary>
    ///
    public class MoveItemsDialog : ItemsDialog
    {
        protected Button NextButton;

        /// <summary>
        /// Initializes a new instance of the MoveItemsDialog class.
        /// </summary>
        ///
        public MoveItemsDialog()
        {
            Init += this.PageInit;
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
            this.NextButton.Click += this.NextButtonClick;
        }

        /// <summary>
        /// Handles the Click event of the NextButton control.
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
        private void NextButtonClick(
            object sender,
            EventArgs e)
        {
            // The selected items go on to the target dialog carried in the redirect.
            this.UpdateDialogLocation("~site/~layouts/brirerel/MoveTargetDialog.aspx");
        }
    }
}
