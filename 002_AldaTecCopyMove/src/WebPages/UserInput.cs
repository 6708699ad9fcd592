using System;
using System.Collections.Generic;
using System.Web;
using Microsoft.SharePoint;
using AldaTec.CopyMove.Configuration;

namespace AldaTec.CopyMove.WebPages
{
    /// <summary>
    /// What the user entered on the Copy or Move page, read from the request that page posts to
    /// Run.aspx?Operation=: the hidden fields SourceUrl and ReturnToSourceUrl that the page
    /// registers, the destination (TargetUrl) and the selected items (SelectedItems, '|'
    /// separated) that its markup carries, the option boxes and the completion choice.
    /// </summary>
    internal sealed class UserInput
    {
        private static readonly char[] ItemSeparator = new char[] { '|' };

        private readonly CopyMoveOperation operation;
        private readonly SPList sourceListInfo;
        private readonly IList<string> selectedItems;
        private readonly string selectedItemSource;
        private readonly string selectedItemTarget;
        private readonly string returnUrl;
        private readonly string completionOption;
        private readonly bool includeVersions;
        private readonly bool recycleBin;

        internal UserInput(HttpRequest request)
        {
            // Only the operations the pages offer start a job; anything else is no operation.
            string operationText = request.QueryString["Operation"];
            CopyMoveOperation value;
            if (!string.IsNullOrEmpty(operationText) && Enum.TryParse(operationText, true, out value) &&
                (value == CopyMoveOperation.Copy || value == CopyMoveOperation.Move))
            {
                this.operation = value;
            }
            else
            {
                this.operation = CopyMoveOperation.None;
            }

            this.selectedItemSource = request.Form["SourceUrl"];
            this.selectedItemTarget = request.Form["TargetUrl"];
            this.returnUrl = request.Form["ReturnToSourceUrl"];
            this.completionOption = request.Form["CompletionOption"];

            // With no item chosen on the page, the job takes every item of the source folder.
            string items = request.Form["SelectedItems"];
            this.selectedItems = new List<string>();
            if (!string.IsNullOrEmpty(items))
            {
                this.selectedItems = new List<string>(items.Split(ItemSeparator, StringSplitOptions.RemoveEmptyEntries));
            }
            if (this.selectedItems.Count == 0)
            {
                this.selectedItems.Add("*");
            }

            // The check boxes post under their full control name; a checked box posts a value.
            foreach (string key in request.Form.AllKeys)
            {
                if (key != null && key.EndsWith("includeVersionsCheckBox", StringComparison.Ordinal))
                {
                    this.includeVersions = true;
                }
            }

            this.sourceListInfo = FindSourceList(this.selectedItemSource);

            // The pages offer no recycle bin choice: the farm setting decides.
            GlobalSettings settings = null;
            SPSecurity.RunWithElevatedPrivileges(delegate
            {
                settings = GlobalSettings.Load();
            });
            this.recycleBin = settings.UseRecycleBin;
        }

        internal CopyMoveOperation Operation
        {
            get { return this.operation; }
        }

        /// <summary>
        /// The list that holds the source folder; null when the posted folder is no list folder of
        /// the current web.
        /// </summary>
        internal SPList SourceListInfo
        {
            get { return this.sourceListInfo; }
        }

        internal IList<string> SelectedItems
        {
            get { return this.selectedItems; }
        }

        internal string SelectedItemSource
        {
            get { return this.selectedItemSource; }
        }

        internal string SelectedItemTarget
        {
            get { return this.selectedItemTarget; }
        }

        internal string ReturnUrl
        {
            get { return this.returnUrl; }
        }

        internal string CompletionOption
        {
            get { return this.completionOption; }
        }

        internal bool IncludeVersions
        {
            get { return this.includeVersions; }
        }

        internal bool RecycleBin
        {
            get { return this.recycleBin; }
        }

        private static SPList FindSourceList(string sourceUrl)
        {
            Uri uri;
            SPContext context = SPContext.Current;
            if (context == null || string.IsNullOrEmpty(sourceUrl) || !Uri.TryCreate(sourceUrl, UriKind.Absolute, out uri))
            {
                return null;
            }

            SPWeb web = context.Web;
            SPFolder folder = web.GetFolder(Uri.UnescapeDataString(uri.AbsolutePath));
            if (folder == null || !folder.Exists || folder.ParentListId == Guid.Empty)
            {
                return null;
            }
            return web.Lists[folder.ParentListId];
        }
    }
}
