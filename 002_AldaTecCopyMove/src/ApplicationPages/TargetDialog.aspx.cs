/*
 * Base for dialogs where the user names a target folder or list by URL. On first display the
 * target box is filled from the dialog data. During validation, the URL is checked by opening its
 * site, web and folder; the box is then rewritten to the normalized folder URL, and the result is
 * cached for SelectedTarget. Derived pages build a transaction from the box and option check boxes
 * with CreateItemTransaction, then call StartTransaction. StartTransaction checks that the
 * relevant URL lies under the current web before registering the transaction and showing progress.
 * The new-folder button sends the user to a separate dialog, carrying the current target and a
 * return URL.
 */
using System;
using System.Data.SqlClient;
using System.IO;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using Microsoft.SharePoint;
using Microsoft.SharePoint.WebControls;
using Microsoft.SharePoint.Administration;
using AldaTec.Common;
using AldaTec.Diagnostics;
using AldaTec.Platform;
using AldaTec.Platform.Extensions;
using AldaTec.Platform.ApplicationPages;

namespace AldaTec.CopyMove.ApplicationPages
{
    public abstract class TargetDialog : DialogPage
    {
        /// <summary>
        /// Controls from the derived page's markup; any may be missing, hence the null checks
        /// throughout.
        /// </summary>
        protected TextBox TargetTextBox;
        protected ImageButton NewFolderButton;
        protected CheckBox IncludeSystemPropertiesCheckBox;
        protected CheckBox IncludeVersionsCheckBox;
        protected CheckBox IncludeSecurityCheckBox;
        protected HtmlControl IncludeSystemPropertiesDiv;
        protected HtmlControl IncludeVersionsDiv;
        protected HtmlControl IncludeSecurityDiv;
        protected HtmlControl OptionsRow;
        protected CustomValidator TargetTextBoxValidator;

        /// <summary>
        /// Cached validation result: either a folder reference, or a LinkList whose Url is null and
        /// whose Name carries the error message.
        /// </summary>
        private LinkList _selectedTarget;

        private readonly ILog _logger = LogManager.GetLogger();

        /// <summary>
        /// Handlers attached here run for every derived page. Init wires the validator and button
        /// events so they are in place before postback events are raised.
        /// </summary>
        protected TargetDialog()
        {
            this.Init += new EventHandler(PageInit);
            this.Load += new EventHandler(PageLoad);
        }

        #region Event Handlers

        void PageInit(object sender, EventArgs e)
        {
            if (TargetTextBoxValidator != null)
            {
                TargetTextBoxValidator.ServerValidate += new ServerValidateEventHandler(TargetTextBoxValidator_ServerValidate);
            }

            if (NewFolderButton != null)
            {
                NewFolderButton.Click += new ImageClickEventHandler(NewFolderButtonClick);
            }
        }

        void PageLoad(object sender, EventArgs e)
        {
            // On the first request the box shows the target passed in with the dialog data; later
            // requests keep what was posted.
            if (!Page.IsPostBack && TargetTextBox != null)
            {
                TargetTextBox.Text = this.Data.Target;
            }

            if (NewFolderButton != null && TargetTextBox != null)
            {
                // The new-folder button is enabled only when a target URL is present: the dialog's
                // own or the one the box posts back (chosen in the tree or typed).
                NewFolderButton.Enabled = TargetTextBox.Text.Length > 0;
            }
        }

        private void NewFolderButtonClick(object sender, EventArgs e)
        {
            try
            {
                // The page validators run before this click handler, so on success the box already
                // holds the normalized URL written by the server validator.
                if (IsValid)
                {
                    // The context opened on the target URL supplies the web and folder. Their
                    // combined URL becomes the target for the new-folder dialog, and the
                    // referrer's path without its query string is where that dialog returns.
                    using (var context = new BRIRERELContext(new Url(TargetTextBox.Text)))
                    {
                        // backUrl
                        string backUrl = Page.Request.UrlReferrer.GetLeftPart(UriPartial.Path);
                        // target url (path + folder name)
                        var data = this.Data;
                        data.Target = Url.Combine(context.Web.Url, context.Folder.Url);
                        data.ReturnUrl = backUrl;
                        this.RedirectTo(context, "~site/~layouts/brirerel/NewFolderDialog.aspx", data);
                    }
                }
            }
            catch (Exception ex)
            {
                // Logged here and rethrown unchanged, so the page's normal error handling still
                // sees the exception.
                _logger.Error(ex.Message, ex);
                throw;
            }
        }

