namespace AldaTec.CopyMove.WebPages
{
    /// <summary>
    /// A legacy job as the pages keep it in the application cache under its id: what the user
    /// entered and the log of its run.
    /// </summary>
    internal sealed class ExecutionContext
    {
        internal readonly UserInput userInput;
        internal readonly OperationInfo operationInfo;
        private readonly LogFile logFile;

        internal ExecutionContext(UserInput userInput, LogFile logFile)
        {
            this.userInput = userInput;
            this.logFile = logFile;
            this.operationInfo = logFile.OperationInfo;
            // The version option is the only content choice the Run page does not set itself.
            this.operationInfo.IncludeVersions = userInput.IncludeVersions;
        }

        internal LogFile LogFile
        {
            get { return this.logFile; }
        }
    }
}
