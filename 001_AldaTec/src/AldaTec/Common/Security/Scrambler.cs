using System;
using System.IO;
using System.Security.Cryptography;

namespace AldaTec.Security
{
    /// <summary>
    /// Provides methods for encrypting (scrambling) and decrypting (unscrambling) data/strings in a format that can e.g. be transferred securely over an unsecure medium (e.g. where eavesdropping may occur).
    /// </summary>
    public sealed class Scrambler
    {
        // Embedds Rijndael-encryption.
        private readonly RijndaelManaged encryptor;
        private readonly byte[] k;
        private readonly byte[] iv;

        /// <summary>
        /// Instantiates a new Scrambler.
        /// </summary>
        /// <param name="keyGeneratorSeed">In order to scramble and unscramble data, the Scrambler must be instantiated with the same keyGeneratorSeed per intended communication partner participating. The easiest way is to harcode a specific value or retrieving it from a safe medium.</param>
        public Scrambler(int keyGeneratorSeed)
        {
            // RijndaelManaged uses 128-bit blocks by default, which matches the 16-byte IV. A
            // 16-byte key selects 128-bit keys.
            encryptor = new RijndaelManaged();

            k = new byte[16];
            iv = new byte[16];

            // Key and IV are drawn from the seeded generator, so instances built with the same
            // seed produce the same key and IV. The key bytes must be drawn before the IV bytes;
            // swapping them changes both.
            Random rnd = new Random(keyGeneratorSeed);
            rnd.NextBytes(k);
            rnd.NextBytes(iv);
        }
        /// <summary>
        /// Takes a data string, scrambled by another Scrambler class, and decrypts its content (unscrambles it).
        /// </summary>
        /// <param name="data">Scrambled data.</param>
        /// <returns>Unscrambled data.</returns>
        public string Unscramble(string data)
        {
            // Throws FormatException for input that is not Base64. A wrong seed or corrupted data
            // normally fails when the padding is checked.
            byte[] cryptedBytes = Convert.FromBase64String(data);
            MemoryStream ms = new MemoryStream(cryptedBytes);
            CryptoStream cryptStream = new CryptoStream(ms, encryptor.CreateDecryptor(k, iv), CryptoStreamMode.Read);

            using (StreamReader sr = new StreamReader(cryptStream))
                return sr.ReadToEnd();
        }
        /// <summary>
        /// Takes a piece of data and encrypts its content (scrambles it).
        /// </summary>
        /// <param name="data">Data to be scrambled.</param>
        /// <returns>Scrambled data.</returns>
        public string Scramble(string data)
        {
            // create a memory string to store the scrambled data in.
            MemoryStream ms = new MemoryStream();

            // wrap a cryptstream around the memory stream, hooking it to the encryptor.
            CryptoStream cryptstream = new CryptoStream(ms, encryptor.CreateEncryptor(k, iv), CryptoStreamMode.Write);

            // Disposing the writer closes the CryptoStream, which writes the final padded block.
            // ms.ToArray must therefore run after this block.
            using (StreamWriter sw = new StreamWriter(cryptstream))
                sw.Write(data);

            // return a string representation of the scrambled data.
            return Convert.ToBase64String(ms.ToArray());
        }
    }
}
