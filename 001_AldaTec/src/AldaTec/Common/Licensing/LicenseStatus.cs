namespace AldaTec.Licensing
{
	/// <summary>
	/// Describes the possible status of a given license.
	/// </summary>
	public enum LicenseStatus
	{
		/// <summary>
		/// This status should be updated on the license status before publicizing it.
		/// </summary>
		Undefined = 0,
		/// <summary>
		/// Bit-mask for all the possible error statuses.
		/// </summary>
		AllErrorsMask = 0x3fe,
		/// <summary>
		/// Bit-mask for all the possible warning statuses.
		/// </summary>
		AllWarningsMask = 0x3c00,
		/// <summary>
		/// The license has been properly validated.
		/// </summary>
		Ok = 0x1,
		/// <summary>
		/// The license could not be loaded or is invalid.
		/// </summary>
		InvalidLicenseError = 0x2,
		/// <summary>
		/// The license has expired.
		/// </summary>
		LicenseExpiredError = 0x4,
		/// <summary>
		/// The current product is not supported by this license.
		/// </summary>
		ProductNotSupportedError = 0x8,
		/// <summary>
		/// The given product version is not supported by this license.
		/// </summary>
		ProductVersionNotSupportedError = 0x8,
		/// <summary>
		/// This license cannot be used on this number of servers (lesser server count than currently running).
		/// </summary>
		ServerCountExceededError = 0x20,
		/// <summary>
		/// This license cannot be used on this number of clients (lesser client count than currently running).
		/// </summary>
		ClientCountExceededError = 0x40,
		/// <summary>
		/// The license will expire in the next seven days.
		/// </summary>
		LicenseExpirationImminentWarning = 0x400,
		/// <summary>
		/// The upgrade expiration for the given version will happen in the next seven days.
		/// </summary>
		UpgradeExpirationImminentWarning = 0x800,
		/// <summary>
		/// The upgrade expiration for the given version as expired and the license has be downgraded for that version.
		/// </summary>
		UpgradeExpiredWarning = 0x1000,
		/// <summary>
		/// Any of the error statuses: the license cannot be used.
		/// </summary>
		CatastrophicError = AllErrorsMask,
		/// <summary>
		/// Any of the warning statuses.
		/// </summary>
		Warning = AllWarningsMask,
		/// <summary>
		/// The license could not be loaded or its signature did not verify.
		/// </summary>
		SignatureError = InvalidLicenseError,
		/// <summary>
		/// The license could not be loaded or is invalid.
		/// </summary>
		LicenseInvalid = InvalidLicenseError,
		/// <summary>
		/// The license has expired.
		/// </summary>
		LicenseExpired = LicenseExpiredError,
		/// <summary>
		/// The license will expire soon.
		/// </summary>
		ExpirationImminentWarning = LicenseExpirationImminentWarning,
		/// <summary>
		/// The upgrade expiration for the given version will happen soon.
		/// </summary>
		VersionUpdateExpirationImminentWarning = UpgradeExpirationImminentWarning,
		/// <summary>
		/// The upgrade expiration for the given version has passed.
		/// </summary>
		VersionUpdateExpiredWarning = UpgradeExpiredWarning,
		/// <summary>
		/// The license has been properly validated and no error was found.
		/// </summary>
		Valid = Ok,
		/// <summary>
		/// Any error status, for which the validation error page is shown instead of the page.
		/// </summary>
		ShowValidationErrorPage = AllErrorsMask
	}

}