        /// <summary>
        /// Empty input gets its own message. Otherwise the URL is resolved, and on success the box
        /// is replaced by the normalized URL: the folder's web URL combined with the folder URL,
        /// whatever form the user typed.
        /// </summary>
        private void TargetTextBoxValidator_ServerValidate(object source, ServerValidateEventArgs args)
        {
            if (string.IsNullOrEmpty(args.Value))
            {
                this.SetErrorStatus(Resources.Get("TargetTextBox_ErrorMessage_EmptyTarget"));
                args.IsValid = false;
                return;
            }

            string normalizedUrl;
            string message;
            if (!ValidateUserInput(args.Value, out normalizedUrl, out message))
            {
                this.SetErrorStatus(message);
                args.IsValid = false;
                return;
            }

            // Clears any message left from an earlier failed attempt.
            this.ClearMessage();
            args.IsValid = true;
            TargetTextBox.Text = normalizedUrl;
        }

        #endregion

        #region Protected Methods

        /// <summary>
        /// The check is a case-insensitive prefix match of the relevant URL against the current
        /// web's URL. On either rejection the error is shown, and neither SetTransaction nor the
        /// progress page is reached.
        /// </summary>
        protected virtual void StartTransaction(CopyMoveTransaction transaction, CopyMoveOperation operation)
        {
            // validate the target url (for import operation) and the source url (for others operations, copy, move, export).
            if (operation == CopyMoveOperation.Import
                && !transaction.TargetUrl.StartsWith(SPContext.Current.Web.Url, StringComparison.OrdinalIgnoreCase))
            {
                string message = string.Format(
                    "The specified transaction destination url '{0}' is not allowed - it can only specify a destination within the current site.",
                    transaction.TargetUrl);
                this.SetErrorStatus(message);
                return;
            }

            if (operation != CopyMoveOperation.Import
                && !transaction.SourceUrl.StartsWith(SPContext.Current.Web.Url, StringComparison.OrdinalIgnoreCase))
            {
                string message = string.Format(
                    "The specified transaction source url '{0}' is not allowed - it can only specify a source within the current site.",
                    transaction.SourceUrl);
                this.SetErrorStatus(message);
                return;
            }

            // create a new transaction
            CopyMoveOperationManager.SetTransaction(transaction, operation, true);

            // Progress is shown for the transaction's Id only after SetTransaction has registered
            // it.
            this.ShowProgressPage(transaction.Id, operation);
        }

        /// <summary>
        /// Validates the box lazily on first read and returns null while the box is empty.
        /// Otherwise it returns a LinkList that may describe an error (Url null, message in Name).
        /// A value already cached by the server validator is returned as is.
        /// </summary>
        internal LinkList SelectedTarget
        {
            get
            {
                if (_selectedTarget == null && !string.IsNullOrEmpty(TargetTextBox.Text))
                {
                    _selectedTarget = this.ValidateUserInput(TargetTextBox.Text);
                }

                return _selectedTarget;
            }
        }

