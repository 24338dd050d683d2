/*
 * MD5-hashes UTF-8 text into lower-case hex and compares hashes ignoring case. Null or empty text
 * yields an empty hash, and CompareHashes returns false if either side is empty, so two empty
 * hashes never match.
 */
using System;
using System.Security.Cryptography;
using System.Text;

namespace Common.OnBoardMemLib
{
    public static class OnboardMemMD5
    {
        /* MD5 of the text as lower-case hex; an empty text has no hash */
        public static string GetHash(string input)
        {
            if (string.IsNullOrEmpty(input))
            {
                return "";
            }
            using (MD5 md5 = MD5.Create())
            {
                byte[] hash = md5.ComputeHash(Encoding.UTF8.GetBytes(input));
                // The 16 hash bytes become 32 hex digits once BitConverter's dashes are removed.
                return BitConverter.ToString(hash).Replace("-", "").ToLowerInvariant();
            }
        }

        public static bool CompareHashes(string firstHash, string secondHash)
        {
            if (string.IsNullOrEmpty(firstHash) || string.IsNullOrEmpty(secondHash))
            {
                return false;
            }
            return string.Equals(firstHash, secondHash, StringComparison.OrdinalIgnoreCase);
        }
    }
}
