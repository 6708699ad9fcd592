using System;

namespace AldaTec.Licensing
{
	/// <summary>
	/// Indicates that a license key text is not in the license key format.
	/// </summary>
	public class LicenseKeyFormatException : LicenseFormatException
	{
		/// <summary>
		/// Initializes an exception with the given message.
		/// </summary>
		/// <param name="message">The exception's message.</param>
		public LicenseKeyFormatException(string message) : base(message)
		{
		}

		/// <summary>
		/// Initializes an exception with the given message and the exception that caused it.
		/// </summary>
		/// <param name="message">The exception's message.</param>
		/// <param name="innerException">The exception that caused this one.</param>
		public LicenseKeyFormatException(string message, Exception innerException) : base(message, innerException)
		{
		}
	}
}
