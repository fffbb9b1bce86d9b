/*
 * Creates a self-signed X.509 certificate for a publisher name on a new RSA key pair. It writes
 * the private key, encrypted when a password is given, followed by the certificate, as PEM text to
 * one file. Execute reads all three values from its argument table, builds and signs the
 * certificate, and checks it before anything is written. Any exception leaves no file and gives a
 * false result.
 */
using GMTool.Commands;
using Org.BouncyCastle.Asn1;
using Org.BouncyCastle.Asn1.X509;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Generators;
using Org.BouncyCastle.Crypto.Operators;
using Org.BouncyCastle.Crypto.Parameters;
using Org.BouncyCastle.Math;
using Org.BouncyCastle.OpenSsl;
using Org.BouncyCastle.Security;
using Org.BouncyCastle.Utilities;
using Org.BouncyCastle.X509;
using System;
using System.Collections.Generic;
using System.IO;

namespace ProjectTool.Commands.Signing
{
    internal class CreateSigningCertificateCommand : GMTool.Commands.ICommand
    {
        /// <summary>
        /// All three are declared optional, but Execute reads each one. A missing or empty
        /// CERTIFICATEPATH makes the final file write throw, and that ends as a false result.
        /// </summary>
        private static readonly Dictionary<string, CommandArg> mArgs = new( StringComparer.OrdinalIgnoreCase )
        {
            {
                "CERTIFICATEPATH",
                CommandArg.Optional( "Marketplace Certificate Path" )
            },
            {
                "CERTIFICATEPASSWORD",
                CommandArg.Optional( "Marketplace Certificate Password" )
            },
            {
                "PUBLISHERNAME",
                CommandArg.Optional( "Publisher Name" )
            },
        };


        public string Description => "Sign a Prefab library project";


        public bool Parse( string[] _params )
        {
            return false;
        }


        public Dictionary<string, ICommand>? Commands => null;
        public Dictionary<string, CommandArg>? Args => mArgs;

        public async Task<bool> Execute()
        {
            // Stays false unless every step, including the file write, completes.
            bool success = false;
            string strPublisherName = mArgs["PUBLISHERNAME"].Value;
            string strCertificatePassword = mArgs["CERTIFICATEPASSWORD"].Value;
            string strCertificatePath = mArgs["CERTIFICATEPATH"].Value;

            // The Certificate Generator
            try
            {
                // Generating Random Numbers
                SecureRandom random = new SecureRandom();

                // The Generator
                RsaKeyPairGenerator keyPairGenerator = new RsaKeyPairGenerator();
                // Public exponent 65537, 2048-bit modulus and prime certainty 25.
                RsaKeyGenerationParameters keyGenerationParameters = new RsaKeyGenerationParameters( BigInteger.ValueOf( 65537 ), random, 2048, 25 );
                // The generator must be initialised with these parameters before GenerateKeyPair
                // is called.
                keyPairGenerator.Init( keyGenerationParameters );
                AsymmetricCipherKeyPair subjectKeyPair = keyPairGenerator.GenerateKeyPair();

                // The Certificate Generator
                X509V3CertificateGenerator certificateGenerator = new X509V3CertificateGenerator();

                // Serial Number
                BigInteger serialNumber = BigIntegers.CreateRandomInRange( BigInteger.ValueOf( int.MaxValue ), BigInteger.ValueOf( long.MaxValue ), random );
                // A random positive serial from int.MaxValue (2147483647) up to long.MaxValue, so
                // it always fits in 63 bits.
                certificateGenerator.SetSerialNumber( serialNumber );

                // Issuer and Subject Name
                var dtBeginningOfDay = DateTime.UtcNow.Date;
                // Validity starts at midnight UTC of the current day and ends on the same calendar
                // date ten years later, so a certificate made at 15:30 is already valid from 00:00
                // that day.
                var dtExpireYears = dtBeginningOfDay.AddYears( 10 );
                certificateGenerator.SetNotBefore( dtBeginningOfDay );
                certificateGenerator.SetNotAfter( dtExpireYears );

                // The subject key
                certificateGenerator.SetPublicKey( subjectKeyPair.Public );

                // The subject name
                IDictionary<DerObjectIdentifier, string> attrs = new Dictionary<DerObjectIdentifier, string>()
                {
                    {  X509Name.CN, strPublisherName },
                };
                // Fixes the order of the name attributes; with one CN entry the name is just
                // CN=<publisher name>.
                var cert_issuer_name_ord_ids = new List<DerObjectIdentifier>( 1 )
                {
                    X509Name.CN,
                };
                X509Name subjectDN = new X509Name( cert_issuer_name_ord_ids, attrs );

                // Issuer and subject are the same name, which together with signing by the
                // subject's own key makes the certificate self-signed.
                certificateGenerator.SetIssuerDN( subjectDN );
                certificateGenerator.SetSubjectDN( subjectDN );

                // The algorithm
                ISignatureFactory signatureFactory = new Asn1SignatureFactory( "SHA256WithRSA", subjectKeyPair.Private, random );
                // The certificate is signed with SHA-256 RSA using the new private key.
                X509Certificate certificate = certificateGenerator.Generate( signatureFactory );

                // Verifying Certificate Validity
                certificate.CheckValidity();
                // CheckValidity throws if the current time is outside the validity range, and
                // Verify throws if the signature does not check against the public key. Either way
                // the catch runs and no file is written.
                certificate.Verify( subjectKeyPair.Public );

                // Exporting it to a string
                var strWriter = new StringWriter();

                PemWriter pemWriter = new PemWriter( strWriter );
                // With a password the private key is written as encrypted PEM (triple DES in CFB
                // mode); with none it is written in plain PEM.
                if ( !string.IsNullOrEmpty( strCertificatePassword ) )
                {
                    pemWriter.WriteObject( subjectKeyPair.Private, "DES-EDE3-CFB", strCertificatePassword.ToCharArray(), random );
                }
                else
                {
                    pemWriter.WriteObject( subjectKeyPair.Private );
                }

                // The certificate follows the key in the same PEM text, so the file holds both.
                pemWriter.WriteObject( certificate );
                // Closing flushes everything into the StringWriter before its text is read.
                pemWriter.Writer.Close();

                var buffer = strWriter.ToString();

                // Any existing file at the path is replaced.
                System.IO.File.WriteAllText( strCertificatePath, buffer );

                success = true;
            }
            catch ( Exception ex )
            {
                // Only the exception message is printed, and success stays false.
                Console.WriteLine( "Certificate generation failed: {0}", ex.Message );
            }

            return success;
        }
    }
}
