using System;
using System.Security.Cryptography;
using System.IO;
using System.Text;
using Caching;

namespace AldaTec.Licensing
{
	/// <summary>
	/// Maintains a key used for electronically signing licenses.
    /// Contains either the public and private key, or just
    /// the public key exclusively.
	/// </summary>
	public sealed class LicenseKey
	{
        /// <summary>
        /// This is how we store the key parameters.
        /// </summary>
        private readonly RSAParameters rsap;

        /// <summary>
        /// This is the default initializer. It generates a
        /// new public and private key from the machine key store.
        /// </summary>
        public LicenseKey()
		{
            try
            {
                // Each call generates a fresh RSA key pair through the machine key store rather
                // than the user profile store.
                CspParameters cspp = new CspParameters();
                cspp.Flags = CspProviderFlags.UseMachineKeyStore;
                RSACryptoServiceProvider rsa = new RSACryptoServiceProvider(cspp);

                // Private parameters are exported, so a key built this way reports IsPrivate as
                // true and can sign.
                this.rsap = rsa.ExportParameters(true /* = include private parameters */);
            }
            catch (CryptographicException ce)
            {
                // Callers only ever see LicenseCryptographicException, never the raw
                // CryptographicException.
                throw new LicenseCryptographicException(ce);
            }
        }

        /// <summary>
        /// Creates a new license key from the given encoding
        /// of the license key.
        /// </summary>
        /// <param name="key">Encoded form of license. May not be <b>null</b> or an empty string.</param>
        /// <exception cref="ArgumentException">If <paramref name="key"/> is empty.</exception>
        /// <exception cref="ArgumentNullException">If <paramref name="key"/> is <b>null.</b></exception>
        /// <seealso cref="Export"/>
        public LicenseKey(string key)
		{
            if (key == null)
            {
                throw new ArgumentNullException("key", "License is a null reference");
            }

            if (key == "")
            {
                throw new ArgumentException("License is empty", "key");
            }

            // The parameters are assigned once here and never change afterwards, since the field
            // is readonly.
            this.rsap = this.ParseAndFormat(key);
        }

        /// <summary>
        /// The default public key, used to verify licenses.
        /// </summary>
        public static LicenseKey DefaultPublicKey
        {
            get
            {
                // A new instance is parsed from the text on every access, so callers that verify
                // often should hold on to the result.
                return new LicenseKey("DVNQUExpY2Vws8KXMAsLLVRDHLGVACKELWMEVTCPMXPADLEEVXFQNWSWSlUZmsucKY4+FQmLApRUdPxk6FAQkluaweBfFFYhg6l7yX/VaDz4Ncsg+uj/45r0qP0+kxa9UBLYkH+vIg8HDk4p+R2UHCMamUFdqq83gPww13nAMTyfOMtinnw9klUUkseGlDqX2cvPQM00rZkiXU5+4dW33TmOff24umdqauTRCETHIPFP");
            }
        }

        /// <summary>
        /// <c>true</c> indicates that this <c>LicenseKey</c> object maintains
        /// both the private key and public key.
        /// </summary>
        public bool IsPrivate
        {
            get
            {
                // Public-only exports write D with length 0, and ReadKeyPart turns that back into
                // null, so this stays false after a round trip.
                return this.rsap.D != null;
            }
        }

        /// <summary>
        /// Uses the private key to create an electronic signature.
        /// </summary>
        /// <param name="token">The string token that needs to be signed.</param>
        /// <returns>A byte array providing the electronic signature for <paramref name="token"/></returns>
        public byte[] Sign(string token)
        {
            try
            {
                CspParameters cspp = new CspParameters();
                cspp.Flags = CspProviderFlags.UseMachineKeyStore;
                RSACryptoServiceProvider rsa = new RSACryptoServiceProvider(cspp);
                // Signing needs the private parameters; a public-only key fails here and surfaces
                // as LicenseCryptographicException.
                rsa.ImportParameters(this.rsap);

                SHA1CryptoServiceProvider sha1 = new SHA1CryptoServiceProvider();
                // Sign and Verify must encode the token identically. Encoding.Default depends on
                // the runtime and platform, so tokens with non-ASCII characters only verify where
                // the same encoding applies.
                byte[] data = System.Text.Encoding.Default.GetBytes(token);

                return rsa.SignData(data, sha1);
            }
            catch (CryptographicException ce)
            {
                throw new LicenseCryptographicException(ce);
            }
        }

