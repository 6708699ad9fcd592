using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Microsoft.SharePoint;
using Microsoft.SharePoint.WebControls;
using Microsoft.SharePoint.Publishing;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using System.Web.UI;
using System.Web;
using System.Collections;
using AldaTec.Collections;
using AldaTec.Common;
using AldaTec.Diagnostics;
using AldaTec.Platform;
using AldaTec.Platform.Extensions;

namespace AldaTec.CopyMove.ApplicationPages
{
	/// <summary>
	/// Shows the result of a copy move operation and asks how to continue when warnings occurred.
	/// </summary>
	public class ResultDialog : DialogPage
	{
		/// <summary>
		/// Message ids compared against CopyMoveMessage.Id below; 301 notices are counted
		/// separately from other errors and never shown as errors.
		/// </summary>
		private const int UnexpectedErrorId = 2;
		private const int ContentNotModifiedErrorId = 301;
		private const int FileExistsWarningId = 101;
		private const int FilesExistWarningId = 102;
		private const int ContentTypeMissingWarningId = 112;
		private const int IgnoredWarningId = 113;
		private const CopyMoveErrorCode NoErrorCode = CopyMoveErrorCode.Success;
		private const CopyMoveErrorCode RedirectErrorCode = CopyMoveErrorCode.Redirect;

		protected System.Web.UI.WebControls.Literal Message;
		protected System.Web.UI.WebControls.Button ContinueButton;
		protected System.Web.UI.WebControls.Button TargetButton;
		protected System.Web.UI.WebControls.Button CloseButton;
		protected System.Web.UI.WebControls.HyperLink DownloadLink;
		protected System.Web.UI.HtmlControls.HtmlGenericControl DownloadDiv;

		// Log the tool event
		readonly ILog log = LogManager.GetLogger();

		#region Constructor

		public ResultDialog()
		{
			// Handlers are wired in the constructor so both run for the first request and for
			// every postback.
			Init += new EventHandler(PageInit);
			Load += new EventHandler(PageLoad);
		}

		#endregion

		private void PageInit(object sender, EventArgs e)
		{
			// The Click handler is attached during Init so it is in place before postback events
			// are raised, which happens after Load.
			ContinueButton.Click += new EventHandler(ContinueButtonClick);
		}

		/// <summary>
		/// Invoked when the page is loaded
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void PageLoad(object sender, EventArgs e)
		{
			try
			{
				CopyMoveResult result;
				// When no result is available for this Id, nothing is rendered and the page keeps
				// its markup defaults.
				if (CopyMoveOperationManager.TryGetResult(Input.Id, out result))
				{
                    RenderResults(result);
				}
			}
			catch (Exception ex)
			{
				log.Error(ex.Message, ex);

				RenderError(ex.Message, 1);
			}
		}

		/// <summary>
		/// Invoked when the continue button is clicked
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void ContinueButtonClick(object sender, EventArgs e)
		{
			try
			{
				// The transaction is fetched again by the same Id that PageLoad used to find the
				// result.
				CopyMoveTransaction transaction = CopyMoveOperationManager.GetTransaction(Input.Id);

				// Read the form field "FileExistsAction" and configure the behaviour of existing files.
				RenderBehaviour(transaction);

				// The updated transaction is stored back before redirecting, so the progress
				// dialog resumes with the chosen behaviour.
				CopyMoveOperationManager.SetTransaction(transaction, Input.Operation, true);

				// The same Input is passed on so the progress dialog keeps working on the same
				// transaction Id.
				RedirectTo("~site/~layouts/brirerel/ProgressDialog.aspx", Input);
			}
			catch (CopyMoveException ex)
			{
				log.Error(ex.Message, ex);

				RenderError(ex.Message, 1);
			}
			catch (Exception ex)
			{
				log.Error(ex.Message, ex);

				RenderError(ex.Message, 1);
			}
		}

        #region Results Rendering

