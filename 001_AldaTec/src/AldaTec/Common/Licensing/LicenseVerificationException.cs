namespace AldaTec.Licensing
{
	/// <summary>
	/// Indicates that the signature of a license does not verify against the license key.
	/// </summary>
	public class LicenseVerificationException : LicenseException
	{
		/// <summary>
		/// Initializes an exception with the given message.
		/// </summary>
		/// <param name="message">The exception's message.</param>
		public LicenseVerificationException(string message) : base(message)
		{
		}
	}
}
