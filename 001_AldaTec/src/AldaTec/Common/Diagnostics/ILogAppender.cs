namespace AldaTec.Diagnostics
{
	/// <summary>
	/// Classes responsible for appending <see cref="LogEntry"/> instances to a target sink.
	/// </summary>
	public interface ILogAppender
	{
		/// <summary>
		/// Gets the name of the appender.
		/// </summary>
		string Name {
			// This name is the key that ILogConfiguration.SetLogLevel uses to find the appender.
			get;
		}
		/// <summary>
		/// Gets/sets the minimum level or log priority for this appender.
		/// </summary>
		LogLevel MinLevel {
			get;
			// MinLevel and MaxLevel form a range over LogLevel, which is ordered from Debug 0 up
			// to Disabled 5.
			set;
		}
		/// <summary>
		/// Gets/sets the maximum level or log priority for this appender.
		/// </summary>
		LogLevel MaxLevel {
			get;
			set;
		}
		/// <summary>
		/// Appends the log entry to the target sink.
		/// </summary>
		/// <param name="entry">The <see cref="LogEntry"/> to append.</param>
		void Append(LogEntry entry);
		/// <summary>
		/// Appends a list of log entries to the target sink.
		/// </summary>
		/// <param name="entries">The list of <see cref="LogEntry"/> instances to append.</param>
		void Append(LogEntryList entries);
	}
}
