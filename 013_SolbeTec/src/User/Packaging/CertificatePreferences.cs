using SolbeTec.Core.Utils.Preferences;

namespace SolbeTec.User.Packaging
{
    /// <summary>
    /// The certificate a package is signed with (no file declares the class; written from its callers): kept as one
    /// preference, "cloud.Certificate Settings".
    /// </summary>
    public class CertificatePreferences
    {
        public class CertificateSettings
        {
            public string CertificateFile { get; set; } = string.Empty;
            public string CertificatePassword { get; set; } = string.Empty;
        }

        [Prefs("cloud.Certificate Settings", "Package signing certificate", "Certificate_Settings", ePrefType.children)]
        public CertificateSettings CertSettings { get; set; } = new CertificateSettings();
    }
}
