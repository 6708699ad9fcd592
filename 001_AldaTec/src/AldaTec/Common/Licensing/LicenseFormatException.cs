using System;

namespace AldaTec.Licensing
{
	/// <summary>
	/// Indicates that a license text is not in the license format.
	/// </summary>
	public class LicenseFormatException : LicenseException
	{
		/// <summary>
		/// Initializes an exception with the given message.
		/// </summary>
		/// <param name="message">The exception's message.</param>
		public LicenseFormatException(string message) : base(message)
		{
		}

		/// <summary>
		/// Initializes an exception with the given message and the exception that caused it.
		/// </summary>
		/// <param name="message">The exception's message.</param>
		/// <param name="innerException">The exception that caused this one.</param>
		public LicenseFormatException(string message, Exception innerException) : base(message, innerException)
		{
		}
	}
}
