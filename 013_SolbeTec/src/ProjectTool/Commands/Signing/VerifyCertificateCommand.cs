/*
 * Checks that a passphrase opens a PEM key file. It reads the file, has BouncyCastle's PemReader
 * decode a key pair using SigningCommands.Password, and reports a match only when a private key
 * comes out. Both arguments are optional: a missing path fails the existence check, and a missing
 * password throws inside the try, so it ends as "does NOT match".
 */
using GMTool.Commands;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.OpenSsl;
using System.IO;

namespace ProjectTool.Commands.Signing
{
   internal class VerifyCertificateCommand : ICommand
   {
      public string Description => "Verify a certificate";

      public bool Parse(string[] _params)
      {
         return false;
      }

      public Dictionary<string, ICommand> Commands => null;

      public Dictionary<string, CommandArg> Args => mArgs;

      public Task<bool> Execute()
      {
         bool result = false;
         string pwd = mArgs["CERTIFICATEPASSWORD"].Value;
         string path = mArgs["CERTIFICATEPATH"].Value;
         if (!File.Exists(path))
         {
            Console.WriteLine("Certificate at '" + path + "' does not exist");
            return Task.FromResult(result);
         }

         Console.WriteLine("Verifying passphrase with certificate at: " + path);

         string pem = File.ReadAllText(path);
         try
         {
            AsymmetricCipherKeyPair keyPair;

            using (var reader = new StringReader(pem))
            {
               var pemReader = new PemReader(reader, new SigningCommands.Password(pwd.ToCharArray()));
               keyPair = (AsymmetricCipherKeyPair)pemReader.ReadObject();
            }

            // Only a key pair counts. If the PEM decodes to anything else, the cast throws and
            // result stays false.
            result = (keyPair.Private != null);
         }
         catch (Exception)
         {
         }

         // Any exception while decoding is swallowed above, so the output says only whether the
         // passphrase matches, never why it did not.
         Console.WriteLine("Certificate passphrase " + (!result ?  "does NOT match." : "matches."));
         return Task.FromResult(result);
      }

      static readonly Dictionary<string, CommandArg> mArgs = new Dictionary<string, CommandArg>(StringComparer.OrdinalIgnoreCase)
      {
         { "CERTIFICATEPATH", CommandArg.Optional("Marketplace Certificate Path") },
         { "CERTIFICATEPASSWORD", CommandArg.Optional("Marketplace Certificate Password") },
      };
   }
}
