/*
 * Turns any serializable cache key into a relative file path. The key is binary-serialized and
 * hashed with MD5, the hash is written as upper-case hex, and backslashes are inserted after
 * chosen characters to spread files over subdirectories.
 */
namespace Caching
{
    using System.IO;
    using System.Runtime.CompilerServices;
    using System.Runtime.Serialization;
    using System.Runtime.Serialization.Formatters.Binary;
    using System.Security.Cryptography;
    using System.Text;

    internal class CacheKeys
    {
        private CacheKeys()
        {
        }

        /// <summary>
        /// Synchronized on the type because every caller shares the static formatter and MD5
        /// instance. The key and everything it references must be serializable, or Serialize
        /// throws.
        /// </summary>
        [MethodImpl(MethodImplOptions.Synchronized)]
        public static byte[] ComputeHash(object x)
        {
            MemoryStream stream = new MemoryStream(0x80);
            CacheKeys.formatter.Serialize(stream, x);
            stream.Close();
            return CacheKeys.md5.ComputeHash(stream.ToArray());
        }

        private static char ToHexDigit(int x)
        {
            if (x < 10)
            {
                return (char) (x + 0x30);
            }
            return (char) (((x + 0x41) - 10));
        }

        public static string ToHexString(byte[] x)
        {
            StringBuilder builder = new StringBuilder();
            foreach (byte num in x)
            {
                // High nibble first, so each byte gives two upper-case digits: 0x3C becomes "3C",
                // and a 16-byte MD5 hash becomes 32 characters.
                builder.Append(ToHexDigit(num >> 4));
                builder.Append(ToHexDigit(num & 15));
            }
            return builder.ToString();
        }

        /// <summary>
        /// Bit i of levels puts a backslash after character i. With levels 5 (bits 0 and 2),
        /// "3CA9..." becomes "3\CA\9..." plus the suffix, which gives two directory levels.
        /// </summary>
        public static string EscapeKey(string hashString, long levels, string suffix)
        {
            char[] chArray = hashString.ToCharArray();
            long num = 1L;
            StringBuilder builder = new StringBuilder();
            for (int i = 0; i < chArray.Length; i++)
            {
                char ch = chArray[i];
                builder.Append(ch);
                if ((num & levels) != 0L)
                {
                    builder.Append('\\');
                }
                num = num << 1;
            }
            builder.Append(suffix);
            return builder.ToString();
        }

        public static string HashToHex(object x)
        {
            return ToHexString(ComputeHash(x));
        }

        public static string BuildCacheFileName(object key, long levels, string suffix)
        {
            return EscapeKey(ToHexString(ComputeHash(key)), levels, suffix);
        }

        private static IFormatter formatter = new BinaryFormatter();
        private static MD5 md5 = MD5.Create("MD5");
    }
}