        /// <summary>
        /// Configures the navigation to the target site
        /// </summary>
        private void RenderTargetButton()
        {
            if (Input.Operation == CopyMoveOperation.Copy || Input.Operation == CopyMoveOperation.Move)
            {
                // The script block is registered only once per page type and key, even if this
                // runs more than once in a request.
                if (!this.ClientScript.IsClientScriptBlockRegistered(GetType(), "TargetButtonClick"))
                {
                    var transaction = CopyMoveOperationManager.GetTransaction(Input.Id);
                    // JavaScriptStringEncode keeps quotes in the target URL from ending the quoted
                    // string in the generated function.
                    var key = "function TargetButtonClick() { window.parent.location.href = '" + HttpUtility.JavaScriptStringEncode(transaction.TargetUrl) + "'; }";
                    ClientScript.RegisterClientScriptBlock(GetType(), "TargetButtonClick", key, true);
                }

                TargetButton.Enabled = true;
                TargetButton.Visible = true;
            }
            else
            {
                TargetButton.Enabled = false;
                TargetButton.Visible = false;
            }
        }

		/// <summary>
		/// Renders information about the result of the transaction
		/// </summary>
        /// <param name="result">The transaction result to be rendered</param>
		private void RenderResults(CopyMoveResult result)
		{
			// Collect all errors apart from the unchanged content notices.
			var errors = new List<CopyMoveMessage>();
#pragma warning disable 612,618
			// Content-not-modified notices are only counted here; every other error goes into
			// errors.
			var unchanged = 0;
			if (result.Errors != null)
			{
				foreach (var error in result.Errors)
				{
					if (error.Id == ContentNotModifiedErrorId)
					{
						unchanged++;
					}
					else
					{
						errors.Add(error);
					}
				}
			}
#pragma warning restore 612,618

			//
			// RENDER: Error Summary and Details
			//

			if (errors.Count > 0)
			{
				string messagetemplate;

				if (errors.Count > 1)
				{
					messagetemplate = Resources.Get("Errors_Completed_Template", errors.Count);
				}
				else
				{
					messagetemplate = Resources.Get("Error_Completed_Template");
				}
				string message = RenderErrors(messagetemplate, errors.ToArray());
				RenderError(message, errors.Count);

				return;
			}

			//
			// RENDER: Warning Summary and Behaviour Prompt
			//

			if (result.Warnings != null && result.Warnings.Length > 0)
			{
				// At 100% the operation has finished, so warnings are only reported with a Close
				// button. Below 100% the user is asked how to continue.
				if (result.ProgressPct == 100)
				{
					string messagetemplate;

					// All operation is finished, but there were issues.
					if (result.Warnings.Length > 1)
					{
						messagetemplate = Resources.Get("Warnings_Completed_Template", result.Warnings.Length);
					}
					else
					{
						messagetemplate = Resources.Get("Warning_Completed_Template");
					}

					string message = RenderErrors(messagetemplate, result.Warnings);

					// FALSE indicates we want to show "Close" button only.
					RenderWarning(message, false, result.Warnings.Length);

					return;
				}
				else
				{
					// Otherwise we continue the operation overriding some behaviour.
					RenderBehaviour(result);

					// Change the transaction to continue.
					string message = RenderErrors(null, result.Warnings);
					RenderWarning(message, true, result.Warnings.Length);

					return;
				}
			}

			//
			// RENDER: Hidden Errors
			//

			if (unchanged > 0)
			{
				// This is reached only when no other errors exist, so every entry in result.Errors
				// here is a content-not-modified notice.
				RenderUnchanged(result, Input);

				return;
			}

			//
			// RENDER: Redirect Urls
			//
			if (result.ErrorCode == RedirectErrorCode)
			{
				RedirectTo(result.RedirectUrl, Input);

				return;
			}

			//
			// RENDER: Messages and default
			//

			if (result.ErrorCode == NoErrorCode)
			{
				RenderMessage(result.Message);

				if (Input.Operation == CopyMoveOperation.Export)
				{
					DownloadLink.Text = Resources.Get("ExportProgressPage_DownloadLink_Text");
					// The transaction id is passed as tid, the parameter name
					// ZipFileHandler.ParseFileName reads.
					DownloadLink.NavigateUrl = string.Format("{0}?tid={1}", BRIRERELUrl.GetAbsoluteUrl("~site/_layouts/15/brirerel/CopyMoveZipFile.ashx"), result.TransactionId);
					DownloadDiv.Visible = true;
				}
			}
		}

