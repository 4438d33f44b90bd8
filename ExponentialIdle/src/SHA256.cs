using System;
using System.Text;

namespace ExponentialIdle
{
    public static class SHA256
    {
        /// <summary>
        /// The SHA-256 digest of the UTF-8 bytes of the text, as 64 lower-case hexadecimal digits.
        /// </summary>
        public static string Hash(string text)
        {
            return Convert.ToHexStringLower(System.Security.Cryptography.SHA256.HashData(Encoding.UTF8.GetBytes(text)));
        }
    }
}
