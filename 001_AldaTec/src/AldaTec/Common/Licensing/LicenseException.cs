using System;

namespace AldaTec.Licensing
{
	/// <summary>
	/// Indicates that a license could not be read, verified or accepted.
	/// </summary>
	public class LicenseException : ApplicationException
	{
		/// <summary>
		/// Initializes an exception with the given message.
		/// </summary>
		/// <param name="message">The exception's message.</param>
		public LicenseException(string message) : base(message)
		{
		}

		/// <summary>
		/// Initializes an exception with the given message and the exception that caused it.
		/// </summary>
		/// <param name="message">The exception's message.</param>
		/// <param name="innerException">The exception that caused this one.</param>
		public LicenseException(string message, Exception innerException) : base(message, innerException)
		{
		}
	}
}
