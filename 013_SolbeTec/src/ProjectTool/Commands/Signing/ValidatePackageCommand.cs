/*
 * Checks a package archive against its signed manifest. The file must exist and be recognised by
 * ProjectLoader.ExtractArchive. It is then unpacked into a random folder under
 * FormatsCommand.ConvRoot, using zip for YYMPS and 7z for YYMPPS and YYMP, and that folder is
 * passed to SigningCommands.Manifest.VerifyManifest. The result is true only when extraction and
 * verification both succeed. When the global CLEANUP flag is "TRUE", ConvRoot is deleted
 * afterwards either way.
 */
using GMTool;
using GMTool.Commands;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.IO;
using SolbeTec.Plugins.MiscPlugins.MarketplacePackage;
using SolbeTec.Core.Utils;

namespace ProjectTool.Commands.Signing
{
   internal class ValidatePackageCommand : ICommand
   {
      public string Description => "Validate a package";

      public bool Parse(string[] _params)
      {
         return false;
      }

      public Dictionary<string, ICommand> Commands => null;

      public Dictionary<string, CommandArg> Args => mArgs;

      public Task<bool> Execute()
      {
         string src = mArgs["SOURCE"].Value;
         bool cleanup = "TRUE" == GMTool.GMTool.GlobalArguments[GlobalArgs.CLEANUP].Value.ToUpper();

         if (!File.Exists(src))
         {
            Console.WriteLine("Package does not exist: " + src);
            return Task.FromResult(false);
         }

         bool bSuccess = false;
         // ExtractArchive takes src by reference and may replace it; the folder name and the
         // extraction below use the updated path.
         PackageInfo packageInfo = ProjectLoader.ExtractArchive(ref src);
         if (packageInfo == null)
         {
            Console.WriteLine("Source is not an archive: {0}", src);
         }
         else
         {
            // The random number keeps runs in separate folders, and the last folder is the
            // archive's name without its extension.
            string extractionFolder = Path.Combine(FormatsCommand.ConvRoot, "package_" + Random.Shared.Next(), Path.GetFileNameWithoutExtension(src));
            if (!Directory.Exists(extractionFolder))
            {
               Directory.CreateDirectory(extractionFolder);
            }

            string error = string.Empty;
            // Any other package type leaves bSuccess false, so the package is reported as failing
            // without any verification.
            switch (packageInfo.PackageType)
            {
               case PackageInfo.ePackageType.YYMPS:
                  bSuccess = ZipUtil.ExtractZipArchive(src, extractionFolder, ref error);
                  break;
               case PackageInfo.ePackageType.YYMPPS:
               case PackageInfo.ePackageType.YYMP:
                  bSuccess = ZipUtil.Extract7zArchive(src, extractionFolder, ref error);
                  break;
            }

            if (bSuccess)
            {
               bSuccess = SigningCommands.Manifest.VerifyManifest(extractionFolder);
            }
         }
         try
         {
            // Deletes all of ConvRoot, not only this run's folder. A failure here is logged and
            // leaves the result unchanged.
            if (cleanup && Directory.Exists(FormatsCommand.ConvRoot))
            {
               Directory.Delete(FormatsCommand.ConvRoot, true);
            }
         }
         catch (Exception ex)
         {
            Console.WriteLine("ValidatePackage: Failed to cleanup - " + ex.Message);
            Console.WriteLine(ex.StackTrace);
         }

         return Task.FromResult(bSuccess);
      }

      static readonly Dictionary<string, CommandArg> mArgs = new Dictionary<string, CommandArg>(StringComparer.OrdinalIgnoreCase)
      {
         { "SOURCE", CommandArg.Mandatory("Path to Package") },
      };
   }
}
