/*
 * Hashes a sequence of strings as one SHA-1 over their UTF-8 concatenation with no separator, so
 * ["ab","c"] and ["a","bc"] give the same hash.
 */
using System.Security.Cryptography;
using System.Text;

namespace MelbeNo;

public static class IEnumerableStringHasher
{
    public static byte[] GetSHA1Hash(this IEnumerable<string> stringSequence)
    {
        string s = string.Join("", stringSequence);
        using (var sha1 = SHA1.Create())
        {
            return sha1.ComputeHash(Encoding.UTF8.GetBytes(s));
        }
    }
}
