using System;
using AldaTec.CopyMove;
using AldaTec.CopyMove.ApplicationPages;
using AldaTec.Host;

namespace AldaTec.Tests.CopyMoveUI
{
    /// <summary>
    /// The host's ASP.NET application with a door for the tests into its AppDomain: there it stores
    /// a copy transaction in the dialogs' transaction store, as the dialog before NewFileDialog does.
    /// </summary>
    public class NewFileAppHost : AppHost
    {
        public string StoreCopy(string sourceUrl, string targetUrl)
        {
            CopyMoveItemTransaction transaction = new CopyMoveItemTransaction(Guid.NewGuid().ToString("N"));
            transaction.SourceUrl = sourceUrl;
            transaction.TargetUrl = targetUrl;
            CopyMoveOperationManager.SetTransaction(transaction, CopyMoveOperation.Copy, false);
            return transaction.Id;
        }
    }
}
