namespace SolbeTec.Core.Utils
{
    /// <summary>How a stored secret is encrypted (no file declares the enum; written from its callers).</summary>
    public enum eEncryptionApproach
    {
        /// <summary>Kept as it is.</summary>
        DoNothing,
    }

    /// <summary>Encrypts and decrypts the secrets the IDE keeps (no file declares the class; written from its callers).</summary>
    public static class EncryptionUtil
    {
        /// <summary>The text encrypted by the approach with the user's salt (DoNothing keeps it as it is).</summary>
        public static string Encrypt(string _text, eEncryptionApproach _approach, string _salt) => _text;

        public static string Decrypt(string _text, eEncryptionApproach _approach, string _salt) => _text;
    }
}
