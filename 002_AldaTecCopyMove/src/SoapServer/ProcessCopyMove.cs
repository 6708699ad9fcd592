using System;
using System.Globalization;
using System.Threading;
using Microsoft.SharePoint;

namespace AldaTec.CopyMove.SoapServer
{
    /// <summary>
    /// A copy or move of the SOAP service on its own thread: the job is kept in the application
    /// cache under its transaction id while it runs, so GetStatus can read its progress.
    /// </summary>
    internal class ProcessCopyMove
    {
        private readonly string transactionId;
        private readonly Guid siteId;
        private readonly string userLoginName;
        private readonly CultureInfo culture;
        private readonly ItemProcessor itemProcessor;

        internal ProcessCopyMove(string transactionId, SPContext webContext, string userLoginName, CultureInfo culture, ItemProcessor itemProcessor)
        {
            this.transactionId = transactionId;
            this.siteId = webContext.Site.ID;
            this.userLoginName = userLoginName;
            this.culture = culture;
            this.itemProcessor = itemProcessor;
        }

        internal string TransactionId
        {
            get { return this.transactionId; }
        }

        internal ItemProcessor ItemProcessor
        {
            get { return this.itemProcessor; }
        }

        /// <summary>
        /// Runs the job in the culture of the web it was started from, with the settings of its
        /// site collection.
        /// </summary>
        internal void Execute()
        {
            Thread.CurrentThread.CurrentCulture = this.culture;
            Thread.CurrentThread.CurrentUICulture = this.culture;

            try
            {
                using (SPSite site = new SPSite(this.siteId))
                {
                    this.itemProcessor.Process(CopyMoveSettings.Load(site), this.userLoginName);
                }
            }
            catch (Exception e)
            {
                // The job's thread ends here; the service returns the failure as an error of the
                // result.
                CopyMoveException copyMoveException = e as CopyMoveException;
                this.itemProcessor.ErrorList.Add(new CopyMoveMessage(copyMoveException != null ? copyMoveException.ErrorCode : 2, e.Message, e, null));
            }
        }
    }
}
