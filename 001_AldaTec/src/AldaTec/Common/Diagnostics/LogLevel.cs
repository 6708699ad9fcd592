namespace AldaTec.Diagnostics
{
	/// <summary>
	/// Describes the available levels for logging.
	/// </summary>
	public enum LogLevel
	{
		/// <summary>
		/// The debug level.
		/// </summary>
		Debug = 0,
		/// <summary>
		/// The information level.
		/// </summary>
		Info = 1,
		/// <summary>
		/// The warn level.
		/// </summary>
		Warn = 2,
		/// <summary>
		/// The error level.
		/// </summary>
		Error = 3,
		/// <summary>
		/// The fatal level.
		/// </summary>
		Fatal = 4,
		/// <summary>
		/// No logging level.
		/// </summary>
		Disabled = 5
	}
}
