/*
 * Groups the signing subcommands and holds the manifest logic they share. Signing lists every file
 * in a package folder with its MD5 and builds a message of alternating name and hash lines. It
 * signs the MD5 of that message with RSA over SHA-1 using a PEM key, then writes the files,
 * signature and hex-encoded public key to yymanifest.xml. Verifying reads that XML back, checks
 * the signature against the embedded key, then compares the folder's files and hashes with the
 * manifest.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Xml;
using GMTool.Commands;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.OpenSsl;
using Org.BouncyCastle.Security;

namespace ProjectTool.Commands.Signing;

public class SigningCommands : ICommand
{
	public string Description => "Signing commands";

	private static readonly Dictionary<string, ICommand> mCommands = new Dictionary<string, ICommand>(StringComparer.OrdinalIgnoreCase)
	{
		{
			"CREATE",
			new CreateSigningCertificateCommand()
		},
		{
			"PACKAGE",
			new SignPackageCommand()
		},
		{
			"VERIFY",
			new VerifyCertificateCommand()
		},
		{
			"VALIDATE",
			new ValidatePackageCommand()
		}
	};

	public Dictionary<string, ICommand> Commands => mCommands;

	public Dictionary<string, CommandArg> Args => null;

	public bool Parse(string[] _params)
	{
		return false;
	}

	public bool Execute()
	{
		HelpCommand.WriteCommandHelp("SIGNING", this);
		return false;
	}

	/// <summary>
	/// Supplies the passphrase to the PEM reader; the array is cloned on the way in and out, so
	/// neither the caller nor the reader can change the stored copy.
	/// </summary>
	public class Password : IPasswordFinder
	{
		private readonly char[] password;

		public Password(char[] word)
		{
			password = (char[])word.Clone();
		}

		public char[] GetPassword()
		{
			return (char[])password.Clone();
		}
	}

	/// <summary>
	/// One manifest line: a path relative to the package folder and its MD5 as hex.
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
		public const string ManifestFile = "yymanifest.xml";

		public static bool VerifyManifest(string _manifestDir)
		{
			// Lines are rejoined with '\n', so the parsed text does not depend on the file's line
			// endings.
			string text = string.Join('\n', File.ReadAllLines(Path.Combine(_manifestDir, "yymanifest.xml")));
			XmlDocument xmlDocument = new XmlDocument();
			// With no resolver, external DTDs or entities are not fetched while parsing.
			xmlDocument.XmlResolver = null;
			XmlNodeList xmlNodeList;
			try
			{
				xmlDocument.LoadXml(text);
			}
			catch (Exception ex)
			{
				Console.WriteLine("Error reading manifest file: {0}\n{1}", text, ex.Message);
				return false;
			}
			// The document must have exactly one root element named files; anything else fails
			// without a message.
			xmlNodeList = xmlDocument.SelectNodes("files");
			if (1 != xmlNodeList.Count)
			{
				return false;
			}
			XmlNodeList childNodes = xmlNodeList.Item(0).ChildNodes;
			string text3;
			string text2 = (text3 = string.Empty);
			List<ManifestEntry> list = new List<ManifestEntry>();
			// A file child yields an entry from its text and md5 attribute. Signature and
			// PublicKey keep their text, with a later duplicate overwriting an earlier one. Other
			// elements are ignored.
			foreach (XmlNode item in childNodes)
			{
				string name = item.Name;
				if (!(name == "file"))
				{
					if (!(name == "Signature"))
					{
						if (name == "PublicKey")
						{
							text3 = item.InnerText;
						}
					}
					else
					{
						text2 = item.InnerText;
					}
				}
				else
				{
					string innerText = item.InnerText;
					string value = item.Attributes["md5"].Value;
					list.Add(new ManifestEntry(innerText, value));
				}
			}
			// The signature covers the entries in document order, so reordering file elements
			// breaks verification.
			if (!VerifySignature(text2, text3, list))
			{
				Console.WriteLine("Failed to verify manifest signature {0}", _manifestDir);
				return false;
			}
			List<ManifestEntry> list2 = EnumeratePackageFiles(_manifestDir);
			if (list2.Count == 0)
			{
				return false;
			}
			if (!VerifyMd5(_manifestDir, list2, list))
			{
				return false;
			}
			return true;
		}

		public static bool CreateManifest(string _directory, string _pemFile, string _passPhrase)
		{
			if (string.IsNullOrWhiteSpace(_directory))
			{
				return false;
			}
			// The certificate text must not be blank; ReadAllText itself throws if the file is
			// missing.
			string text = File.ReadAllText(_pemFile);
			if (string.IsNullOrWhiteSpace(text))
			{
				Console.WriteLine("failed to read certificate file:{0}", _pemFile);
				return false;
			}
			List<ManifestEntry> list = EnumeratePackageFiles(_directory);
			// Drops any manifest already in the folder from the list, so the new manifest never
			// names itself.
			list.RemoveAll((ManifestEntry _f) => _f.filename == "yymanifest.xml");
			if (list.Count == 0)
			{
				return false;
			}
			if (!Md5PackageFiles(_directory, list))
			{
				return false;
			}
			if (!WriteManifest(text, _passPhrase, _directory, list))
			{
				return false;
			}
			return true;
		}

		private static List<ManifestEntry> EnumeratePackageFiles(string _manifestDir)
		{
			List<ManifestEntry> list = new List<ManifestEntry>();
			// Deletes this file from the folder's top level before listing; File.Delete does
			// nothing if it is absent, so a top-level copy is never listed.
			File.Delete(Path.Combine(_manifestDir, ".dropbox.device"));
			foreach (string item in Directory.EnumerateFiles(_manifestDir, "*.*", SearchOption.AllDirectories))
			{
				ManifestEntry manifestEntry = new ManifestEntry();
				// Paths are made relative to the folder, e.g. dir/sub/a.txt under dir becomes
				// sub/a.txt, with the platform's separator.
				string text = Path.GetRelativePath(_manifestDir, item);
				manifestEntry.filename = text;
				list.Add(manifestEntry);
			}
			return list;
		}

		private static bool Md5PackageFiles(string _manifestDir, List<ManifestEntry> _files)
		{
			// Keeps going after a failure so every file gets a hash attempt; one blank hash makes
			// the whole result false.
			bool result = true;
			foreach (ManifestEntry _file in _files)
			{
				string text = CalculateMd5(Path.Combine(_manifestDir, _file.filename));
				if (!string.IsNullOrWhiteSpace(text))
				{
					_file.md5 = text;
					continue;
				}
				Console.WriteLine("Md5PackageFiles error:{0}", text);
				result = false;
			}
			return result;
		}

		private static bool WriteManifest(string _pemText, string _passphrase, string _manifestDir, List<ManifestEntry> _files)
		{
			// The signed message is built in the same order as the XML, two \r\n-terminated lines
			// per file, e.g. "a.txt\r\n<hash>\r\n"; VerifySignature rebuilds it the same way.
			StringBuilder stringBuilder = new StringBuilder();
			XmlDocument xmlDocument = new XmlDocument();
			XmlElement xmlElement = xmlDocument.CreateElement("files");
			xmlDocument.AppendChild(xmlElement);
			foreach (ManifestEntry _file in _files)
			{
				XmlElement xmlElement2 = xmlDocument.CreateElement("file");
				xmlElement2.SetAttribute("md5", _file.md5);
				xmlElement2.InnerText = _file.filename;
				xmlElement.AppendChild(xmlElement2);
				stringBuilder.AppendFormat("{0}\r\n", _file.filename);
				stringBuilder.AppendFormat("{0}\r\n", _file.md5);
			}
			string text = stringBuilder.ToString();
			string publicKeyResult;
			// A null or empty signature means key loading or signing failed, and then no manifest
			// is written.
			string text2 = SignRSA_SHA1(_pemText, text, _passphrase, out publicKeyResult);
			if (string.IsNullOrEmpty(text2))
			{
				Console.WriteLine("Marketplace_Package_SigningError");
				return false;
			}
			XmlElement xmlElement3 = xmlDocument.CreateElement("Signature");
			xmlElement3.InnerText = text2;
			XmlElement xmlElement4 = xmlDocument.CreateElement("PublicKey");
			xmlElement4.InnerText = publicKeyResult;
			xmlElement.AppendChild(xmlElement3);
			xmlElement.AppendChild(xmlElement4);
			string path = Path.Combine(_manifestDir, "yymanifest.xml");
			XmlWriterSettings settings = new XmlWriterSettings
			{
				Async = true,
				Indent = true,
				IndentChars = "\t"
			};
			// Writes with tab indentation, over any existing file at the path.
			XmlWriter xmlWriter = XmlWriter.Create(path, settings);
			xmlDocument.WriteContentTo(xmlWriter);
			xmlWriter.Flush();
			xmlWriter.Close();
			return true;
		}

		/// <summary>
		/// Rebuilds the exact message WriteManifest signed from the parsed entries, then hands it
		/// to the string overload.
		/// </summary>
		private static bool VerifySignature(string _signature, string _publicKey, List<ManifestEntry> _files)
		{
			StringBuilder stringBuilder = new StringBuilder();
			foreach (ManifestEntry _file in _files)
			{
				stringBuilder.AppendFormat("{0}\r\n", _file.filename);
				stringBuilder.AppendFormat("{0}\r\n", _file.md5);
			}
			return VerifySignature(stringBuilder.ToString(), _signature, _publicKey);
		}

		/// <summary>
		/// Mirrors SignRSA_SHA1: the public-key hex is decoded to PEM text, and the RSA SHA-1
		/// signature is checked against the UTF-8 bytes of the message's uppercase MD5 hex. Any
		/// exception, such as bad hex, bad Base64 or a PEM object that is not a key, is printed and
		/// gives false.
		/// </summary>
		public static bool VerifySignature(string _message, string _signature, string _publicKey)
		{
			bool result = false;
			try
			{
				string s = Md5HashString(_message);
				byte[] bytes = HexStringToByteArray(_publicKey);
				AsymmetricKeyParameter key = (AsymmetricKeyParameter)new PemReader(new StringReader(Encoding.UTF8.GetString(bytes))).ReadObject();
				byte[] sig = Convert.FromBase64String(_signature);
				ISigner signer = SignerUtilities.GetSigner("SHA-1withRSA");
				byte[] bytes2 = Encoding.UTF8.GetBytes(s);
				signer.Init(false, key);
				signer.BlockUpdate(bytes2, 0, bytes2.Length);
				return signer.VerifySignature(sig);
			}
			catch (Exception ex)
			{
				Console.WriteLine("VerifySignature:{0}", ex.Message);
				return result;
			}
		}

		/// <summary>
		/// Turns pairs of hex digits into bytes, e.g. "4A2F" gives 0x4A, 0x2F; it expects an even
		/// number of digits, and Convert.ToByte throws on non-hex characters.
		/// </summary>
		private static byte[] HexStringToByteArray(string hex)
		{
			int length = hex.Length;
			byte[] array = new byte[length / 2];
			for (int i = 0; i < length; i += 2)
			{
				array[i / 2] = Convert.ToByte(hex.Substring(i, 2), 16);
			}
			return array;
		}

		/// <summary>
		/// Compares the folder with the manifest, first by file count and then by the hash of each
		/// listed file, stopping at the first bad file.
		/// </summary>
		private static bool VerifyMd5(string _manifestDir, List<ManifestEntry> _packageFiles, List<ManifestEntry> _manifestFiles)
		{
			int count = _manifestFiles.Count;
			int num = _packageFiles.FindIndex((ManifestEntry _f) => _f.filename == ".dropbox.device");
			if (num != -1)
			{
				_packageFiles.RemoveAt(num);
			}
			// One is taken off the package count for yymanifest.xml itself, which CreateManifest
			// leaves out; e.g. a manifest of 3 files needs 4 files in the folder.
			int num2 = _packageFiles.Count - 1;
			if (num2 != count)
			{
				Console.WriteLine("file count mismatch: expected:{0} found:{1}", count, num2);
				// On a count mismatch, both lists are compared with '/' separators so path style
				// does not hide matches. The difference is printed both ways, with yymanifest.xml
				// dropped from the extras.
				List<string> first = _manifestFiles.Select((ManifestEntry _f) => _f.filename.Replace('\\', '/')).ToList();
				List<string> second = _packageFiles.Select((ManifestEntry _f) => _f.filename.Replace('\\', '/')).ToList();
				List<string> list = first.Except(second).ToList();
				List<string> list2 = second.Except(first).ToList();
				list2.Remove("yymanifest.xml");
				if (list.Any())
				{
					Console.WriteLine("Files listed in manifest but missing from the package:");
					foreach (string item in list)
					{
						Console.WriteLine("\t" + item);
					}
				}
				if (list2.Any())
				{
					Console.WriteLine("Files in the package but not listed in manifest:");
					foreach (string item2 in list2)
					{
						Console.WriteLine("\t" + item2);
					}
				}
				return false;
			}
			bool flag = false;
			foreach (ManifestEntry _manifestFile in _manifestFiles)
			{
				// Hashes are compared ignoring case; the loop breaks on the first mismatch or
				// unreadable file, so only that file is reported.
				string text = CalculateMd5(Path.Combine(_manifestDir, _manifestFile.filename));
				if (!string.IsNullOrWhiteSpace(text))
				{
					if (text.Equals(_manifestFile.md5, StringComparison.OrdinalIgnoreCase))
					{
						continue;
					}
					flag = true;
					Console.WriteLine("Md5 mismatch for file {0}", _manifestFile.filename);
				}
				else
				{
					flag = true;
					Console.WriteLine("file in manifest listing could not be loaded : {0}", _manifestFile.filename);
				}
				break;
			}
			return !flag;
		}

		public static string CalculateMd5(string _file)
		{
			// Backslashes become '/', so manifest paths written with '\\' also open where only '/'
			// separates directories.
			_file = _file.Replace('\\', '/');
			byte[] array = File.ReadAllBytes(_file);
			if (array == null)
			{
				return null;
			}
			return MD5ByteArrayToString(MD5.Create().ComputeHash(array));
		}

		/// <summary>
		/// Uppercase hex, two digits per byte: 32 characters for MD5's 16 bytes.
		/// </summary>
		private static string MD5ByteArrayToString(byte[] _hex)
		{
			StringBuilder stringBuilder = new StringBuilder();
			byte[] array = _hex;
			foreach (byte b in array)
			{
				stringBuilder.AppendFormat("{0:X2}", b);
			}
			return stringBuilder.ToString();
		}

		/// <summary>
		/// Loads a PEM key pair, decrypting it with the passphrase, and signs the UTF-8 bytes of
		/// the message's uppercase MD5 hex with RSA over SHA-1, returning Base64. On success, the
		/// hex-encoded public key comes back through the out parameter. On a failure while loading
		/// or signing, such as a wrong passphrase or a PEM that is not a key pair, the error is
		/// printed and null is returned.
		/// </summary>
		public static string SignRSA_SHA1(string _pemText, string _message, string _passphrase, out string _publicKeyResult)
		{
			string text = null;
			_publicKeyResult = null;
			try
			{
				AsymmetricCipherKeyPair asymmetricCipherKeyPair;
				using (StringReader input = new StringReader(_pemText))
				{
					PemReader pemReader = new PemReader(input, new Password(_passphrase.ToCharArray()));
					asymmetricCipherKeyPair = (AsymmetricCipherKeyPair)pemReader.ReadObject();
				}
				AsymmetricKeyParameter privateKey = asymmetricCipherKeyPair.Private;
				string s = Md5HashString(_message);
				byte[] bytes = Encoding.UTF8.GetBytes(s);
				ISigner signer = SignerUtilities.GetSigner("SHA-1withRSA");
				signer.Init(true, privateKey);
				signer.BlockUpdate(bytes, 0, bytes.Length);
				text = Convert.ToBase64String(signer.GenerateSignature());
				_publicKeyResult = GetPublicKeyPEM(asymmetricCipherKeyPair.Public);
			}
			catch (Exception ex)
			{
				Console.WriteLine("Signing error: {0}", ex.Message);
			}
			return text;
		}

		/// <summary>
		/// Writes the public key as PEM, strips '\r' so the text matches on every platform, and
		/// hex-encodes its UTF-8 bytes; VerifySignature reverses this.
		/// </summary>
		private static string GetPublicKeyPEM(AsymmetricKeyParameter _publicKey)
		{
			StringWriter stringWriter = new StringWriter();
			PemWriter pemWriter = new PemWriter(stringWriter);
			pemWriter.WriteObject(_publicKey);
			string text = stringWriter.GetStringBuilder().ToString();
			text = text.Replace("\r", "");
			return ByteArrayToHexString(Encoding.UTF8.GetBytes(text));
		}

		private static string ByteArrayToHexString(byte[] _bytes)
		{
			StringBuilder stringBuilder = new StringBuilder(_bytes.Length / 2);
			byte[] array = _bytes;
			foreach (byte b in array)
			{
				stringBuilder.AppendFormat("{0:X2}", b);
			}
			return stringBuilder.ToString();
		}

		/// <summary>
		/// The UTF-8 MD5 of a string as uppercase hex; this string, not the raw message, is what
		/// gets signed.
		/// </summary>
		private static string Md5HashString(string input)
		{
			StringBuilder stringBuilder = new StringBuilder();
			using (MD5 mD = MD5.Create())
			{
				byte[] array = mD.ComputeHash(Encoding.UTF8.GetBytes(input));
				for (int i = 0; i < array.Length; i++)
				{
					stringBuilder.Append(array[i].ToString("X2"));
				}
			}
			return stringBuilder.ToString();
		}
	}
}
