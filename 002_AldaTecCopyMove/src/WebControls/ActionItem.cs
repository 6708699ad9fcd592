using System;
using System.Web;
using Microsoft.SharePoint;
using AldaTec.Platform;

namespace AldaTec.CopyMove.WebControls
{
    /// <summary>
    /// Base of the CopyMove menu items: each item adds its menu entry for the list and folder of
    /// the current request, unless the list has switched its operation off. The operation is
    /// named by the class (MoveActionItem: Move).
    /// </summary>
    public abstract class ActionItem : MenuControl
    {
        protected ActionItem()
        {
            this.Init += ActionItem.ControlInit;
        }

        private static void ControlInit(object sender, EventArgs e)
        {
            if (!CopyMoveApplication.IsInitialized)
            {
                CopyMoveApplication.Initialize();
            }
        }

        protected override void CreateChildControls()
        {
            SPContext context = SPContext.Current;
            if (context == null || context.List == null)
            {
                return;
            }

            var operation = (CopyMoveOperation)Enum.Parse(typeof(CopyMoveOperation), this.GetType().Name.Replace("ActionItem", string.Empty));
            if (ActionItem.RestrictToList(context.List, operation) == CopyMoveOperation.None)
            {
                return;
            }

            this.CreateChildControls(context.Web, context.List, ActionItem.GetFolder(context.Web));
        }

        protected abstract void CreateChildControls(SPWeb web, SPList list, SPFolder folder);

        /// <summary>
        /// The menu entry's description for the kind of list, e.g.
        /// "CustomAction_DocumentLibrary_Move_Description".
        /// </summary>
        protected static string GetDescription(SPList list, string action)
        {
            return Resources.Get(string.Format("CustomAction_{0}_{1}_Description", list.BaseType, action));
        }

        /// <summary>
        /// The operations left once the list's own choice of enabled actions is applied; a list
        /// that does not override them leaves the operations as they are.
        /// </summary>
        internal static CopyMoveOperation RestrictToList(SPList list, CopyMoveOperation operations)
        {
            if (list == null)
            {
                return operations;
            }

            var configuration = CopyMoveListConfiguration.Load(list);
            if (configuration != null && true.Equals(configuration.OverrideEnabledActions) && configuration.EnabledActions.HasValue)
            {
                operations &= configuration.EnabledActions.Value;
            }

            return operations;
        }

        /// <summary>
        /// The folder opened in the list view (its RootFolder), when it is a folder of this web
        /// with an item of its own; otherwise null, and the list's permissions apply.
        /// </summary>
        private static SPFolder GetFolder(SPWeb web)
        {
            string rootFolder = new BRIRERELUrl(HttpContext.Current.Request.RawUrl)["RootFolder"];
            if (string.IsNullOrEmpty(rootFolder) || !rootFolder.StartsWith(web.ServerRelativeUrl, StringComparison.OrdinalIgnoreCase))
            {
                return null;
            }

            SPFolder folder = web.GetFolder(rootFolder);
            return folder.Exists && folder.Item != null ? folder : null;
        }
    }
}
