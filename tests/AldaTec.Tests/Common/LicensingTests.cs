using System;
using System.IO;
using System.Text;
using AldaTec.Licensing;
using Xunit;

namespace AldaTec.Tests.Common
{
    /// <summary>
    /// The licence primitives refuse what they must. No key able to sign and no valid licence is
    /// made here: the texts below are built by hand and can never verify.
    /// </summary>
    public class LicensingTests
    {
        /// <summary>A licence object as a product defines it; it starts unsigned.</summary>
        private class ProductLicense : ApplicationLicense
        {
        }

        /// <summary>The licence layout ExportCore writes, with a signature that is not one.</summary>
        private static string LicenseTextWithBadSignature()
        {
            var stream = new MemoryStream();
            using (var writer = new BinaryWriter(stream))
            {
                writer.Write("BRIRERELLicense");
                writer.Write(128);
                writer.Write(new byte[128]);
                writer.Write((short)1);
                writer.Write("Customer");
                writer.Write((byte)11);
                writer.Write("Forged Ltd");
            }
            return "Some license\r\n------\r\n" + Convert.ToBase64String(stream.ToArray()) + "\r\n";
        }

        /// <summary>A public key text in the layout ExportAndFormat writes; its modulus is made up, so no
        /// private key exists for it and nothing can be signed for it.</summary>
        private static LicenseKey VerifyOnlyKey()
        {
            var stream = new MemoryStream();
            using (var writer = new BinaryWriter(stream, Encoding.Default))
            {
                writer.Write("BRIRERELLicenseKey");
                byte[] modulus = new byte[128];
                for (int i = 0; i < modulus.Length; i++)
                    modulus[i] = (byte)(0xC3 ^ i);
                foreach (byte[] part in new[] { null, null, null, new byte[] { 1, 0, 1 }, null, modulus, null, null })
                {
                    writer.Write(part == null ? 0 : part.Length);
                    if (part != null)
                        writer.Write(part);
                }
            }
            return new LicenseKey("Public license key\r\n------\r\n" + Convert.ToBase64String(stream.ToArray()));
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
        public void ImportRefusesBadSignatureAndKeepsEarlierValues()
        {
            var license = new ProductLicense();
            license.Customer = "Earlier";
            var e = Assert.Throws<LicenseVerificationException>(() => license.Import(VerifyOnlyKey(), LicenseTextWithBadSignature()));
            Assert.Equal("The license signature could not be verified.", e.Message);
            Assert.False(license.IsValid);
            Assert.Contains("Earlier", license.GetXml(false));
            Assert.DoesNotContain("Forged", license.GetXml(false));
            Assert.Equal(LicenseStatus.InvalidLicenseError, license.GetStatus() & LicenseStatus.CatastrophicError);
        }

        [Fact]
        public void ValidationRefusesEveryTextWithoutTheSigningKey()
        {
            // The default public key shipped in the code cannot be read, so nothing validates.
            Assert.Throws<LicenseKeyFormatException>(() => LicenseKey.DefaultPublicKey);
            Assert.False(ApplicationLicense.TryValidate(LicenseTextWithBadSignature()));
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
