/*
 * Checks that a passphrase opens a PEM certificate file: it reads the key pair with the passphrase
 * and reports a match if a private key comes out.
 */
using System;
using System.Collections.Generic;
using System.IO;
using GMTool;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.OpenSsl;
using GMTool.Commands;

namespace ProjectTool.Commands.Signing;

class VerifyCertificateCommand : ICommand
{
	public string Description => "Verify a certificate";

	public Dictionary<string, ICommand> Commands => null;

    public Dictionary<string, CommandArg> Args => mArgs;

	public bool Parse(string[] _params)
	{
		return false;
	}

	private static readonly Dictionary<string, CommandArg> mArgs = new Dictionary<string, CommandArg>(StringComparer.OrdinalIgnoreCase)
	{
		{
			"CERTIFICATEPATH",
			CommandArg.Optional("Marketplace Certificate Path")
		},
		{
			"CERTIFICATEPASSWORD",
			CommandArg.Optional("Marketplace Certificate Password")
		}
	};

	public bool Execute()
	{
		bool result = false;
		string text = mArgs["CERTIFICATEPASSWORD"].Value;
		string text2 = mArgs["CERTIFICATEPATH"].Value;
		// A missing file fails here, before any parsing or passphrase check.
		if (!File.Exists(text2))
		{
			Console.WriteLine("Certificate at '" + text2 + "' does not exist");
			return result;
		}
		Console.WriteLine("Verifying passphrase with certificate at: " + text2);
		string pemText = File.ReadAllText(text2);
		try
		{
			using (StringReader reader = new StringReader(pemText))
			{
				// Any exception from reading or casting, as with a wrong passphrase or a PEM
				// object that is not a key pair, leaves result false, and only the final message
				// is printed.
				result = ((AsymmetricCipherKeyPair)new PemReader(reader, new ProjectTool.Commands.Signing.SigningCommands.Password(text.ToCharArray())).ReadObject()).Private != null;
			}
		}
		catch (Exception)
		{
		}
		Console.WriteLine("Certificate passphrase " + (result ? "matches." : "does NOT match."));
		return result;
	}
}
