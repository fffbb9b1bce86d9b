/*
 * Holds the SIGNING command group and the manifest code used to sign and check packages. Signing
 * lists every file under a folder by relative path and hashes each one with MD5. It then signs one
 * combined text built from those names and hashes, using an RSA key read from a
 * passphrase-protected PEM file. The names, hashes, Base64 signature and hex-encoded public key
 * PEM all go into yymanifest.xml. Verifying reads that file back, rebuilds the same text from its
 * entries and checks the signature against the embedded key, then checks the folder's file count
 * and each listed file's MD5. Signing and verifying must build the signed text in exactly the same
 * way.
 */
using GMTool.Commands;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Parameters;
using Org.BouncyCastle.OpenSsl;
using Org.BouncyCastle.Security;
using System;
using System.Collections.Generic;
using System.Text;
using System.Xml;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Threading.Tasks;

namespace ProjectTool.Commands.Signing
{
   public class SigningCommands : ICommand
   {
      public string Description => "Signing commands";

      public bool Parse(string[] _params)
      {
         return false;
      }

      public Dictionary<string, ICommand> Commands => mCommands;

      public Dictionary<string, CommandArg> Args => null;

      public Task<bool> Execute()
      {
         HelpCommand.WriteCommandHelp("SIGNING", this);
         return Task.FromResult(false);
      }

      /// <summary>
      /// Subcommand names are matched ignoring case, and each command object is one instance shared
      /// by every lookup.
      /// </summary>
      static readonly Dictionary<string, ICommand> mCommands = new Dictionary<string, ICommand>(StringComparer.OrdinalIgnoreCase)
      {
         { "CREATE", new CreateSigningCertificateCommand() },
         { "PACKAGE", new SignPackageCommand() },
         { "VERIFY", new VerifyCertificateCommand() },
         { "VALIDATE", new ValidatePackageCommand() },
      };

      /// <summary>
      /// Passes a passphrase to BouncyCastle's PemReader. The array is copied on construction and
      /// again on every GetPassword call, so changes to the caller's array or to a returned copy
      /// never reach the stored one.
      /// </summary>
      public class Password : IPasswordFinder
      {
         private readonly char[] password;
         public Password(char[] word) => password = (char[])word.Clone();
         public char[] GetPassword() => (char[])password.Clone();
      }

      /// <summary>
      /// One manifest entry: a path relative to the package folder, plus the uppercase hex MD5 of
      /// that file. The empty constructor is used while files are being listed, before their hashes
      /// exist.
      /// </summary>
      public class ManifestEntry
      {
         public string md5;
         public string filename;

         public ManifestEntry()
         {
            md5 = string.Empty;
            filename = string.Empty;
         }

         public ManifestEntry(string _filename, string _md5)
         {
            filename = _filename;
            md5 = _md5;
         }
      }

      public static class Manifest
      {
         public const string ManifestFile = @"yymanifest.xml";