        /// <summary>
        /// Uses the public key to verify that a token is properly signed.
        /// </summary>
        /// <param name="token">The string to be verified.</param>
        /// <param name="signature">The signature to be verified.</param>
        /// <returns><b>true</b> if the token is signed with the private key corresponding
        /// to <c>this</c> instance. <b>false</b> if not.</returns>
        public bool Verify(string token, byte[] signature)
        {
            try
            {
                CspParameters cspp = new CspParameters();
                cspp.Flags = CspProviderFlags.UseMachineKeyStore;
                RSACryptoServiceProvider rsa = new RSACryptoServiceProvider(cspp);
                rsa.ImportParameters(this.rsap);

                SHA1CryptoServiceProvider sha1 = new SHA1CryptoServiceProvider();
                byte[] data = System.Text.Encoding.Default.GetBytes(token);

                // A mismatched signature yields false rather than an exception.
                return rsa.VerifyData(data, sha1, signature);
            }
            catch (CryptographicException ce)
            {
                throw new LicenseCryptographicException(ce);
            }
        }

        /// <summary>
        /// Exports and formats the key values.
        /// </summary>
        /// <param name="includePrivateParameters"><b>true</b> indicates that the private parameters should
        /// be included. The private key can be used to both sign and verify tokens.
        /// 
        /// The public key is used only to verify tokens.</param>
        /// <returns>String representing the key, with a short header followed by the encoded key.</returns>
        public string Export(bool includePrivateParameters)
        {
            return this.ExportAndFormat(includePrivateParameters);
        }

        /// <summary>
        /// Formats the public and/or private parameters as a BASE64-encoded text block with a header.
        /// </summary>
        /// <param name="includeFullParameters"><b>true</b> to include the private parameters.</param>
        /// <returns>The formatted key.</returns>
        private string ExportAndFormat(bool includeFullParameters)
        {
            MemoryStream ms = new MemoryStream();

            using (BinaryWriter bw = new BinaryWriter(ms, System.Text.Encoding.Default))
            {
                // Start with a string indicating what license key structure and version is used.
                bw.Write("BRIRERELLicenseKey");

                // Write the binary form of all the RSA key parameters.
                this.WriteKeyPart(bw, includeFullParameters ? this.rsap.D : null);
                // Parameters are written in a fixed order: D, DP, DQ, Exponent, InverseQ, Modulus,
                // P, Q. ParseAndFormat reads them back in exactly this order, so both lists must
                // change together.
                this.WriteKeyPart(bw, includeFullParameters ? this.rsap.DP : null);
                this.WriteKeyPart(bw, includeFullParameters ? this.rsap.DQ : null);
                this.WriteKeyPart(bw, this.rsap.Exponent);
                this.WriteKeyPart(bw, includeFullParameters ? this.rsap.InverseQ : null);
                this.WriteKeyPart(bw, this.rsap.Modulus);
                this.WriteKeyPart(bw, includeFullParameters ? this.rsap.P : null);
                this.WriteKeyPart(bw, includeFullParameters ? this.rsap.Q : null);
            }

            // ToArray still works after the BinaryWriter has closed the MemoryStream.
            string enc = Convert.ToBase64String(ms.ToArray());

            StringBuilder sb = new StringBuilder(1024);
            sb.Append(includeFullParameters ? "Private" : "Public").Append(" license key");
            // These header lines are for people only; the parser skips every line before the
            // encoded data.
            sb.Append(Environment.NewLine).Append("Generated on ").Append(DateTime.UtcNow.ToString("u")).Append(" UTC");
            sb.Append(Environment.NewLine).Append("------------------------------------------------------------");
            sb.Append(Environment.NewLine);
            
            // Break up the string into 60 character lines.
            for (int j = 0; ; j += 60)
            {
                int len = 60;

                // Splits the text into 60-character lines, e.g. 130 characters give lines of 60,
                // 60 and 10. The last line gets no newline inside the loop.
                if (j + len >= enc.Length)
                {
                    len = enc.Length - j;
                    sb.Append(enc, j, len);

                    break;
                }

                sb.Append(enc, j, len).Append(Environment.NewLine);
            }
            // The block always ends with exactly one newline.
            sb.Append(Environment.NewLine);

            return sb.ToString();
        }

