/*
 * Checks a package archive. The source must exist and be recognised by the loader as an archive;
 * it is then extracted into a fresh folder under the conversion root, and the manifest there is
 * verified. The conversion root is removed afterwards in one-shot mode with cleanup on. The result
 * is true only if extraction and verification both succeed.
 */
using System;
using System.Collections.Generic;
using System.IO;
using GMTool;
using SolbeTec.Plugins.MiscPlugins.MarketplacePackage;
using SolbeTec.Core.Utils;
using GMTool.Commands;

namespace ProjectTool.Commands.Signing;

class ValidatePackageCommand : ICommand
{
	public string Description => "Validate a package";

	public Dictionary<string, ICommand> Commands => null;

    public Dictionary<string, CommandArg> Args => mArgs;

	public bool Parse(string[] _params)
	{
		return false;
	}

	private static readonly Dictionary<string, CommandArg> mArgs = new Dictionary<string, CommandArg>(StringComparer.OrdinalIgnoreCase)
	{
		{
			"SOURCE",
			CommandArg.Mandatory("Path to Package")
		}
	};

	public bool Execute()
	{
		string text = mArgs["SOURCE"].Value;
		bool flag = GMTool.GMTool.IsOneShot && "TRUE" == GMTool.GMTool.GlobalArguments[GlobalArgs.CLEANUP].Value.ToUpper();
		if (!File.Exists(text))
		{
			Console.WriteLine("Package does not exist: " + text);
			return false;
		}
		bool flag2 = false;
		PackageInfo packageInfo = ProjectLoader.ExtractArchive(ref text);
		// A non-archive source is reported but still goes on to cleanup and returns false.
		if (packageInfo == null)
		{
			Console.WriteLine("Source is not an archive: {0}", text);
		}
		else
		{
			string path = Path.Combine(FormatsCommand.ConvRoot, "package_" + Random.Shared.Next(), Path.GetFileNameWithoutExtension(text));
			if (!Directory.Exists(path))
			{
				Directory.CreateDirectory(path);
			}
			string error = string.Empty;
			// YYMPS packages are extracted as zip files, while DPB and YYMP go through the 7z
			// extractor; other types leave flag2 false.
			switch (packageInfo.PackageType)
			{
			case PackageInfo.ePackageType.YYMPS:
				flag2 = ZipUtil.ExtractZipArchive(text, path, ref error);
				break;
			case PackageInfo.ePackageType.DPB:
			case PackageInfo.ePackageType.YYMP:
				flag2 = ZipUtil.Extract7zArchive(text, path, ref error);
				break;
			}
			if (flag2)
			{
				// Verification runs only on a successfully extracted folder.
				flag2 = ProjectTool.Commands.Signing.SigningCommands.Manifest.VerifyManifest(path);
			}
		}
		try
		{
			if (flag && Directory.Exists(FormatsCommand.ConvRoot))
			{
				Directory.Delete(FormatsCommand.ConvRoot, true);
			}
		}
		catch (Exception ex)
		{
			Console.WriteLine("ValidatePackage: Failed to cleanup - " + ex.Message);
			Console.WriteLine(ex.StackTrace);
		}

		return flag2;
	}
}