         /// <summary>
         /// Checks that a folder matches its yymanifest.xml. The steps run in order and the first
         /// failure returns false: parse the XML, read the entries, check the signature over them,
         /// list the folder, then compare the file count and each hash.
         /// </summary>
         public static bool VerifyManifest(string _manifestDir)
         {
            // Reading lines and joining them with '\n' turns any line endings into plain '\n'
            // before parsing. Despite its name, this variable holds the XML text, not a path.
            string manifestPath = string.Join('\n', File.ReadAllLines(Path.Combine(_manifestDir, ManifestFile)));

            XmlDocument xmlDoc = new();
            xmlDoc.XmlResolver = null;
            try
            {
               xmlDoc.LoadXml(manifestPath);
            }
            catch(System.Exception ex)
            {
               Console.WriteLine("Error reading manifest file: {0}\n{1}", manifestPath, ex.Message);
               return false;
            }

            // From the document node this selects only the root element, so the root must be named
            // "files"; any other root gives a count of zero and fails.
            XmlNodeList filesNodes = xmlDoc.SelectNodes("files");
            
            if (1 != filesNodes.Count)
            {
               return false;
            }

            XmlNodeList node = (filesNodes.Item(0) as XmlElement).ChildNodes;

            string signature = string.Empty;
            string publickey = string.Empty;
            List<ManifestEntry> files = new List<ManifestEntry>();
            // Children with other names are skipped, and a repeated Signature or PublicKey keeps
            // its last value. File entries stay in document order, which matters because the
            // signed text is rebuilt in that order.
            foreach (XmlNode packageAttributeNode in node)
            {
               switch (packageAttributeNode.Name)
               {
                  case "file":
                     string file = packageAttributeNode.InnerText; // Relative
                     string md5 = packageAttributeNode.Attributes["md5"].Value;
                     files.Add(new ManifestEntry(file, md5));
                     break;
                  case "Signature":
                     signature = packageAttributeNode.InnerText;
                     break;
                  case "PublicKey":
                     publickey = packageAttributeNode.InnerText;
                     break;
               }
            }

            // The signature is checked before any file is read, so a manifest whose entry list was
            // altered fails here without any hashing.
            if (!VerifySignature(signature, publickey, files))
            {
               Console.WriteLine("Failed to verify manifest signature {0}", _manifestDir);
               return false;
            }

            // Listing the folder also deletes .dropbox.device from it. The listing includes
            // yymanifest.xml itself, which VerifyMd5 allows for.
            List<ManifestEntry> packageFiles = EnumeratePackageFiles(_manifestDir);
            if (packageFiles.Count == 0)
            {
               return false;
            }

            if (!VerifyMd5(_manifestDir, packageFiles, files))
            {
               return false;
            }
               
            return true;
         }

         /// <summary>
         /// Builds and writes a new manifest for _directory. It returns false for an empty
         /// directory argument, an empty PEM file, a folder with no files, a file that could not be
         /// hashed, or a signing failure. An existing yymanifest.xml would be listed and hashed
         /// like any other file, which is why SignPackageCommand deletes it first.
         /// </summary>
         public static bool CreateManifest(string _directory, string _pemFile, string _passPhrase)
         {
            if (string.IsNullOrWhiteSpace(_directory))
            {
               return false;
            }

            string pem = File.ReadAllText(_pemFile);
            if (string.IsNullOrWhiteSpace(pem))
            {
               Console.WriteLine("failed to read certificate file:{0}", _pemFile);
               return false;
            }

            List<ManifestEntry> files = EnumeratePackageFiles(_directory);
            if (files.Count == 0)
            {
               return false;
            }

            if (!Md5PackageFiles(_directory, files))
            {
               return false;
            }

            if (!WriteManifest(pem, _passPhrase, _directory, files))
            {
               return false;
            }
            return true;
         }

         /// <summary>
         /// Lists every file in the folder and all its subfolders as a relative path with an empty
         /// MD5, in the order Directory.EnumerateFiles yields them, and the manifest keeps that
         /// order. The top-level .dropbox.device is deleted first so it is never listed;
         /// File.Delete does nothing when the file is absent.
         /// </summary>
         private static List<ManifestEntry> EnumeratePackageFiles(string _manifestDir)
         {
            List<ManifestEntry> files = new List<ManifestEntry>();
            File.Delete(Path.Combine(_manifestDir, @".dropbox.device"));
            foreach (string file in Directory.EnumerateFiles(_manifestDir, "*.*", SearchOption.AllDirectories))
            {
               ManifestEntry entry = new ManifestEntry();

               string relativePath = Path.GetRelativePath(_manifestDir, file);
               entry.filename = relativePath;
               files.Add(entry);
            }

            return files;
         }

         /// <summary>
         /// Fills in each entry's MD5 in place. Every entry is processed even after one fails, so
         /// all failures are logged, and the result is false if any entry failed.
         /// </summary>
         private static bool Md5PackageFiles(string _manifestDir, List<ManifestEntry> _files)
         {
            bool success = true;
            foreach (ManifestEntry file in _files)
            {
               string md5 = CalculateMd5(Path.Combine(_manifestDir, file.filename));
               if (!string.IsNullOrWhiteSpace(md5))
               {
                  file.md5 = md5;
               }
               else
               {
                  Console.WriteLine("Md5PackageFiles error:{0}", md5);
                  success = false;
               }
            }
            return success;
         }

