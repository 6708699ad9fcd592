using System;
using System.Runtime;

namespace AldaTec.Diagnostics
{
	/// <summary>
	/// Configuration of the logging objects.
	/// </summary>
	public interface ILogConfiguration
	{
		/// <summary>
		/// Indicates that the configuration has finished initialization.
		/// </summary>
		void Initialize();
		/// <summary>
		/// Configuration is responsible for resolving loggers on behalf of other methods (Log.GetLogger(String)...).
		/// </summary>
		/// <param name="name">The name of the logger.</param>
		ILog GetLogger(string name);
		/// <summary>
		/// Sets the minimum and maximum log level for a specific appender.
		/// </summary>
		/// <param name="appenderName">The name of the appender to configure.</param>
		/// <param name="min">The minimum log level.</param>
		/// <param name="max">The maximum log level.</param>
		void SetLogLevel(string appenderName, LogLevel min, LogLevel max);
	}
}