		/// <summary>
		/// Renders information describing the unchanged content. Invoked when the result contains content not modified errors. 
		/// </summary>
		/// <param name="result">The transaction result to be rendered</param>
		/// <param name="input">The dialog input passed on to the required values dialog</param>
		private void RenderUnchanged(CopyMoveResult result, TransactionInfo input)
		{
			var messages = new StringList();

			foreach (var message in result.Errors)
			{
				// Each error is expected to carry at least one item, whose Value becomes a
				// required field name.
				messages.Add(message.Items[0].Value);
			}

			input.RequiredFields = messages.ToArray();

			// Obtain the current page's referrer URL so the dialog can return to the correct context.
			input.ReturnUrl = Page.Request.UrlReferrer.GetLeftPart(UriPartial.Path);

			// The required values dialog is opened in the context of the transaction's target URL,
			// not the current site.
			using (var target = new BRIRERELContext(new Url(CopyMoveOperationManager.GetTransaction(result.TransactionId).TargetUrl)))
			{
				RedirectTo(target, "~site/~layouts/brirerel/RequiredValuesDialog.aspx", input);
			}
		}

        /// <summary>
        /// Configures user behaviour chosen for existing files and missing content types
        /// </summary>
        /// <param name="transaction">The copy move transaction that encountered the error</param>
        private void RenderBehaviour(CopyMoveTransaction transaction)
		{
			// Continuing after warnings always clears HaltOnWarning on the transaction.
			transaction.HaltOnWarning = false;

			// Only "rename", "overwrite" and "add" are recognised. Any other non-empty value,
			// including "skip", maps to Skip. An absent field leaves the current FileExistsAction
			// unchanged.
			string behaviour = Page.Request.Form["FileExistsAction"];
			if (!String.IsNullOrEmpty(behaviour))
			{
				if ("rename".Equals(behaviour))
				{
					transaction.FileExistsAction = CopyMoveFileExistsAction.Rename;
				}
				else if ("overwrite".Equals(behaviour))
				{
					transaction.FileExistsAction = CopyMoveFileExistsAction.Overwrite;
				}
				else if ("add".Equals(behaviour))
				{
					transaction.FileExistsAction = CopyMoveFileExistsAction.AddAsNewVersion;
				}
				else
				{
					transaction.FileExistsAction = CopyMoveFileExistsAction.Skip;
				}
			}

			// Item transactions also take the content type mappings posted from the
			// MissingContentType_ selects.
			if (transaction is CopyMoveItemTransaction)
			{
				RenderBehaviour((CopyMoveItemTransaction)transaction);
			}
		}

		/// <summary>
		/// Configures user behaviour applicable to transactions with a content type mapping
		/// </summary>
		/// <param name="transaction">The copy move transaction that encountered the error</param>
		private void RenderBehaviour(CopyMoveItemTransaction transaction)
		{
			StringList mappings = new StringList();

			foreach (var key in Page.Request.Form.AllKeys)
			{
				if (key.StartsWith("MissingContentType_"))
				{
					// "MissingContentType_" is 19 characters, so the rest of the key is the
					// missing content type id. For example, key "MissingContentType_X" with value
					// "Y" gives mapping "X:Y".
					var id = key.Substring(19);
					var name = Page.Request.Form.Get(key);

					var mapping = string.Join(":", id, name);
					mappings.Add(mapping);
				}
			}

			// Existing mappings are replaced only when at least one MissingContentType_ field was
			// posted.
			if (mappings.Count > 0)
			{
				transaction.ContentTypeMappings = mappings.ToArray();
			}
		}