         /// <summary>
         /// Writes a files element that holds one file element per entry, with an md5 attribute and
         /// the relative path as text, followed by Signature and PublicKey. The signed text puts
         /// each filename and its MD5 on separate "\r\n"-ended lines, in list order. For entries
         /// a.txt and b.png it is "a.txt\r\n&lt;md5 a&gt;\r\nb.png\r\n&lt;md5 b&gt;\r\n". Nothing
         /// is written if signing fails.
         /// </summary>
         private static bool WriteManifest(string _pemText, string _passphrase, string _manifestDir, List<ManifestEntry> _files)
         {
            StringBuilder md5StringBuilder = new StringBuilder();
            XmlDocument xmlDoc = new XmlDocument();
            XmlElement rootNode = xmlDoc.CreateElement("files");
            xmlDoc.AppendChild(rootNode);

            foreach (ManifestEntry entry in _files)
            {
               XmlElement xmlFileElement = xmlDoc.CreateElement("file");
               xmlFileElement.SetAttribute("md5", entry.md5);
               xmlFileElement.InnerText = entry.filename;

               rootNode.AppendChild(xmlFileElement);

               md5StringBuilder.AppendFormat("{0}\r\n", entry.filename);
               md5StringBuilder.AppendFormat("{0}\r\n", entry.md5);
            }

            string md5Signing = md5StringBuilder.ToString();
            string publicKey;
            string signature = SignRSA_SHA1(_pemText, md5Signing, _passphrase, out publicKey);
            if (string.IsNullOrEmpty(signature))
            {
               Console.WriteLine("Marketplace_Package_SigningError");
               return false;
            }

            XmlElement xmlSignatureElement = xmlDoc.CreateElement("Signature");
            xmlSignatureElement.InnerText = signature;

            XmlElement xmlPublicKeyElement = xmlDoc.CreateElement("PublicKey");
            xmlPublicKeyElement.InnerText = publicKey;
            rootNode.AppendChild(xmlSignatureElement);
            rootNode.AppendChild(xmlPublicKeyElement);

            string xmlfile = Path.Combine(_manifestDir, ManifestFile);
            XmlWriterSettings xmlSettings = new XmlWriterSettings();
            xmlSettings.Async = true;
            xmlSettings.Indent = true;
            xmlSettings.IndentChars = "\t";

            // The writer is flushed and closed before returning, so the manifest is complete on
            // disk before the caller compresses or verifies the folder.
            XmlWriter xmlWriter = XmlWriter.Create(xmlfile, xmlSettings);
            xmlDoc.WriteContentTo(xmlWriter);
            xmlWriter.Flush();
            xmlWriter.Close();
            return true;
         }

         /// <summary>
         /// Rebuilds the signed text from the manifest entries exactly as WriteManifest built it.
         /// Filenames and hashes must therefore read in the manifest exactly as they did when
         /// signed.
         /// </summary>
         private static bool VerifySignature(string _signature, string _publicKey, List<ManifestEntry> _files)
         {
            StringBuilder md5StringBuilder = new();
            foreach (ManifestEntry entry in _files)
            {
               md5StringBuilder.AppendFormat("{0}\r\n", entry.filename);
               md5StringBuilder.AppendFormat("{0}\r\n", entry.md5);
            }
            return VerifySignature(md5StringBuilder.ToString(), _signature, _publicKey);
         }

         /// <summary>
         /// Returns true only when the signature matches. The message is first reduced to its
         /// uppercase hex MD5, and those 32 characters, encoded as UTF-8, are what SHA-1withRSA
         /// checks. Bad hex, bad Base64, a PEM object that is not a key parameter, or a mismatch
         /// all end as false, and any exception is logged.
         /// </summary>
         public static bool VerifySignature(string _message, string _signature, string _publicKey)
         {
            bool bVerified = false;

            try
            {
               string messageToSignature = Md5HashString(_message);

               //Sent as a hex string, now convert this to an RSA public key
               byte[] pem = HexStringToByteArray(_publicKey);
               var pemReader = new PemReader(new StringReader(Encoding.UTF8.GetString(pem)));
               AsymmetricKeyParameter publicObject = (AsymmetricKeyParameter)pemReader.ReadObject();

               byte[] signature = Convert.FromBase64String(_signature);

               ISigner signer = SignerUtilities.GetSigner("SHA-1withRSA");
               byte[] messageBytes = Encoding.UTF8.GetBytes(messageToSignature);

               // false selects verification with the public key; SignRSA_SHA1 passes true with the
               // private key.
               signer.Init(false, publicObject);
               signer.BlockUpdate(messageBytes, 0, messageBytes.Length);
               bVerified = signer.VerifySignature(signature);
            }
            catch(System.Exception ex)
            {
               Console.WriteLine("VerifySignature:{0}", ex.Message);
            }

            return bVerified;
         }

