namespace AldaTec.Diagnostics
{
    /// <summary>
    /// Represents all standard logging levels, emitted by the solution's logging framework.
    /// </summary>
    public enum LogLevel
    {
        /// <summary>
        /// Debugging level for the development and maintenance only.
        /// </summary>
        Debug = 1 << 0,

        /// <summary>
        /// Informational logging level indicating that some processing has started or has finished.
        /// </summary>
        Info = 1 << 1,

        /// <summary>
        /// Warnings correspond to the situations when the code might be recoverable from the error, but some
        /// intermediate action has to be taken, and the error should be reported somewhere apart from
        /// just logging it.
        /// </summary>
        Warn = 1 << 2,

        /// <summary>
        /// Actual error that usually leads to the failure of the operation either in part or fully.
        /// </summary>
        Error = 1 << 3,

        /// <summary>
        /// The fatal type of error in the sense that it could not be recovered in any fashion, and
        /// execution has no other choice but forced interruption.
        /// </summary>
        Fatal = 1 << 4
    }
}
