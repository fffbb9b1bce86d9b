/*
 * Computes lowercase hex SHA-1 digests of files, either over their raw bytes or as text with every
 * carriage-return byte removed, so CRLF and LF copies of a file hash alike.
 */
using System.Security.Cryptography;

namespace MelbeNo;

public static class FileHasher
{

    public static string HashBinaryFile(string path)
    {
        using (var sha1 = SHA1.Create())
        {
            byte[] rawBytes = File.ReadAllBytes(path);
            var output = BytesToHashString(sha1.ComputeHash(rawBytes));
            return output;
        }
    }

    public static string HashUtf8TextFile(string path)
    {
        using (var sha1 = SHA1.Create())
        {
            // Every 0x0D byte is dropped, not only those before a line feed, so a lone CR is
            // removed too.
            byte[] rawBytes = CRRemover(File.ReadAllBytes(path));
            var output = BytesToHashString(sha1.ComputeHash(rawBytes));
            return output;
        }
    }

    public static byte[] CRRemover(byte[] data) 
    {
        return data
            .Where(x => x != 0x0D)
            .ToArray();
    }


    public static string BytesToHashString(byte[] hashBytes)
    {
        // BitConverter gives "AB-CD"; dropping the dashes and lowering gives "abcd".
        return BitConverter.ToString(hashBytes).Replace("-", "").ToLower();
    }
}