         /// <summary>
         /// Turns each pair of hex digits into one byte, so "0AFF" gives {0x0A, 0xFF}, and either
         /// letter case is accepted. An odd-length string makes the last Substring throw, which
         /// VerifySignature's catch turns into false.
         /// </summary>
         static byte[] HexStringToByteArray(string hex)
         {
            int len = hex.Length;
            byte[] bytes = new byte[len / 2];

            for (int i = 0; i < len; i += 2)
            {
               bytes[i / 2] = Convert.ToByte(hex.Substring(i, 2), 16);
            }

            return bytes;
         }

         /// <summary>
         /// Compares the folder listing with the manifest. The folder must hold exactly one more
         /// file than the manifest lists, so 3 entries need 4 files on disk. Each listed file is
         /// then hashed again and compared, stopping at the first mismatch or unreadable file.
         /// </summary>
         private static bool VerifyMd5(string _manifestDir, List<ManifestEntry> _packageFiles, List<ManifestEntry> _manifestFiles)
         {
            int expectedFileCount = _manifestFiles.Count;

            //Sanity check the file count (must add 1 to expected for the XML)
            // Although we create a manifest we still a file check as there could (in theory) be any package
            // insertion attempts to the package we are verifying
            int dropboxdotdevice = _packageFiles.FindIndex(delegate (ManifestEntry _f) { return _f.filename == @".dropbox.device"; });
            if (dropboxdotdevice != -1)
            {
               _packageFiles.RemoveAt(dropboxdotdevice);
            }

            int actualFileCount = _packageFiles.Count - 1;
            if (actualFileCount != expectedFileCount)
            {
               Console.WriteLine("file count mismatch: expected:{0} found:{1}", expectedFileCount, actualFileCount);
               // Names are compared with '/' separators, so the same path written with '\\' does
               // not show up as both missing and extra. yymanifest.xml is dropped from the extras
               // because it is never listed in itself.
               List<string> manifestFiles = _manifestFiles.Select(_f => _f.filename.Replace('\\', '/')).ToList();
               List<string> packageFiles = _packageFiles.Select(_f => _f.filename.Replace('\\', '/')).ToList();
               List<string> missingFiles = manifestFiles.Except(packageFiles).ToList();
               List<string> extraFiles = packageFiles.Except(manifestFiles).ToList();
               extraFiles.Remove(ManifestFile);

               if (missingFiles.Any())
               {
                  Console.WriteLine("Files listed in manifest but missing from the package:");
                  foreach (string missingFile in missingFiles)
                  {
                     Console.WriteLine("\t" + missingFile);
                  }
               }

               if (extraFiles.Any())
               {
                  Console.WriteLine("Files in the package but not listed in manifest:");
                  foreach (string extraFile in extraFiles)
                  {
                     Console.WriteLine("\t" + extraFile);
                  }
               }

               return false;
            }

            bool bad = false;
            foreach (ManifestEntry entry in _manifestFiles)
            {
               string md5 = CalculateMd5(Path.Combine(_manifestDir, entry.filename));
               if (!string.IsNullOrWhiteSpace(md5))
               {
                  // The comparison ignores case, so a manifest with lowercase hex hashes is also
                  // accepted.
                  if (!md5.Equals(entry.md5, StringComparison.OrdinalIgnoreCase))
                  {
                     bad = true;
                     Console.WriteLine("Md5 mismatch for file {0}", entry.filename);
                     break;
                  }
               }
               else
               {
                  bad = true;
                  Console.WriteLine("file in manifest listing could not be loaded : {0}", entry.filename);
                  break;
               }
            }

            return !bad;

         }

         /// <summary>
         /// Reads the whole file into memory and returns its MD5 as 32 uppercase hex digits.
         /// Backslashes become '/' first, so a path built from a manifest name that uses '\\' still
         /// resolves where '/' is the only separator.
         /// </summary>
         public static string CalculateMd5(string _file)
         {
            _file = _file.Replace('\\', '/');
            byte[] objFileData = File.ReadAllBytes(_file);
            if (objFileData == null)
            {
               return null;
            }
            // Calculateing the MD5 Checksum
            return MD5ByteArrayToString(MD5.Create().ComputeHash(objFileData));
         }

