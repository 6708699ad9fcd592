/*
 * A serializable log record whose timestamp is fixed to local time when it is created; every other
 * field is set through properties, and LogEntryList is the plain list BufferedLogAppender uses to
 * pass entries in batches.
 */
using System;
using System.Collections.Generic;

namespace AldaTec.Diagnostics
{
	[Serializable()]
    public sealed class LogEntry
    {
        private DateTime timestamp;
        /// <summary>
        /// Left at the LogLevel zero value when the parameterless constructor is used.
        /// </summary>
        private LogLevel level;
        private string category;
        private string message;
        private string process;
        private string thread;
        private string user;

        
        public LogEntry()
        {
            this.timestamp = DateTime.Now;
        }


        public LogEntry(LogLevel level)
        {
            this.timestamp = DateTime.Now;
            this.level = level;
        }


        /// <summary>
        /// Read-only; set from DateTime.Now in either constructor.
        /// </summary>
        public DateTime Timestamp
        {
            get
            {
                return this.timestamp;
            }
        }


        public LogLevel Level
        {
            get
            {
                return this.level;
            }

            set
            {
                this.level = value;
            }
        }


        public string Process
        {
            get
            {
                return this.process;
            }

            set
            {
                this.process = value;
            }
        }


        public string Thread
        {
            get
            {
                return this.thread;
            }

            set
            {
                this.thread = value;
            }
        }


        public string User
        {
            get
            {
                return this.user;
            }

            set
            {
                this.user = value;
            }
        }


        public string Category
        {
            get
            {
                return this.category;
            }

            set
            {
                this.category = value;
            }
        }


        public string Message
        {
            get
            {
                return this.message;
            }

            set
            {
                this.message = value;
            }
        }
		
        /// <summary>
        /// Estimate of 25 plus two bytes per character of Category and Message: 'Db' and 'Hello'
        /// give 25 + 4 + 10 = 39. Process, Thread and User are not counted, and a null Category or
        /// Message throws NullReferenceException.
        /// </summary>
        public int SerializedSize
        {
            get
            {
				int size = 25;
             	
				size += this.category.Length * sizeof(char);
				size += this.message.Length * sizeof(char);
				
				return size;
            }
        }





    }





	/// <summary>
	/// Adds nothing to List&lt;LogEntry&gt;; it is the type ILogAppender.Append takes for batches.
	/// </summary>
	public class LogEntryList : List<LogEntry>
	{
	}


}
