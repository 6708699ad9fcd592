using System.Diagnostics;

namespace AldaTec.Diagnostics
{
	/// <summary>
	/// An appender that appends to trace output.
	/// </summary>
	public class TraceAppender : LogAppenderBase
	{
		/// <summary>Initializes an instance of this class.</summary>
		public TraceAppender(string name) : base(name)
		{
		}
		/// <summary>Initializes an instance of this class.</summary>
		public TraceAppender(string name, ILogFormatter formatter) : base(name, formatter)
		{
		}

		/// <summary>Appends an entry.</summary>
		public override void Append(LogEntry entry)
		{
			string output = this.Formatter.Format(entry);

			// This method does no MinLevel check of its own, so every entry handed in is written.
			// Debug shares the information channel with Info, Fatal shares the error channel with
			// Error, and any other level writes nothing.
			switch (entry.Level)
			{
				case LogLevel.Debug:
				case LogLevel.Info:
					Trace.TraceInformation(output);
					break;
				case LogLevel.Warn:
					Trace.TraceWarning(output);
					break;
				case LogLevel.Error:
				case LogLevel.Fatal:
					Trace.TraceError(output);
					break;
			}
		}
	}

}
