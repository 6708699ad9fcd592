namespace AldaTec.Diagnostics
{
	/// <summary>
	/// Classes responsible for formatting <see cref="LogEntry"/> instances.
	/// </summary>
	public interface ILogFormatter
	{
		/// <summary>
		/// Formats the specified log entry.
		/// </summary>
		/// <param name="entry">The <see cref="LogEntry"/>  to format.</param>
		/// <returns>The formatted string.</returns>
		string Format(LogEntry entry);
	}
}
