/*
 * Signs a marketplace package with a certificate. The input is either a package archive given as
 * SOURCE, when no project is loaded, or the folder of the loaded project. An archive is extracted
 * into a randomly named folder under FormatsCommand.ConvRoot. Any old yymanifest.xml is deleted,
 * Manifest.CreateManifest builds a new one, and for archives the folder is zipped back to
 * DESTINATION. With the global CLEANUP argument set to TRUE, the whole ConvRoot folder is removed
 * afterwards.
 */
using GMTool.Commands;
using GMTool;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using SolbeTec;
using SolbeTec.Core.Utils;
using System.IO;
using SolbeTec.Plugins.MiscPlugins.MarketplacePackage;

namespace ProjectTool.Commands.Signing
{
   internal class SignPackageCommand : ICommand
   {
      public string Description => "Sign a Local Package";

      public bool Parse(string[] _params)
      {
         return false;
      }

      public Dictionary<string, ICommand> Commands => null;

      public Dictionary<string, CommandArg> Args => mArgs;

      public Task<bool> Execute()
      {
         string src = mArgs["SOURCE"].Value;
         // An empty or whitespace DESTINATION falls back to SOURCE, so the signed archive
         // overwrites the input.
         string dst = string.IsNullOrWhiteSpace(mArgs["DESTINATION"].Value) ? src : mArgs["DESTINATION"].Value;
         string certpath = mArgs["CERTIFICATEPATH"].Value;
         string certpass = mArgs["CERTIFICATEPASSWORD"].Value;
         // Upper-casing makes "true", "True" and "TRUE" all enable cleanup.
         bool cleanup = "TRUE" == GMTool.GMTool.GlobalArguments[GlobalArgs.CLEANUP].Value.ToUpper();

         bool bSuccess = false;

         PackageInfo packageInfo = null;
         if (ProjectLoader.Project == null)
         {
            // src is passed by ref, so ExtractArchive can change it; a null result with no project
            // leaves bSuccess false and skips signing.
            packageInfo = ProjectLoader.ExtractArchive(ref src);
         }

         if (packageInfo != null)
         {
            // The random number segment gives each run its own folder under ConvRoot unless two
            // draws repeat.
            string extractionFolder = Path.Combine(FormatsCommand.ConvRoot, "package_" + Random.Shared.Next(), Path.GetFileNameWithoutExtension(src));
            string error = string.Empty;
            // Any other package type leaves bSuccess false, so nothing is signed.
            switch (packageInfo.PackageType)
            {
               case PackageInfo.ePackageType.YYMPS:
                  bSuccess = ZipUtil.ExtractZipArchive(src, extractionFolder, ref error);
                  break;
               case PackageInfo.ePackageType.YYMP:
                  bSuccess = ZipUtil.Extract7zArchive(src, extractionFolder, ref error);
                  break;
            }

            // src points at the extraction folder even when extraction failed; bSuccess guards the
            // later steps.
            src = extractionFolder;
         }
         else if (ProjectLoader.Project != null)
         {
            // The directory containing the given path, or the project file, is what gets signed.
            src = Path.GetDirectoryName(string.IsNullOrWhiteSpace(src) ? ProjectLoader.Project.GetPath() : src);
            bSuccess = true;
         }


         if (bSuccess && !string.IsNullOrWhiteSpace(src))
         {
            //clean out previous calls to the signing tool
            string manifestFile = Path.Combine(src, @"yymanifest.xml");
            if (File.Exists(manifestFile))
            {
               File.Delete(manifestFile);
            }

            //Do the actual signing work
            bSuccess = Signing.SigningCommands.Manifest.CreateManifest(src, certpath, certpass);

            // Only archives are repacked; a project folder keeps its new manifest in place.
            if (bSuccess && ProjectLoader.Project == null) //zip file....
            {
               // The parent of dst is created and any existing file removed so CompressDirectory
               // can write a fresh archive.
               Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(dst)));

               if (File.Exists(dst))
               {
                  File.Delete(dst);
               }

               ZipUtil.CompressDirectory(src, dst);
            }
         }

         try
         {
            // This deletes all of ConvRoot, not just this run's folder; a failure is only logged
            // and does not change the returned result.
            if (cleanup && Directory.Exists(FormatsCommand.ConvRoot))
            {
               Directory.Delete(FormatsCommand.ConvRoot, true);
            }
         }
         catch (Exception ex)
         {
            Console.WriteLine("SignPackage: Failed to cleanup - " + ex.Message);
            Console.WriteLine(ex.StackTrace);
         }
         return Task.FromResult(bSuccess);
      }
      /// <summary>
      /// Keys match case-insensitively, so "source" and "SOURCE" find the same entry.
      /// </summary>
      static readonly Dictionary<string, CommandArg> mArgs = new Dictionary<string, CommandArg>(StringComparer.OrdinalIgnoreCase)
      {
         { "SOURCE", CommandArg.Optional("Path to YYMPS or omit to sign current project") },
         { "DESTINATION", CommandArg.Optional("Path to Export YYMPS or omit to overwrite Source") },
         { "CERTIFICATEPATH", CommandArg.Mandatory("Marketplace Certificate Path") },
         { "CERTIFICATEPASSWORD", CommandArg.Mandatory("Marketplace Certificate Password") },
      };
   }
}