		/// <summary>
		/// Configures the warning summary and behaviour prompt
		/// </summary>
		/// <param name="result">The transaction result to be rendered</param>
		private void RenderBehaviour(CopyMoveResult result)
		{
			foreach (var message in result.Warnings)
			{
				// Only messages with ids 101, 102 and 112 are changed. The Text of all other
				// warnings is left untouched.
				switch (message.Id)
				{
					case IgnoredWarningId:
						continue;
					case FileExistsWarningId:
						RenderFileExistsBehaviour(message);
						continue;
					case FilesExistWarningId:
						RenderFileExistsBehaviour(result, message);
						continue;
					case ContentTypeMissingWarningId:
						RenderMissingContentTypeMapBehaviour(message);
						continue;
					default:
						continue;
				}
			}
		}

		/// <summary>
		/// Renders a warning message indicating that a file in the transaction already exists in the target
		/// </summary>
		/// <param name="message">The warning message object to be rendered</param>
		private void RenderFileExistsBehaviour(CopyMoveMessage message)
		{
			StringBuilder html = new StringBuilder();

			html.Append(" ");
			html.Append(Resources.Get("ProgressDialog_OnContinueThen"));
			html.Append("<select name=\"FileExistsAction\" style=\"margin:2px;vertical-align:middle\">");
			html.Append("<option value=\"overwrite\">");
			html.Append(Resources.Get("ProgressDialog_FileExist_Overwrite"));
			html.Append("</option><option value=\"rename\">");
			html.Append(Resources.Get("ProgressDialog_FileExist_Rename"));
			html.Append("</option>");

			// ADD: Option To Add Version
#pragma warning disable 612,618
			RenderAddVersionBehaviour(html, "ProgressDialog_FileExist_AddVersion");
#pragma warning restore 612,618

			html.Append("</select>");

			message.Text += html.ToString();
		}

		/// <summary>
		/// Renders a warning message indicating that one or more files in the transaction already exist in the target
		/// </summary>
		/// <param name="result">The result of the copy move operation</param>
		/// <param name="message">The warning message object to be rendered</param>
		private void RenderFileExistsBehaviour(CopyMoveResult result, CopyMoveMessage message)
		{
			StringBuilder html = new StringBuilder();

			html.Append("<div>");
			html.Append(Resources.Get("ProgressDialog_OnContinueThen"));
			html.Append("<select name=\"FileExistsAction\" style=\"margin:2px;vertical-align:middle\">");

			// SKIP: Option To Skip, Unless All Items Effected
			if (message.Items != null)
			{
				// Skip is offered only when some files are unaffected. For example, 3 existing of
				// 10 files shows Skip; 10 of 10 does not, since skipping would copy nothing.
				if (message.Items.Length < result.FileCount)
				{
					html.Append("<option value=\"skip\">");
					html.Append(Resources.Get("ProgressDialog_FilesExist_Skip"));
					html.Append("</option>");
				}
			}

			// ADD: Option To Overwrite, Part Of Existing Options
			html.Append("<option value=\"overwrite\">");
			html.Append(Resources.Get("ProgressDialog_FilesExist_Overwrite"));
			html.Append("</option><option value=\"rename\">");
			html.Append(Resources.Get("ProgressDialog_FilesExist_Rename"));

			html.Append("</option>");

			// ADD: Option To Add Version
#pragma warning disable 612,618
			RenderAddVersionBehaviour(html, "ProgressDialog_FilesExist_AddVersion");
#pragma warning restore 612,618

			html.Append("</select></div>");

			message.Text += html.ToString();
		}

