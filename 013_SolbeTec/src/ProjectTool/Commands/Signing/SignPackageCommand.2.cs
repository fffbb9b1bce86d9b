/*
 * Signs a marketplace package by writing a fresh signed manifest into a folder. With no project
 * loaded, the source archive is extracted into a random folder under the conversion root; with a
 * project loaded, the source's folder, or else the project's folder, is signed in place. The old
 * yymanifest.xml is deleted, a new manifest is built from the certificate, and extracted archives
 * are zipped again to the destination.
 */
using System;
using System.Collections.Generic;
using System.IO;
using GMTool;
using SolbeTec.Plugins.MiscPlugins.MarketplacePackage;
using SolbeTec.Core.Utils;
using GMTool.Commands;

namespace ProjectTool.Commands.Signing;

class SignPackageCommand : ICommand
{
	public string Description => "Sign a Local Package";

	public Dictionary<string, ICommand> Commands => null;

    public Dictionary<string, CommandArg> Args => mArgs;

	/// <summary>
	/// Nothing is parsed here and false is returned; values are read from mArgs.
	/// </summary>
	public bool Parse(string[] _params)
	{
		return false;
	}

	private static readonly Dictionary<string, CommandArg> mArgs = new Dictionary<string, CommandArg>(StringComparer.OrdinalIgnoreCase)
	{
		{
			"SOURCE",
			CommandArg.Optional("Path to YYMPS or omit to sign current project")
		},
		{
			"DESTINATION",
			CommandArg.Optional("Path to Export YYMPS or omit to overwrite Source")
		},
		{
			"CERTIFICATEPATH",
			CommandArg.Mandatory("Marketplace Certificate Path")
		},
		{
			"CERTIFICATEPASSWORD",
			CommandArg.Mandatory("Marketplace Certificate Password")
		}
	};

	public bool Execute()
	{
		string text = mArgs["SOURCE"].Value;
		// An empty DESTINATION falls back to SOURCE, so the package is overwritten.
		string text2 = string.IsNullOrWhiteSpace(mArgs["DESTINATION"].Value) ? text : mArgs["DESTINATION"].Value;
		string text3 = mArgs["CERTIFICATEPATH"].Value;
		string text4 = mArgs["CERTIFICATEPASSWORD"].Value;
		// Cleanup needs one-shot mode and a CLEANUP value of "true" in any letter case.
		bool flag = GMTool.GMTool.IsOneShot && "TRUE" == GMTool.GMTool.GlobalArguments[GlobalArgs.CLEANUP].Value.ToUpper();
		bool flag2 = false;
		PackageInfo packageInfo = null;
		if (ProjectLoader.Project == null)
		{
			// SOURCE is passed by ref and may be changed by the extraction step.
			packageInfo = ProjectLoader.ExtractArchive(ref text);
		}
		if (packageInfo != null)
		{
			// For example, ConvRoot/package_42/MyPkg, keeping each run's extraction separate.
			string text5 = Path.Combine(FormatsCommand.ConvRoot, "package_" + Random.Shared.Next(), Path.GetFileNameWithoutExtension(text));
			string error = string.Empty;
			// Any other package type leaves flag2 false, so no signing happens.
			switch (packageInfo.PackageType)
			{
			case PackageInfo.ePackageType.YYMPS:
				flag2 = ZipUtil.ExtractZipArchive(text, text5, ref error);
				break;
			case PackageInfo.ePackageType.YYMP:
				flag2 = ZipUtil.Extract7zArchive(text, text5, ref error);
				break;
			}
			text = text5;
		}
		else if (ProjectLoader.Project != null)
		{
			text = Path.GetDirectoryName(string.IsNullOrWhiteSpace(text) ? ProjectLoader.Project.GetPath() : text);
			flag2 = true;
		}
		if (flag2 && !string.IsNullOrWhiteSpace(text))
		{
			string path = Path.Combine(text, "yymanifest.xml");
			if (File.Exists(path))
			{
				File.Delete(path);
			}
			flag2 = ProjectTool.Commands.Signing.SigningCommands.Manifest.CreateManifest(text, text3, text4);
			// Only extracted archives are compressed again; a loaded project keeps its signed
			// folder.
			if (flag2 && ProjectLoader.Project == null)
			{
				Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(text2)));
				if (File.Exists(text2))
				{
					File.Delete(text2);
				}
				ZipUtil.CompressDirectory(text, text2);
			}
		}
		try
		{
			// The whole conversion root is removed, and failures are only logged without changing
			// the result.
			if (flag && Directory.Exists(FormatsCommand.ConvRoot))
			{
				Directory.Delete(FormatsCommand.ConvRoot, true);
			}
		}
		catch (Exception ex)
		{
			Console.WriteLine("SignPackage: Failed to cleanup - " + ex.Message);
			Console.WriteLine(ex.StackTrace);
		}

		return flag2;
	}
}
