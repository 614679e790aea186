using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using K4os.Hash.xxHash;

namespace EasyFirewall.Helpers
{
    /// <summary>
    /// Hex output is lowercase, two characters per byte.
    /// </summary>
    public static class HashHelper
    {
        /// <summary>
        /// Hashes the UTF-8 bytes, so the same text always gives the same 64-bit value.
        /// </summary>
        public static ulong GetXXHash(string data)
        {
            var dataBytes = Encoding.UTF8.GetBytes(data);
            return XXH64.DigestOf(dataBytes, 0, dataBytes.Length);
        }

        /// <summary>
        /// Converts hash bytes to a lowercase hex string (https://stackoverflow.com/a/30556629)
        /// </summary>
        public static string HashBytesToString(byte[] hashBytes)
        {
            var length = hashBytes.Length * 2; // Length in chars - it's base-16
            var result = new char[length];

            var resultPos = 0;
            // Byte 0xAB gives 171/16 = 10 ('a') then 171%16 = 11 ('b'), written as "ab".
            for (var resultChar = 0; resultChar < length; resultChar += 2)
            {
                var @byte = hashBytes[resultPos++];
                result[resultChar] = GetHexValue(@byte / 16);
                result[resultChar + 1] = GetHexValue(@byte % 16);
            }
            return new string(result);
        }

        public static int GetSequenceHashCode<T>(this IEnumerable<T> sequence)
        {
            // Order-sensitive: [1,2] gives (487*31+1)*31+2 and [2,1] gives a different result. An
            // empty sequence gives 487. Overflow wraps without throwing unless checked arithmetic
            // is on, and a null element throws. Strings are hashed with XXH64, so a stored hash of
            // strings is the same in every run.
            return sequence.Aggregate(487, (current, next) =>
                current * 31 + (next is string text ? GetXXHash(text).GetHashCode() : next.GetHashCode()));
        }

        private static char GetHexValue(int i)
        {
            if (i < 0 || i > 15)
                throw new System.ArgumentOutOfRangeException(nameof(i), "i must be between 0 and 15.");

            if (i < 10)
                return (char)(i + '0');
            return (char)(i - 10 + 'a');
        }
    }
}
