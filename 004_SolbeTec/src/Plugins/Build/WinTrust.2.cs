/*
 * Decides whether a file on disk may be trusted, in three checks. VerifyEmbeddedSignature asks
 * WinVerifyTrust to validate the file's embedded signature. VerifySecurity then requires the
 * signing certificate's hash to be in a fixed list and its subject Organization to match one of
 * the caller's names. Every failed check gives false.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using System.Security.Cryptography.X509Certificates;
using SolbeTec;

namespace SolbeTec.Plugins.Build
{
    internal sealed class WinTrust
    {
        private static readonly IntPtr INVALID_HANDLE_VALUE = new(-1);
        private static readonly String WINTRUST_ACTION_GENERIC_VERIFY_V2 = "{00AAC56B-CD44-11d0-8CC2-00C04FC295EE}";

        [DllImport("wintrust.dll", ExactSpelling = true, SetLastError = false, CharSet = CharSet.Unicode)]
        private static extern WinVerifyTrustResult WinVerifyTrust([In] IntPtr hwnd, [In][MarshalAs(UnmanagedType.LPStruct)] Guid pgActionID, [In] WinTrustData pWVTData);

        internal static Boolean VerifyEmbeddedSignature(String fileName)
        {
            WinTrustFileInfo winTrustFileInfo = new WinTrustFileInfo(fileName);
            WinTrustData winTrustData = new WinTrustData(winTrustFileInfo);
            Guid guidAction = new Guid(WINTRUST_ACTION_GENERIC_VERIFY_V2);

            // Only a Success result counts as valid; any other result returns false.
            Boolean result = (WinVerifyTrust(INVALID_HANDLE_VALUE, guidAction, winTrustData) == WinVerifyTrustResult.Success);

            // The marshalled file and trust data are disposed once the result has been taken.
            winTrustFileInfo.Dispose();
            winTrustData.Dispose();

            return result;
        }

        private WinTrust(){}
        /// <summary>
        /// Returns false when the file is missing, the signature is invalid, the certificate hash
        /// is not listed, or no Organization field matches. An empty _orgs array also gives false.
        /// </summary>
        public static bool VerifySecurity(string _filename, string[] _orgs)
        {
            bool result = false;

            // If the file exists...
            if (File.Exists(_filename))
            {
                // check to make sure it is a non-tampered file
                result = WinTrust.VerifyEmbeddedSignature(_filename);

                // Validate the the file is signed by an organization we trust
                if (result)
                {
                    // Reset so that a valid signature alone is not enough; only a matching
                    // Organization sets it true again.
                    result = false;

                    // Make sure our public keys are in the list
                    X509Certificate certificate = X509Certificate.CreateFromSignedFile(_filename);
                    X509Certificate2 certificate2 = new X509Certificate2(certificate);

                    List<string> public_keys = new()
                    {
                        "7CE290ABC8B8B80265808A24FD44BE7F909F41BA",
                        "8CC55A9A6ADEEE599B7ACCC73BA9D7BA192D6A17",
                        "B1EBF68EFDAB3166872C8782C834BF1943D01C17",
                        "EC5D35001D12F11ADCF67A6644573466E3557FCA",
                        "E043931D1585F946463A65E5703933696245E35F",
                        "FDC8E872D6EA858B6D533A2E557D334154AD55CF"
                    };

                    // make sure the publishers are in our list
                    if (!public_keys.Contains(certificate.GetCertHashString()))
                        return false;

                    // Get the Organization value to see if it contains the company name we trust or not.
                    foreach (string field in certificate2.SubjectName.Name.Split(','))
                    {
                        // For a subject "CN=X, O=Example Ltd., C=US", the field " O=Example Ltd."
                        // is trimmed to match, and "Example Ltd." is read from it.
                        if (field.Trim().StartsWith("O="))
                        {
                            string[] values = field.Split('=');

                            foreach (string org in _orgs)
                            {
                                // Trailing periods are stripped first, so "Example Ltd." is
                                // compared as "Example Ltd". If there are several O= fields, each
                                // one overwrites the result, so the last one decides.
                                result = (string.Compare(org, values[1].TrimEnd('.')) == 0);
                                if (result) break;
                            }
                        }
                    }
                }
            }

            return result;
        }
    }
}
