using System.Collections.Generic;

namespace AldaTec.Diagnostics
{
    /// <summary>
    /// A collection of log appenders.
    /// </summary>
    public class LogAppenderList : List<ILogAppender>
    {
        /// <summary>
        /// Initializes an empty collection.
        /// </summary>
        public LogAppenderList()
            : base()
        {
        }
    }
}
