namespace AldaTec.Security
{
    #region Using Directives

    using System;
    using System.IO;
    using System.Security.Cryptography;

    #endregion

    /// <summary>
    /// Provides functionality to protect the serialized data with a measure of security by applying
    /// reversible symmetric cryptographic transformations, provided by the Rijndael algorithm.
    /// The class operates on the strings rather than bytes because of its
    /// orientation towards the object serialization where Ajax requests and responses are generally
    /// exchanged using XML markup.
    /// </summary>
    public sealed class Scrambler
    {
        #region Private Fields

        private readonly byte[] _key;

        private readonly byte[] _iv;

        private readonly RijndaelManaged _cipher = new RijndaelManaged();

        #endregion

        #region Public Constructors

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="keyGeneratorSeed">Seed for the key generator.</param>
        public Scrambler(int keyGeneratorSeed)
        {
            // Key and IV are both 16 bytes, so the key is 128 bits and the IV matches Rijndael's
            // default 128-bit block. They come from System.Random seeded with keyGeneratorSeed, so
            // instances with the same seed produce each other's output. The key is drawn before
            // the IV; swapping the two calls changes both values and breaks previously scrambled
            // data.
            _key = new byte[16];
            _iv = new byte[16];
            var generator = new Random(keyGeneratorSeed);
            generator.NextBytes(_key);
            generator.NextBytes(_iv);
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Unscrambles string data that was previously protected by applying a series of transformations.
        /// </summary>
        /// <param name="data">Scrambled string representation of a serialized object.</param>
        /// <returns>Unscrambled (a.k.a unprotected) string value.</returns>
        public string Unscramble(string data)
        {
            // Base64-decodes, decrypts and reads the text with StreamReader's default UTF-8, which
            // matches StreamWriter's default in Scramble. Bad Base64 raises FormatException, and
            // wrong key or padding raises CryptographicException.
            using (var reader = new StreamReader(new CryptoStream(new MemoryStream(Convert.FromBase64String(data)), _cipher.CreateDecryptor(_key, _iv), CryptoStreamMode.Read)))
            {
                return reader.ReadToEnd();
            }
        }

        /// <summary>
        /// Tries to unscramble string data that was previously protected by applying a series
        /// of transformations. The operation includes basic error handling (just like any other
        /// used "TryXXX" methods and does not throw any exceptions. If the specified string cannot
        /// be unscrambled the result would be null, and the return value would indicate the end result.
        /// </summary>
        /// <param name="data">Scrambled string representation of a serialized object.</param>
        /// <param name="result">Unscrambled (unprotected) string value: this parameter is a sort of "out" parameter.</param>
        /// <returns>True is the string was successfully unscrambled or false otherwise.</returns>
        public bool TryUnscramble(string data, out string result)
        {
            // Only FormatException and CryptographicException are turned into false. Anything
            // else, such as ArgumentNullException for null data, still propagates.
            try
            {
                result = Unscramble(data);
                return true;
            }
            catch (FormatException)
            {
                result = null;
                return false;
            }
            catch (CryptographicException)
            {
                result = null;
                return false;
            }
        }

        /// <summary>
        /// Scrambles string data and protects it by applying a series of transformations.
        /// </summary>
        /// <param name="data">Unscrambled string representation of a serialized object.</param>
        /// <returns>String representation of the scrambled data in the Base64 format.</returns>
        public string Scramble(string data)
        {
            // Disposing the writer flushes it and closes the CryptoStream, which writes the final
            // padded block. ToArray is therefore called after the using block;
            // MemoryStream.ToArray still works on a closed stream.
            var input = new MemoryStream();
            using (var writer = new StreamWriter(new CryptoStream(input, _cipher.CreateEncryptor(_key, _iv), CryptoStreamMode.Write)))
            {
                writer.Write(data);
            }

            return Convert.ToBase64String(input.ToArray());
        }

        #endregion
    }
}