        /// <summary>
        /// Parses the key and formats it as an RSA key.
        /// </summary>
        /// <param name="key">The key string to be parsed.</param>
        /// <returns>The RSA key parameters.</returns>
        /// <remarks>Will look for the first occurrance of a line that starts with the magic
        /// sequence. Will skip over all lines until that is found, and then treat all remaining lines
        /// as the contiguous BASE64-encoded data.</remarks>
        private RSAParameters ParseAndFormat(string key)
        {
            try
            {
                // Accumulate all the Base64-encoded bytes until there are no more bytes.
                StringReader sr = new StringReader(key);
                string line;

                // If no line matches, line ends as null, sb stays empty and decoding yields an
                // empty array. ReadString then throws EndOfStreamException, which is reported as a
                // format error below.
                while ((line = sr.ReadLine()) != null)
                {
                    // Find the start of the encoded key string (the Base64 form of the header that
                    // ExportAndFormat writes first).
                    if (line.StartsWith("EkJSSVJFUkVMTGljZW5zZUtl"))
                    {
                        break;
                    }
                }

                StringBuilder sb = new StringBuilder(500);

                // The matching line and every following line are joined into one Base64 string.
                // Any non-Base64 text after the key makes FromBase64String throw FormatException,
                // which is not translated here.
                while (line != null)
                {
                    sb.Append(line);
                    line = sr.ReadLine();
                }

                byte[] encodedKey = Convert.FromBase64String(sb.ToString());
                RSAParameters retKey;

                using (BinaryReader br = new BinaryReader(new MemoryStream(encodedKey), System.Text.Encoding.Default))
                {
                    string magicString = br.ReadString();
                    
                    if (magicString != "BRIRERELLicenseKey")
                    {
                        throw new LicenseKeyFormatException(ResourceStrings.GetFormattedString("LicenseKey.FormatErrorMessage.Template", key));
                    }

                    // Place the decoded parts in the RSA parameter variables.
                    retKey.D = this.ReadKeyPart(br);
                    // Must mirror the write order in ExportAndFormat.
                    retKey.DP = this.ReadKeyPart(br);
                    retKey.DQ = this.ReadKeyPart(br);
                    retKey.Exponent = this.ReadKeyPart(br);
                    retKey.InverseQ = this.ReadKeyPart(br);
                    retKey.Modulus = this.ReadKeyPart(br);
                    retKey.P = this.ReadKeyPart(br);
                    retKey.Q = this.ReadKeyPart(br);
                }

                return retKey;
            }
            catch (EndOfStreamException ese)
            {
                // A truncated key ends the stream early and is reported as a format error that
                // carries the original key text.
                throw new LicenseKeyFormatException(
                    ResourceStrings.GetFormattedString("LicenseKey.FormatErrorMessage.Template", key),
                    ese);
            }
        }

        /// <summary>
        /// Writes an RSA key parameter, prefixed by its length.
        /// </summary>
        /// <param name="writer">Where to write the parameter information.</param>
        /// <param name="parameter">The parameter to be written.</param>
        private void WriteKeyPart(BinaryWriter writer, byte[] parameter)
        {
            if (parameter != null)
            {
                // The length is written as a 4-byte integer, followed by the raw bytes.
                writer.Write(parameter.Length);
                writer.Write(parameter);
            }
            else
            {
                // A null parameter is stored as length 0 with no bytes; ReadKeyPart turns 0 back
                // into null, so an empty array also comes back as null.
                writer.Write(0);
            }
        }

        /// <summary>
        /// Reads a length-prefixed RSA key parameter from a stream.
        /// </summary>
        /// <param name="reader">Where the information is coming from.</param>
        /// <returns>The RSA key parameter.</returns>
        private byte[] ReadKeyPart(BinaryReader reader)
        {
            int parameterLength = reader.ReadInt32();

            // Zero or negative lengths both mean an absent parameter.
            if (parameterLength <= 0)
            {
                return null;
            }

            // ReadBytes returns fewer bytes than requested at the end of the stream rather than
            // throwing.
            return reader.ReadBytes(parameterLength);
        }
    }
}
