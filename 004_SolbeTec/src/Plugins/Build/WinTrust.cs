/*
 * Checks that a file has a valid Authenticode signature, that its signing certificate's SHA-1
 * thumbprint is in a fixed approved list, and that the certificate subject's organisation matches
 * one of the given names. VerifySecurity first calls VerifyEmbeddedSignature, which passes file
 * and trust data to WinVerifyTrust. Only after that passes does it read the certificate from the
 * file.
 */
#region Using Statements

using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;


#endregion // Using Statements


namespace SolbeTec.Plugins.Build
{
    /// <summary>Validates an Authenticode signature against a set of accepted organization names.</summary>
    internal sealed class WinTrust
    {
        /// <summary>
        /// Passed as the window handle to WinVerifyTrust, which takes it to mean that no
        /// interactive window is used.
        /// </summary>
        private static readonly IntPtr INVALID_HANDLE_VALUE = new IntPtr(-1);
        private static readonly string WINTRUST_ACTION_GENERIC_VERIFY_V2 = "{00AAC56B-CD44-11d0-8CC2-00C04FC295EE}";

        [DllImport("wintrust.dll", ExactSpelling = true, SetLastError = false, CharSet = CharSet.Unicode)]
        private static extern WinVerifyTrustResult WinVerifyTrust([In] IntPtr hwnd, [In][MarshalAs(UnmanagedType.LPStruct)] Guid pgActionID, [In] WinTrustData pWVTData);

        /// <summary>P/Invokes Authenticode verification (WinVerifyTrust) against a file path.</summary>
        internal static bool VerifyEmbeddedSignature(string fileName)
        {
            // The result is true only for the Success value, and any other verdict yields false;
            // both helper objects are disposed after the call.
            WinTrustFileInfo wintrustFileInfo = new WinTrustFileInfo(fileName);
            WinTrustData wintrustData = new WinTrustData(wintrustFileInfo);
            Guid guidAction = new Guid(WinTrust.WINTRUST_ACTION_GENERIC_VERIFY_V2);
            bool result = WinVerifyTrust(WinTrust.INVALID_HANDLE_VALUE, guidAction, wintrustData) == WinVerifyTrustResult.Success;
            wintrustFileInfo.Dispose();
            wintrustData.Dispose();
            return result;
        }

        private WinTrust() { }

        /// <summary>
        /// Returns false for a missing file, a failed signature check, an unlisted thumbprint or no
        /// matching organisation.
        /// </summary>
        public static bool VerifySecurity(string _filename, string[] _orgs)
        {
            bool retVal = false;
            if (System.IO.File.Exists(_filename))
            {
                // Verify the embedded Authenticode signature first.
                retVal = VerifyEmbeddedSignature(_filename);

                if (retVal)
                {
                    retVal = false;

                    X509Certificate x509 = X509Certificate.CreateFromSignedFile(_filename);
                    X509Certificate2 cert = new X509Certificate2(x509);

                    // Pin to known-good code-signing thumbprints (SHA-1).
                    List<string> approvedThumbprints = new List<string>()
                    {
                        "7CE290ABC8B8B80265808A24FD44BE7F909F41BA", // new YYC1
                        "8CC55A9A6ADEEE599B7ACCC73BA9D7BA192D6A17", // new YYC1
                        "B1EBF68EFDAB3166872C8782C834BF1943D01C17", // new YYC1
                        "EC5D35001D12F11ADCF67A6644573466E3557FCA", // YYC1
                        "E043931D1585F946463A65E5703933696245E35F", // YYC1
                        "FDC8E872D6EA858B6D533A2E557D334154AD55CF", // YYC2
                        "A69F57C54107F4258DF8A900A9DE05F1A73BBEC3",
                    };
                    // GetCertHashString gives uppercase hex and List.Contains is case-sensitive,
                    // so the list entries must be uppercase.
                    if(!approvedThumbprints.Contains(x509.GetCertHashString()))
                    {
                        return false;
                    }

                    //retVal will only be set true if the signer's organisation (O=) matches a value in _orgs
                    string[] parts = cert.SubjectName.Name.Split(',');
                    // Every O= component is checked and the inner result overwrites retVal, so the
                    // outcome reflects the last O= part; an empty _orgs leaves it false.
                    foreach (string part in parts)
                    {
                        if (part.Trim().StartsWith("O="))
                        {
                            // Index 1 is taken after splitting on '=', so a value that itself
                            // contains '=' is cut at that character.
                            string[] subject = part.Split('=');

                            foreach (string org in _orgs)
                            {
                                // Trailing dots are removed from the value, so "O=Example Org."
                                // matches the org "Example Org"; the comparison is case-sensitive.
                                retVal = (string.Compare(org, subject[1].TrimEnd('.'))==0);

                                if (retVal)
                                    break;
                            }
                        }
                    }
                }
            }

            return retVal;
        }
    }
}