		/// <summary>
		/// Renders the "AddVersion" option if the target list has versioning enabled
		/// </summary>
		/// <param name="html">The output html stream being built</param>
		/// <param name="resxKey">The localized text resource key</param>
		private void RenderAddVersionBehaviour(StringBuilder html, string resxKey)
		{
			CopyMoveTransaction transaction = CopyMoveOperationManager.GetTransaction(Input.Id);
			// Add as new version is offered only when versions are not included, the operation is
			// Copy or Import, and the target list has versioning enabled.
			if (!transaction.IncludeVersions)
			{
				if (Input.Operation == CopyMoveOperation.Copy ||
					Input.Operation == CopyMoveOperation.Import)
				{
					SPSite targetSite = null;
					SPWeb targetWeb = null;
					try
					{
						targetSite = new SPSite(transaction.TargetUrl);
						targetWeb = targetSite.OpenWeb();
						SPFolder targetNode = targetWeb.GetFolder(new Uri(transaction.TargetUrl).PathAndQuery);
						SPList targetList = targetWeb.Lists.GetList(targetNode.ParentListId, true, false, false);
						if (targetList.EnableVersioning)
						{
							html.Append("<option value=\"add\">");
							html.Append(Resources.Get(resxKey));
							html.Append("</option>");
						}
					}
					finally
					{
						// The web is disposed before the site it was opened from.
						if (targetWeb != null)
						{
							targetWeb.Dispose();
						}
						if (targetSite != null)
						{
							targetSite.Dispose();
						}
					}
				}
			}
		}

		/// <summary>
		/// Renders a warning message indicating that one or more ContentType mappings are missing
		/// </summary>
		/// <param name="message">The warning message object to be rendered</param>
		private void RenderMissingContentTypeMapBehaviour(CopyMoveMessage message)
		{
			StringBuilder html = new StringBuilder();
			var lists = BuildAllAvailableContentTypesLists(message.Items);

			var choices = 0;
			foreach (var list in lists)
			{
				// choices ends below 2 only when no missing type has more than one candidate. In
				// that case the original warning text is kept.
				if (list.Count > 1)
				{
					choices = list.Count;
				}
			}

			if (choices < 2)
			{
				log.Debug("Keeping warning message - no choices for mapping content types");
				return;
			}

			log.Debug("Transforming warning message - found choices for mapping content types");

			var missingMappings = 0;
			// lists holds one entry per message item, in the same order, so lists[0] belongs to
			// Items[0].
			if (message.Items.Length == 1)
			{
				var items = lists[0];
				if (items.Count > 0)
				{
					// Singular format
					string id = message.Items[0].Id;
					string name = message.Items[0].Value;
					html.Append(Resources.Get("ProgressDialog_MissingContentType2_Template", name));
					html.Append(" ");
					RenderMissingContentTypeMapBehaviour(html, "MissingContentType_" + id, items);
					missingMappings++;
				}
			}
			else
			{
				// Plural format
				html.Append(Resources.Get("ProgressDialog_MissingContentTypes2_Template", message.Items.Length));
				html.Append(Resources.Get("ProgressDialog_MissingContentTypes"));
				html.Append("<table class=\"contenttype-mapping\" cellpadding=0 cellspacing=0>");
				for (int i = 0; i < message.Items.Length; i++)
				{
					var items = lists[i];
					if (items.Count > 0)
					{
						string id = message.Items[i].Id;
						string name = message.Items[i].Value;
						html.Append("<tr><td class=\"brirerel-label\">");
						html.Append(name);
						html.Append("</td><td>:</td><td>");
						RenderMissingContentTypeMapBehaviour(html, "MissingContentType_" + id, items);
						html.Append("</td></tr>");

						missingMappings++;
					}
				}
				html.Append("</table>");
			}

			// Text is replaced only when at least one select was rendered. Otherwise the original
			// warning stays.
			if (missingMappings > 0)
			{
				message.Text = html.ToString();
			}
		}

