using System.Security.Cryptography;

namespace AldaTec.Licensing
{
	/// <summary>
	/// Indicates that the cryptographic provider failed while a license key was made, or a license
	/// was signed or verified.
	/// </summary>
	public class LicenseCryptographicException : LicenseException
	{
		/// <summary>
		/// Initializes an exception from the provider's exception.
		/// </summary>
		/// <param name="innerException">The exception of the cryptographic provider.</param>
		public LicenseCryptographicException(CryptographicException innerException)
			: base(innerException.Message, innerException)
		{
		}
	}
}
