using System;
using System.Security.Cryptography;
using System.Text;

namespace SolbeTec.Core.Utils
{
    /// <summary>
    /// How a kept password is protected: the key each approach takes its bytes from. DoNothing keeps the text as it
    /// is; Machine keys on this machine's user; eHybrid on the salt and the machine's user; MD5withAES on the MD5 of
    /// the salt; the others on the SHA-256 of the salt (the user's EncryptionSalt).
    /// </summary>
    public enum eEncryptionApproach
    {
        DoNothing,
        Force,
        Key,
        Salted,
        eCurrentUser,
        kEAT_Indirect,
        ENCRYPTION_TYPE1,
        EncryptionApproach_StringEncrypt,
        Machine,
        eHybrid,
        MD5withAES,
    }

    /// <summary>
    /// Encrypts the passwords the IDE keeps (devices, keystores, package signing) with AES (no file declares the
    /// class; written from its callers): the text comes back as base64 of the random IV followed by the cipher text.
    /// Decrypt gives back the text; a text that is not such a value (a password kept before it was encrypted, or one
    /// kept under another key) is handed back as it is.
    /// </summary>
    public static class EncryptionUtil
    {
        public static string Encrypt(string _text, eEncryptionApproach _approach, string _salt)
        {
            if (string.IsNullOrEmpty(_text) || _approach == eEncryptionApproach.DoNothing)
                return _text ?? string.Empty;
            using Aes aes = Aes.Create();
            aes.Key = KeyOf(_approach, _salt);
            aes.GenerateIV();
            byte[] cipher = aes.EncryptCbc(Encoding.UTF8.GetBytes(_text), aes.IV);
            byte[] result = new byte[aes.IV.Length + cipher.Length];
            aes.IV.CopyTo(result, 0);
            cipher.CopyTo(result, aes.IV.Length);
            return Convert.ToBase64String(result);
        }

        public static string Decrypt(string _text, eEncryptionApproach _approach, string _salt)
        {
            if (string.IsNullOrEmpty(_text) || _approach == eEncryptionApproach.DoNothing)
                return _text ?? string.Empty;
            try
            {
                byte[] data = Convert.FromBase64String(_text);
                if (data.Length <= 16)
                    return _text;
                using Aes aes = Aes.Create();
                aes.Key = KeyOf(_approach, _salt);
                byte[] plain = aes.DecryptCbc(data.AsSpan(16), data.AsSpan(0, 16));
                return Encoding.UTF8.GetString(plain);
            }
            catch (Exception e) when (e is FormatException || e is CryptographicException)
            {
                return _text;
            }
        }

        private static byte[] KeyOf(eEncryptionApproach _approach, string _salt)
        {
            string machine = Environment.UserName + "@" + Environment.MachineName;
            switch (_approach)
            {
                case eEncryptionApproach.Machine:
                    return SHA256.HashData(Encoding.UTF8.GetBytes(machine));
                case eEncryptionApproach.eHybrid:
                    return SHA256.HashData(Encoding.UTF8.GetBytes((_salt ?? string.Empty) + "|" + machine));
                case eEncryptionApproach.MD5withAES:
                    return MD5.HashData(Encoding.UTF8.GetBytes(_salt ?? string.Empty));
                default:
                    return SHA256.HashData(Encoding.UTF8.GetBytes(_salt ?? string.Empty));
            }
        }
    }
}