		/// <summary>
		/// Renders a combo box for choosing the content type a missing content type is mapped to
		/// </summary>
		/// <param name="html">The output html stream being built</param>
		/// <param name="name">The HTML form element name</param>
		/// <param name="items">The items to display in the combo box</param>
		private void RenderMissingContentTypeMapBehaviour(StringBuilder html, string name, ListItemCollection items)
		{
			html.Append("<select name=\"").Append(name).Append("\" style=\"margin:2px;vertical-align:middle\">");

			if (items.Count > 0)
			{
				foreach (ListItem item in items)
				{
					html.Append("<option value=\"");
					html.Append(item.Value);
					if (item.Selected)
					{
						html.Append("\" selected>");
					}
					else
					{
						html.Append("\">");
					}

					html.Append(item.Text);
					html.Append("</option>");
				}
			}
			else
			{
				// With no candidates, a single default option posts an empty value, giving a
				// mapping of the form "id:".
				html.Append("<option value=\"\" selected>");
				html.Append(Resources.Get("ProgressDialog_MissingContentType_Default"));
				html.Append("</option>");
			}

			html.Append("</select>");
		}

		/// <summary>
		/// Creates a list of available ContentTypes to which each of the message data items could be mapped.
		/// </summary>
		/// <param name="messageData">The missing content types.</param>
		/// <returns>A list of possible ContentTypes for each data object.</returns>
		private ListItemCollection[] BuildAllAvailableContentTypesLists(CopyMoveMessageData[] messageData)
		{
			var lists = new List<ListItemCollection>();

			string missingDocumentName, missingFolderName, missingItemName;

			var transaction = CopyMoveOperationManager.GetTransaction(Input.Id);
			using (var targetSite = new SPSite(transaction.TargetUrl))
			{
				using (var targetWeb = targetSite.OpenWeb())
				{
					var targetFolder = targetWeb.GetFolder(new Uri(transaction.TargetUrl).PathAndQuery);

					var targetList = targetWeb.Lists.GetList(targetFolder.ParentListId, true, false, true);

					var allowedContentTypeIds = targetFolder.GetAllowedContentTypes();

					IList<SPContentTypeId> visibleContentTypeIds = null;
					// The visibility filter is used only when the folder has no allowed content
					// type restriction. If the root folder's content type order is also empty, no
					// visibility filter applies.
					if (allowedContentTypeIds == null || allowedContentTypeIds.Count == 0)
					{
						var visibleContentTypes = targetList.RootFolder.UniqueContentTypeOrder;
						if (visibleContentTypes != null && visibleContentTypes.Count > 0)
						{
							visibleContentTypeIds = new List<SPContentTypeId>();
							foreach (var visibleContentType in targetList.RootFolder.UniqueContentTypeOrder)
							{
								visibleContentTypeIds.Add(visibleContentType.Id);
							}
						}
					}

					// Built-in ids as strings, used as prefixes to tell the document, folder and
					// item families apart.
					missingDocumentName = SPBuiltInContentTypeId.Document.ToString();
					missingFolderName = SPBuiltInContentTypeId.Folder.ToString();
					missingItemName = SPBuiltInContentTypeId.Item.ToString();

					foreach (var data in messageData)
					{
						var missingContentTypeId = data.Id;
						var missingContentTypeName = data.Value;

						this.log.Debug("Finding possible mappings for the missing content type [{0}:{1}]", missingContentTypeName, missingContentTypeId);

						// This holds the id of the best-matching target type, not a length. The
						// strict > below keeps the first target with the longest prefix.
						var bestIdMatchLength = string.Empty;
						var bestMatchLength = 0;
						var items = new List<ListItem>();

						foreach (SPContentType targetContentType in targetList.ContentTypes)
						{
							// Ignore anything without a name
							if (!string.IsNullOrEmpty(targetContentType.Name))
							{
								// Ignore Folder content types in libraries with EnableFolderCreation false
								if (targetList.EnableFolderCreation || targetContentType.Parent.Id != SPBuiltInContentTypeId.Folder)
								{
									// Ignore content types when they are not allowed in a document set.
									if (allowedContentTypeIds != null &&
										!allowedContentTypeIds.Contains(targetContentType.Parent.Id) &&
										!allowedContentTypeIds.Contains(targetContentType.Id))
									{
										this.log.Debug("Skipping content type [{0}:{1}] not allowed in the document set '{2}'",
											targetContentType.Name, targetContentType.Id, targetFolder.ServerRelativeUrl);
									}
									else if (visibleContentTypeIds != null && !visibleContentTypeIds.Contains(targetContentType.Id))
									{
										this.log.Debug("Skipping invisible content type [{0}:{1}]", targetContentType.Name, targetContentType.Id);
									}
									else
									{
										// Limit mappings applicable to one of the three built-in content types:
										// make sure a document content type can't match a folder or an item, and so on.
										var targetContentTypeId = targetContentType.Id.ToString();

										// A missing type in the document, folder or item family
										// may only map to a target in the same family.
										if (missingContentTypeId.StartsWith(missingDocumentName) &&
											!targetContentTypeId.StartsWith(missingDocumentName))
										{
											this.log.Debug("Skipping content type [{0}:{1}] because it is not a document content type",
												targetContentType.Name, targetContentType.Id);
										}
										else if (missingContentTypeId.StartsWith(missingFolderName) &&
												!targetContentTypeId.StartsWith(missingFolderName))
										{
											this.log.Debug("Skipping content type [{0}:{1}] because it is not a folder content type",
												targetContentType.Name, targetContentType.Id);
										}
										else if (missingContentTypeId.StartsWith(missingItemName) &&
												!targetContentTypeId.StartsWith(missingItemName))
										{
											this.log.Debug("Skipping content type [{0}:{1}] because it is not an item content type",
												targetContentType.Name, targetContentType.Id);
										}
										else
										{
											// Make the best match possible:
											// 1. Compare the Id of the Missing ContentType with the Id of the target ContentTypes
											// 2. The longest common prefix is the best Id match
											// Note: Match the ContentType Id NOT THE NAMES!
											int matchIndex = 0;
											// Counts the shared leading characters. For example,
											// "0x010100A1" and "0x010100B2" share 8, while
											// "0x010100A1" and "0x0101" share 6.
											for (; matchIndex < missingContentTypeId.Length && matchIndex < targetContentTypeId.Length; matchIndex++)
											{
												if (missingContentTypeId[matchIndex] != targetContentTypeId[matchIndex])
												{
													break;
												}
											}
											if (matchIndex > bestMatchLength)
											{
												bestMatchLength = matchIndex;
												bestIdMatchLength = targetContentTypeId;
											}

											var item = new ListItem(targetContentType.Name, targetContentType.Id.ToString());
											items.Add(item);
										}
									}
								}
							}
						}

						// Preselect the first item with the longest Id match starting at index 0 (document,folder,item)
						foreach (ListItem item in items)
						{
							// Only the first item whose value equals the best id is preselected.
							// No item is preselected when no candidate shares a leading character.
							if (item.Value.Equals(bestIdMatchLength))
							{
								item.Selected = true;
								break;
							}
						}

						// Sort the items so the options appear in a more useful order.
						items.Sort((x, y) => string.Compare(x.Text, y.Text));

						var list = new ListItemCollection();
						list.AddRange(items.ToArray());
						lists.Add(list);
					}
				}
			}

			return lists.ToArray();
		}

