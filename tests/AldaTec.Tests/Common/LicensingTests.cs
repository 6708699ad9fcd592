using System;
using AldaTec.Licensing;
using Xunit;

namespace AldaTec.Tests.Common
{
    /// <summary>
    /// The licence primitives refuse what they must. No licence key and no licence is made here.
    /// </summary>
    public class LicensingTests
    {
        /// <summary>A licence object as a product defines it; it starts unsigned.</summary>
        private class ProductLicense : ApplicationLicense
        {
        }

        [Fact]
        public void ImportRefusesTextInWrongFormat()
        {
            var license = new ProductLicense();
            var e = Assert.Throws<LicenseFormatException>(() => license.Import(null, "Customer: Someone\r\nnot a license"));
            Assert.Equal("The license is not in the license format.", e.Message);
            Assert.Throws<LicenseFormatException>(() => license.Import(null, "D0JSSVJFUkVMTGljZW5z!!!"));
            Assert.False(license.IsValid);
            Assert.Throws<LicenseKeyFormatException>(() => new LicenseKey("no key here"));
        }

        [Fact]
        public void ValidationRefusesEveryTextWithoutTheSigningKey()
        {
            // The default public key shipped in the code cannot be read, so nothing validates.
            Assert.Throws<LicenseKeyFormatException>(() => LicenseKey.DefaultPublicKey);
            Assert.False(ApplicationLicense.TryValidate("Some license\r\n------\r\nD0JSSVJFUkVMTGljZW5zZQ=="));
        }

        [Fact]
        public void StatusReportsExpiredAndExpiringLicenses()
        {
            var expired = new ProductLicense { Expiration = DateTime.Now.AddDays(-1), Products = new[] { "CopyMove" } };
            LicenseStatus status = expired.GetStatus("CopyMove", DateTime.Now.AddYears(-1));
            Assert.Equal(LicenseStatus.LicenseExpiredError, status & LicenseStatus.LicenseExpiredError);
            Assert.Equal(LicenseStatus.Undefined, status & LicenseStatus.Ok);

            var expiring = new ProductLicense { Expiration = DateTime.Now.AddDays(10), Products = new[] { "CopyMove" } };
            status = expiring.GetStatus("CopyMove", DateTime.Now.AddYears(-1));
            Assert.Equal(LicenseStatus.ExpirationImminentWarning, status & LicenseStatus.Warning);
            Assert.Equal(LicenseStatus.ProductNotSupportedError, expiring.GetStatus("Other", DateTime.Now) & LicenseStatus.ProductNotSupportedError);
            // Unsigned, so still refused.
            Assert.Equal(LicenseStatus.InvalidLicenseError, status & LicenseStatus.CatastrophicError);
        }
    }
}