        /// <summary>
        /// Builds the transaction from the box and the check boxes, counting a missing check box as
        /// unchecked. The single system-properties box drives both timestamps and user info.
        /// Folders are always included and existing files are overwritten. Items come from the
        /// selected item ids when present, else from the single item URL, else keep whatever the
        /// constructor set.
        /// </summary>
        protected internal virtual CopyMoveItemTransaction CreateItemTransaction()
        {
            // instantiate transaction object
            var transaction = new CopyMoveItemTransaction(this.Data.Id)
            {
                TargetUrl = TargetTextBox != null ? TargetTextBox.Text : null,
                IncludeTimestamps = IncludeSystemPropertiesCheckBox != null ? IncludeSystemPropertiesCheckBox.Checked : false,
                IncludeUserInfo = IncludeSystemPropertiesCheckBox != null ? IncludeSystemPropertiesCheckBox.Checked : false,
                IncludeVersions = IncludeVersionsCheckBox != null ? IncludeVersionsCheckBox.Checked : false,
                IncludeSecurity = IncludeSecurityCheckBox != null ? IncludeSecurityCheckBox.Checked : false,
                IncludeFolders = true,
                FileExistsAction = CopyMoveFileExistsAction.Overwrite
            };

            if (this.Data.ContainsItems)
            {
                // the 'Data.Items' property is an array SPListItemTransferObject
                // for operation on selected items for a palceholder site.
                transaction.Items = this.Data.ItemIds;
            }
            else if (!string.IsNullOrEmpty(this.Data.ItemUrl))
            {
                // the 'Data.SourceUrl' property is a full item url
                // for operation on a selected item in a list.
                transaction.Items = new string[] { this.Data.ItemUrl };
            }

            return transaction;
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Returns true when no message was produced. A failed lookup is recognised by a null Url,
        /// and its message is taken from Name. As a side effect, _selectedTarget is replaced by
        /// this input's result, which SelectedTarget then reuses.
        /// </summary>
        private bool ValidateUserInput(string input, out string normalizedUrl, out string message)
        {
            normalizedUrl = null;
            message = null;

            if (string.IsNullOrEmpty(input))
            {
                message = Resources.Get("TargetPage_AddSiteButtonMessage_Text");
            }
            else
            {
                _selectedTarget = this.ValidateUserInput(input);
                if (_selectedTarget.Url == null)
                {
                    message = _selectedTarget.Name;
                }
                else
                {
                    normalizedUrl = _selectedTarget.Url;
                }
            }

            if (!string.IsNullOrEmpty(message))
            {
                _logger.Debug("Error validating the target url '{0}'. {1}", input, message);
            }

            return message == null;
        }

        /// <summary>
        /// Resolves the URL to a folder inside a list and describes it for the picker. The
        /// exception types caught below become localized messages, returned as a LinkList holding
        /// only Name; any other exception propagates to the caller.
        /// </summary>
        private LinkList ValidateUserInput(string input)
        {
            LinkList result = null;
            string errorMessage = null;
            try
            {
                // 0 - Normalize the url
                var url = new Url(input);
                // Suppressing the access-denied redirect makes a permission failure surface as an
                // exception, caught below, instead of redirecting the response.
                using (new SPSecurity.SuppressAccessDeniedRedirectInScope())
                using (SPSite site = new SPSite(url.ToString()))
                using (SPWeb web = site.OpenWeb())
                {
                    string webTitle = web.Title;
                    string webUrl = url.CanonicalPath;
                    // 1 - Query the target folder properties
                    var folder = web.GetFolder(webUrl);
                    // A URL that names a site but no existing folder fails here with the
                    // invalid-folder message; a folder that exists but belongs to no list gets the
                    // invalid-list message.
                    if (folder.Exists)
                    {
                        var list = web.Lists.TryGetList(folder.ParentListId, true);
                        if (list != null)
                        {
                            // Inside a list the web title is dropped. The title stays null for a
                            // root folder and becomes the folder item's Title for other folders
                            // when that field has a value.
                            webTitle = null;

                            // folder properties
                            Guid id;
                            string name;
                            string imageName;
                            // A list's root folder has no list item, so the list supplies the id,
                            // name and image.
                            if (folder.UniqueId == list.RootFolder.UniqueId)
                            {
                                // There is no item for a root folder
                                id = list.ID;
                                name = list.Title;
                                // Use the list image
                                imageName = list.ImageUrl;
                                // Example: "/_layouts/images/itgen.png?rev=19" becomes
                                // "itgen.png?rev=19" after the slash cut and "itgen.png" after the
                                // query cut. A slash or '?' at position 0 is not cut, because both
                                // tests require pos > 0.
                                if (!string.IsNullOrEmpty(imageName))
                                {
                                    // Remove the image path
                                    int pos = imageName.LastIndexOf('/');
                                    if (pos > 0)
                                    {
                                        imageName = imageName.Substring(pos + 1);
                                    }
                                    // support the /_layouts/images/itgen.png?rev=19 format
                                    pos = imageName.IndexOf('?');
                                    if (pos > 0)
                                    {
                                        imageName = imageName.Substring(0, pos);
                                    }
                                }
                            }
                            else
                            {
                                id = folder.UniqueId;
                                name = folder.Name;
                                // Set the title
                                var item = folder.Item;
                                if (item != null)
                                {
                                    object value = item["Title"];
                                    if (value != null)
                                    {
                                        webTitle = value.ToString();
                                    }
                                }
                                // Set the image
                                imageName = folder.IsDocumentSet() ? "icdocset.gif" : "folder.gif";
                            }

                            // Return the valid folder reference
                            result = new LinkList()
                            {
                                ObjId = id,
                                Name = name,
                                Title = webTitle,
                                Url = Url.Combine(web.Url, folder.Url),
                                Image = imageName,
                                ListBaseType = (int)list.BaseType,
                                ListTemplate = (int)list.BaseTemplate
                            };
                        }
                        else
                        {
                            errorMessage = Resources.Get("TargetTextBox_ErrorMessage_InvalidList");
                        }
                    }
                    else
                    {
                        errorMessage = Resources.Get("TargetTextBox_ErrorMessage_InvalidFolder");
                    }
                }
            }
            catch (ArgumentException)
            {
                errorMessage = Resources.Get("TargetTextBox_ErrorMessage_InvalidSite");
            }
            catch (UriFormatException)
            {
                errorMessage = Resources.Get("TargetTextBox_ErrorMessage_InvalidUrl");
            }
            catch (UnauthorizedAccessException)
            {
                errorMessage = Resources.Get("TargetTextBox_ErrorMessage_AccessDenied");
            }
            catch (IOException)
            {
                errorMessage = Resources.Get("TargetTextBox_ErrorMessage_InvalidSite");
            }
            catch (SPException ex)
            {
                errorMessage = Resources.Get("TargetTextBox_ErrorMessage_SharePointError_Template", ex.Message);
            }
            catch (SqlException)
            {
                errorMessage = Resources.Get("Error_AccessDenied_TargetWebApplication");
            }

            // Return the error message
            if (result == null && errorMessage != null)
            {
                result = new LinkList
                {
                    Name = errorMessage
                };
            }

            return result;
        }

        #endregion
    }
}