		/// <summary>
		/// Renders an optional summary followed by the given messages
		/// </summary>
		/// <param name="template">The summary text, if any</param>
		/// <param name="messages">The messages to be rendered</param>
		/// <returns>The rendered html</returns>
		private string RenderErrors(string template, CopyMoveMessage[] messages)
		{
			StringBuilder html = new StringBuilder();

			if (!string.IsNullOrEmpty(template))
			{
				html.Append("<p>");
				html.Append(template);
				html.Append("</p>");
			}

			// A single message renders as a paragraph. Any other count, including zero, renders as
			// an ordered list.
			if (messages.Length == 1)
			{
				html.Append("<p>");
				RenderErrorText(html, messages[0]);
				html.Append("</p>");
			}
			else
			{
				html.Append("<ol>");
				foreach (var message in messages)
				{
					html.Append("<li>");
					RenderErrorText(html, message);
					html.Append("</li>");
				}
				html.Append("</ol>");
			}

			return html.ToString();
		}

		/// <summary>
		/// Renders the text of a single message, hiding unexpected error details unless configured otherwise
		/// </summary>
		/// <param name="html">The output html stream being built</param>
		/// <param name="message">The message to be rendered</param>
		private void RenderErrorText(StringBuilder html, CopyMoveMessage message)
		{
			// For unexpected errors (id 2), details appear only when ReportDetailedErrors is set
			// and exception text is present. Abort exceptions fall back to the message Text.
			if (message.Id != UnexpectedErrorId)
			{
				html.Append(message.Text);
			}
			else if (!Settings.ReportDetailedErrors)
			{
				html.Append(Resources.Get("Error_Unexpected"));
			}
			else if (!string.IsNullOrEmpty(message.Exception) &&
				!message.Exception.StartsWith("AldaTec.CopyMove.CopyMoveAbortException"))
			{
				html.Append(message.Exception);
			}
			else
			{
				html.Append(message.Text);
			}
		}