         /// <summary>
         /// Writes two uppercase hex digits per byte, so {0x0A, 0xFF} gives "0AFF", the same form
         /// that Md5HashString and ByteArrayToHexString produce.
         /// </summary>
         private static string MD5ByteArrayToString(byte[] _hex)
         {
            StringBuilder sb = new StringBuilder();
            foreach (byte b in _hex)
            {
               sb.AppendFormat("{0:X2}", b);
            }
            return sb.ToString();
         }

         /// <summary>
         /// Reads the key pair from the PEM text using the passphrase and signs the uppercase hex
         /// MD5 of _message with SHA-1withRSA. It returns the signature as Base64 and puts the
         /// matching public key in _publicKeyResult. Any exception is logged, and if it happens
         /// before the signature is made, null is returned; WriteManifest treats a null or empty
         /// signature as failure.
         /// </summary>
         public static string SignRSA_SHA1(string _pemText, string _message, string _passphrase, out string _publicKeyResult)
         {
            string signature = null;
            _publicKeyResult = null;

            try
            {
               AsymmetricCipherKeyPair keyPair;

               using (var reader = new StringReader(_pemText))
               {
                  var pemReader = new PemReader(reader, new Password(_passphrase.ToCharArray()));
                  keyPair = (AsymmetricCipherKeyPair)pemReader.ReadObject();
               }

               AsymmetricKeyParameter privateObject = keyPair.Private;

               // Hashing first means the RSA signature covers the 32-character digest text rather
               // than the manifest text itself; VerifySignature does the same.
               string message = Md5HashString(_message);
               byte[] messageBytes = Encoding.UTF8.GetBytes(message);

               ISigner signer = SignerUtilities.GetSigner("SHA-1withRSA");
               signer.Init(true, privateObject);

               signer.BlockUpdate(messageBytes, 0, messageBytes.Length);

               // Sign the MD5 string and return it as a base64 string to be added to the manifest xml file (public key also generated here)
               signature = Convert.ToBase64String(signer.GenerateSignature());
               _publicKeyResult = GetPublicKeyPEM(keyPair.Public);
            }
            catch (System.Exception e)
            {
               Console.WriteLine("Signing error: {0}", e.Message);
            }

            return signature;
         }

         /// <summary>
         /// Serialises the public key as PEM and returns the UTF-8 bytes of that text as uppercase
         /// hex, the form stored in PublicKey. VerifySignature reverses this with
         /// HexStringToByteArray and a PemReader.
         /// </summary>
         private static string GetPublicKeyPEM(AsymmetricKeyParameter _publicKey)
         {
            StringWriter stringWriter = new StringWriter();
            PemWriter writer = new PemWriter(stringWriter);
            writer.WriteObject(_publicKey);
            string ret = stringWriter.GetStringBuilder().ToString();
            ret = ret.Replace("\r", ""); //manifest loading on the recieving side breaks on the new line unless just \n....

            return ByteArrayToHexString(Encoding.UTF8.GetBytes(ret));
         }

         private static string ByteArrayToHexString(byte[] _bytes)
         {
            StringBuilder hexStringBuilder = new StringBuilder(_bytes.Length / 2);
            foreach (byte b in _bytes)
            {
               hexStringBuilder.AppendFormat("{0:X2}", b);
            }
            return hexStringBuilder.ToString();
         }

         /// <summary>
         /// Returns the MD5 of the input's UTF-8 bytes as 32 uppercase hex characters. This text,
         /// not the raw digest, is what gets signed and verified.
         /// </summary>
         private static string Md5HashString(string input)
         {
            StringBuilder result = new StringBuilder();
            using (MD5 md5 = MD5.Create())
            {
               byte[] messageAsBytes = Encoding.UTF8.GetBytes(input);
               byte[] inputHash = md5.ComputeHash(messageAsBytes);
               for (int i = 0; i < inputHash.Length; ++i)
               {
                  result.Append(inputHash[i].ToString("X2"));
               }
            }
            return result.ToString();
         }
      }
   }
}