		#endregion

        #region Warning Messages

        /// <summary>
        /// Renders success of a transaction
        /// </summary>
        /// <param name="message">The client UI message</param>
        private void RenderMessage(string message)
		{
			// The key is built from the operation name. For example, Copy gives
			// "ProgressDialog_MessageLabel_CopyCompleted".
			string key = string.Format("ProgressDialog_MessageLabel_{0}Completed", Input.Operation);
			string text = Resources.Get(key);
			SetSuccessStatus(text);

			Message.Text = message;

			// Finish UI
			DialogMaster.CancelButton.Visible = false;
			CloseButton.Visible = true;
			ContinueButton.Visible = false;
			RenderTargetButton();
		}

		/// <summary>
		/// Renders warning information to the client UI
		/// </summary>
		/// <param name="message">The client UI message</param>
        /// <param name="messageIsWarning">Whether the message warrants a warning prompt for the user</param>
		/// <param name="count">Error count</param>
		private void RenderWarning(string message, bool messageIsWarning, int count)
		{
			SetWarningStatus(null, count);

			Message.Text = message;

			// true leaves the operation open, with Continue and Cancel. false shows the finished
			// UI with Close and the target button.
			if (messageIsWarning)
			{
				// UNFINISHED UI
				DialogMaster.CancelButton.Visible = true;
				ContinueButton.Visible = true;
				TargetButton.Visible = false;
				CloseButton.Visible = false;
			}
			else
			{
				// FINISHED UI
				DialogMaster.CancelButton.Visible = false;
				ContinueButton.Visible = false;
				CloseButton.Visible = true;
				RenderTargetButton();
			}
		}

		/// <summary>
		/// Renders error information to the client UI
		/// </summary>
		/// <param name="message">The client UI message</param>
		/// <param name="count">Error count</param>
		private void RenderError(string message, int count)
		{
			SetErrorStatus(null, count);

			Message.Text = message;

			if (ContinueButton != null)
			{
				ContinueButton.Visible = false;
			}
			if (TargetButton != null)
			{
				TargetButton.Visible = false;
			}
			CloseButton.Visible = true;
			DialogMaster.CancelButton.Visible = false;
		}

		#endregion
	}
}
