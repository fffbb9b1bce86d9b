using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.IO;
using System.Linq;
using System.Reflection;
using GMSCJsonLibrary.Versioning;
using SolbeTec.Core.Utils;
using SolbeTec.Plugins.MiscPlugins.MarketplacePackage;
using YYResources = SolbeTec.Resources;
using GMTool;
using SolbeTec.Resources;
using SolbeTec.Resources.Prefabs;
using SolbeTec.Resources.YYPSerialiser;
using SolbeTec.Resources.YYPSerialiser.ExceptionTypes;
using SolbeTec.Resources.YYPSerialiser.Versioning;
using ProjectTool.Commands;
using SharpCompress.Archives;
using SharpCompress.Archives.SevenZip;
using SharpCompress.Common;
using SharpCompress.Readers;

namespace ProjectTool
{
    /// <summary>
    /// Manages the loading, storing and conversion of Projects
    /// </summary>
    public static class ProjectLoader
    {
        /// <summary>
        /// Order matters. Load reaches the VERS and VERS0 formats as Formats[0] and Formats[1]. Its
        /// candidate list keeps this order, reversed for older projects, and GetProjectFormat
        /// returns the first name match.
        /// </summary>
        private static List<IProjectFormat> Formats = new List<IProjectFormat>
        {
            new VERSFormat(),
            new VERS0Format(),
            new NOV23Format(),
            new AUG23Format(),
            new JUN23Format(),
            new LTS22Format(),
            new MVCFormat(),
            new GMXFormat()
        };
        /// <summary>
        /// Shared state: Create, Load, Save, Export and Close all act on this one project, and Load
        /// replaces it as it converts.
        /// </summary>
        public static IProject Project = null;
        public static LoadResult ProjectLoadResult = null;
        /// <summary>
        /// If set to true and the creation param passed to the class from the command line is VERSIONED_FORMAT from CoreResources then in place conversions and saving in versioned format will revert to VERS0_FORMAT 
        /// This flag should be set based on reading the upgrade flag argument of GMTool defaulted to TRUE
        /// </summary>
        public static bool ForceVers0 = false;

        public static bool Create(string _name, string _path, string _format)
        {
            IProjectFormat format = GetProjectFormat(_format);
            // `false == null` is false, so an unrecognised format skips this test. The
            // null-conditional Create below then sets Project to null and the method returns
            // false.
            if (false == format?.CanEdit())
            {
                Console.WriteLine("Cannot create a new project with format: " + _format);
                return false;
            }

            Project = format?.Create(_name, _path);

            return (Project != null);
        }

        public static bool Close()
        {
            if (Project == null)
            {
                return true;
            }

            // Project stays set when its own Close fails.
            if (false == Project.Close())
            {
                return false;
            }

            Project = null;

            return true;
        }

        /// <summary>
        /// Unpacks .gmz and .yyz into a fresh folder under ConvRoot and repoints _path at the
        /// project file inside. Other zip or 7z files are described as packages. Returns a
        /// PackageInfo only for packages; it is null for .gmz, .yyz, non-archives and failed
        /// extractions.
        /// </summary>
        public static PackageInfo ExtractArchive(
            ref string _path)
        {
            bool isZipFile = ZipUtil.IsZipFile(_path);
            bool is7ZipFile = ZipUtil.Is7ZipFile(_path);
            bool isArchive = isZipFile || is7ZipFile;
            string ext = Path.GetExtension(_path).ToUpper();
            
            bool canLoadExtractedInDebug = false;
            PackageInfo pi = null;
            
            if (isArchive)
            {
                // Any archive input forces the global READONLY argument off, which
                // ConvertVersionedProject reads to decide whether to write files.
                GMTool.GMTool.GlobalArguments[GlobalArgs.READONLY].Value = "FALSE";
                if(".GMZ" == ext)
                {
                    // The random suffix keeps repeated extractions of the same archive apart, so
                    // the delete below only runs on a name collision.
                    string targetDir = Path.Combine(FormatsCommand.ConvRoot, Path.GetFileNameWithoutExtension(_path) + "_" + Random.Shared.Next() + "_gmz");
                    Console.WriteLine($"Extracting '{_path}' to '{targetDir}'");
                    if (Directory.Exists(targetDir))
                    {
                        Directory.Delete(targetDir, true);
                    }

                    Directory.CreateDirectory(targetDir);
                    
                    var gmzarchive = SevenZipArchive.Open(_path);
                    gmzarchive.ExtractAllEntries().WriteAllToDirectory(targetDir, new ExtractionOptions()
                    {
                        ExtractFullPath = true
                    });

                    gmzarchive.Dispose();

                    // Only the top level is searched. When several project files exist the first
                    // returned is used, and GetFiles does not guarantee an order.
                    var gmzInnerProjs = Directory.GetFiles(targetDir, "*.project.gmx", SearchOption.TopDirectoryOnly);
                    if (0 == gmzInnerProjs.Length)
                    {
                        Console.WriteLine($"Extraction Error {_path} : {targetDir}");
                        // Returns null with _path still pointing at the archive, and Load carries
                        // on with that path.
                        return pi;
                    }

                    string match = FileAPIPath.GetFileName(gmzInnerProjs[0]);
                    _path = FileAPIPath.Combine(targetDir, match);

                    canLoadExtractedInDebug = true;
                }
                else if (".YYZ" == ext)
                {
                    string targetDir = Path.Combine(FormatsCommand.ConvRoot, Path.GetFileNameWithoutExtension(_path) + "_" + Random.Shared.Next() + "_yyz");
                    Console.WriteLine($"Extracting '{_path}' to '{targetDir}'");
                    if (Directory.Exists(targetDir))
                    {
                        Directory.Delete(targetDir, true);
                    }
                    
                    Directory.CreateDirectory(targetDir);
                    
                    var yyzoptions = new ExtractionOptions()
                    {
                        ExtractFullPath = true,
                    };

                    // NB: For .yyz, the ArchiveFactory class successfully determines the right underlying archive type for us
                    // under the hood, rather than us just predicting it.   Trying to read them directly using WinRAR, archiver,
                    // etc. gets various different type results, so I'm fairly confident this is required.
                    using (var archive = ArchiveFactory.Open(_path, null))
                    {

                        archive.WriteToDirectory(targetDir,
                            options: yyzoptions);

                        var yyzInnerProjs = Directory.GetFiles(targetDir, "*.yyp", SearchOption.TopDirectoryOnly);
                        if (0 == yyzInnerProjs.Length)
                        {
                            Console.WriteLine($"Extraction Error {_path} : {targetDir}");
                            return pi;
                        }

                        string match = Path.GetFileName(yyzInnerProjs[0]);
                        _path = Path.Combine(targetDir, match);

                        canLoadExtractedInDebug = true;
                    }
                }
                else
                {
                    // The package type comes from the file name first. Otherwise the container
                    // decides: zip gives YYMPS, 7z gives YYMP, both marked as marketplace
                    // packages.
                    pi = new PackageInfo(FileAPIPath.GetFileNameWithoutExtension(_path), _path, null);
                    pi.FromMarketplace = false;
                    pi.PackageType = MarketplacePackageModule.PackageTypeFromFilename(_path);
                    if (PackageInfo.ePackageType.Unknown == pi.PackageType)
                    {
                        if (isZipFile)
                        {
                            pi.FromMarketplace = true;
                            pi.PackageType = PackageInfo.ePackageType.YYMPS;
                        }
                        else if (is7ZipFile)
                        {
                            pi.FromMarketplace = true;
                            pi.PackageType = PackageInfo.ePackageType.YYMP;
                        }
                        else
                        {
                            pi = null;
                        }
                    }
                    Console.WriteLine("Package Type: " + pi?.PackageType.ToString());
                }
            }

            // Runs only after a .gmz or .yyz extraction, on the folder holding the project file.
            if (canLoadExtractedInDebug)
            {
                // Remove any hidden dirs
                string tmpPath = Path.GetDirectoryName(_path);
                foreach (string dir in Directory.GetDirectories(tmpPath))
                {
                    // Stripping the parent prefix leaves the bare folder name, so only names
                    // starting with a dot are deleted.
                    if (dir.Replace(tmpPath + Path.DirectorySeparatorChar, "").StartsWith("."))
                    {
                        Directory.Delete(dir, true);
                    }
                }
            }

            return pi;
        }

        /// <summary>
        /// Load a project at a specific path in a specific project format
        /// If the source format differs from the destination format then a conversion
        /// will take place
        /// </summary>
        /// <param name="_path">The path where the project will be loaded</param>
        /// <param name="_format">The format the project should be loaded in</param>
        /// <returns>Returns whether the project successfully loaded</returns>
        public static LoadResult Load(ref string _path, string _format)
        {
            // Steps: unpack archives, read the project version, pick candidate formats, then try a
            // direct load or package import. Failing that, chain loads and saves through
            // intermediate folders until the project is in _format. _path is rewritten along the
            // way and ends at the last written copy.
            try 
            {
                if (false == File.Exists(_path))
                {
                    return LoadResult.Failed("Could not open project. Path could not be found: " + _path);
                } 
                else if (string.IsNullOrWhiteSpace(CommandGlobals.ResourcesListJson) != string.IsNullOrWhiteSpace(CommandGlobals.PrefabsFolder))
                {
                    // Only a resource list without a prefabs folder is rejected; a prefabs folder
                    // on its own passes.
                    if (!string.IsNullOrWhiteSpace(CommandGlobals.ResourcesListJson) && string.IsNullOrWhiteSpace(CommandGlobals.PrefabsFolder))
                    {
                        return LoadResult.Failed("ProjectTool RESOURCETYPESPATH and PREFABSFOLDER arguments must both be present if one is present");
                    }
                }

                PackageInfo packageInfo = null;

                packageInfo = ExtractArchive(ref _path);
                // Read after extraction so the version is that of the inner project file. 21
                // arrives folded into 20, and 9999 is treated as a separate case below.
                int projectVersion = ProjectVersion(_path);

                List<IProjectFormat> ProjectFormats = new List<IProjectFormat>();

                // Determine what formats are able to open the file at the path, 
                // and which ones can convert/import into the project format we need
                foreach (IProjectFormat fmt in Formats)
                {
                    bool canLoad = fmt.CanLoad(_path);
                    bool canConvert = fmt.CanConvertTo(_format);
                    bool canImport = fmt.CanImport(packageInfo);

                    // For a specific Format23-based target, other direct Format23 subclasses are
                    // dropped. BaseType looks only one level up, so deeper subclasses pass this
                    // filter.
                    if (_format == "LTS22" && fmt.GetType().BaseType == typeof(Format23) && fmt.GetType() != typeof(LTS22Format))
                    {
                        continue;
                    }

                    if (_format == "JUN23" && fmt.GetType().BaseType == typeof(Format23) && fmt.GetType() != typeof(JUN23Format))
                    {
                        continue;
                    }

                    if (_format == "AUG23" && fmt.GetType().BaseType == typeof(Format23) && fmt.GetType() != typeof(AUG23Format))
                    {
                        continue;
                    }

                    if (_format == "NOV23" && fmt.GetType().BaseType == typeof(Format23) && fmt.GetType() != typeof(NOV23Format))
                    {
                        continue;
                    }

                    if (_format == "VERS0" && fmt.GetType().BaseType == typeof(Format23) && fmt.GetType() != typeof(VERS0Format))
                    {
                        continue;
                    }

                    // A VERSIONED target keeps VERS0 as its one direct Format23 subclass, since
                    // VERSIONED is reached through VERS0 below.
                    if(_format == "VERSIONED" && fmt.GetType().BaseType == typeof(Format23) && fmt.GetType() != typeof(VERS0Format))
                    {
                        continue;
                    }



                    Console.WriteLine("Checking '{0}' can load/import '{1}' - {2}/{3} : {4}", fmt.FormatName(), _path, canLoad, canImport, projectVersion);
                    // A format qualifies if it can load the file, convert to the target, import
                    // the package, or is the target itself.
                    if (canLoad || canConvert || canImport || _format == fmt.FormatName())
                    {
                        // The VERSIONED format is only ever a candidate when it is the target.
                        if ("VERSIONED" == fmt.FormatName() && "VERSIONED" != _format)
                        {
                            continue;
                        }
                        // Net effect: VERS0 is left out for a VERSIONED target with version 20 to
                        // 9998. It is also left out for other targets, except VERS0 itself, when
                        // the version is below 20. Every other qualifying format is kept.
                        if("VERS0" == fmt.FormatName() 
                            && "VERSIONED" == _format
                            && (ProjectToolLib.ProjectsLib.ProjectVersionNumbers.FAILED == projectVersion || 20 > projectVersion))
                        {
                            ProjectFormats.Add(fmt);
                        }
                        else if ("VERSIONED" != _format && 20 <= projectVersion)
                        {
                            ProjectFormats.Add(fmt);
                        }
                        else if("VERS0" == fmt.FormatName()
                            && "VERS0" == _format)
                        {
                            ProjectFormats.Add(fmt);
                        }
                        else if("VERS0" != fmt.FormatName())
                        {
                            ProjectFormats.Add(fmt);
                        }
                    }
                }

                // Direct route: the first candidate named as the target whose version matches the
                // project, or which is VERS0, or any such candidate when a package is being
                // imported.
                foreach (IProjectFormat projFmt in ProjectFormats)
                {
                    if (_format == projFmt.FormatName() && (projectVersion == projFmt.FormatVersion() || "VERS0" == projFmt.FormatName() || null != packageInfo))
                    {
                        if (packageInfo != null)
                        {
                            // Despite its name, this is a .yyp file path inside a fresh random
                            // folder.
                            string convFolder = Path.Combine(FormatsCommand.ConvRoot, "package_" + Random.Shared.Next(), projFmt.FormatName(), Path.GetFileNameWithoutExtension(_path) + ".yyp");
                            Project = projFmt.Import(packageInfo, convFolder);
                            if (Project == null || !Project.IsValid())
                            {
                                Project = null;
                                ProjectLoadResult = null;
                                // A failed import retries Load on the import path, where no
                                // package remains, so that call takes the non-package route or
                                // fails if nothing was written. The equality test stops a repeat
                                // on the same path.
                                if(_path == convFolder) break;

                                _path = convFolder;
                                return Load(ref _path, _format);
                            }

                            ProjectLoadResult = LoadResult.ConvertedAndReloaded(Project);

                            break;
                        }

                        // A direct load still ends up reported as ConvertedAndReloaded at the end
                        // unless the in-place versioned case applies.
                        ProjectLoadResult = projFmt.LoadEx(_path);
                        Project = ProjectLoadResult.Project;
                        break; // Direct load
                    }
                }

                // We cannot reload a project that has been converted to versioned format
                // as all resource files will be missing the required GMS version details
                // and thus prior to 2023.6 will always be considered to be drastically different

                if (ProjectLoadResult != null && _format == "VERSIONED"
                    && ProjectLoadResult.Case == LoadResult.ResultCase.VersionedWhereVersionWasChangedInPlace)

                {
                    return ProjectLoadResult;
                }

                // True when exactly one of "version is 20" and "target is VERSIONED" holds. When
                // false, version-20 formats are skipped in the chain; for example, a version-20
                // project targeting VERSIONED skips them.
                bool needs_gmx_check = (projectVersion == 20 && _format != "VERSIONED"
                                               || ((projectVersion != 20) && (_format == "VERSIONED")));

                // Older and 9999 projects walk the candidates from the GMX end of Formats toward
                // VERS; the rest walk newest first.
                if (projectVersion < 20 || ProjectToolLib.ProjectsLib.ProjectVersionNumbers.FAILED == projectVersion)
				{
                    // Resolve load order
                    ProjectFormats.Reverse();
				}

                if (Project == null || Project.Format().FormatName() != _format)
                {
                    // We're loading a project that is of a different format to what we need so we'll need to attempt a conversion of some
                    // kind, either chaining a bunch of conversions or directly loading and converting if possible
                    int count = ProjectFormats.Count;
                    List<IProject> intermediateProjects = new List<IProject>();
					// Keeps the original file name for naming intermediate folders while _path
					// moves to each new copy.
					string tmpPath = _path;
					// Stops once a load has reached the target format, which is the project kept.
					for(int i = 0; i < count && Project?.Format().FormatName() != _format; i++)
                    {
                        IProjectFormat projFmt = ProjectFormats[i];

                        if (needs_gmx_check || 20 != projFmt.FormatVersion())
                        {
                            // Reuses the current project when it is already in this format;
                            // otherwise loads the latest written copy.
                            if (Project?.Format() != projFmt)
                            {
                                ProjectLoadResult = projFmt.LoadEx(_path);
                                Project = ProjectLoadResult.Project;
                                // A failed load ends the chain: the formats after it would only
                                // start again from the same file.
                                if (Project == null) break;
                            }
                            
                            if (Project != null && Project.Format().FormatName() != _format)
                            {
                                // Example: tmpPath "Game.project.gmx" in format F gives folder
                                // "Game.project_F_conv_<random>", and _path ".../Game.project.yyp"
                                // gives file "Game.project.yyp". GetFileNameWithoutExtension
                                // strips only the last extension.
                                string convFolder = Path.Combine(FormatsCommand.ConvRoot, Path.GetFileNameWithoutExtension(tmpPath) + "_" + Project.Format().FormatName() + "_conv_" + Random.Shared.Next());
                                string fileName = Path.GetFileNameWithoutExtension(_path) + ".yyp";
                                _path = Path.Combine(convFolder, fileName);

                                if (Project.Format().CanSave())
                                {
                                    // An empty format keeps Save from calling back into Load.
                                    Save(_path, string.Empty);
                                }

                                if (Project != null)
                                {
                                    // Only projects not yet in the target format are collected, so
                                    // the final one stays open after the closes below.
                                    intermediateProjects.Add(Project);
                                }
                            }
                        }
                    }

                    // Fallback when the chain produced nothing: load with VERS0 in non-downgrade
                    // mode, save a copy, then reload that copy with VERS.
                    if(Project == null && "VERSIONED" == _format && ForceVers0)
                    {
						(Formats[1] as VERS0Format).DowngradeMode = false;
						ProjectLoadResult = Formats[1].LoadEx(_path);
						Project = ProjectLoadResult.Project;
						string convFolder = Path.Combine(FormatsCommand.ConvRoot, Path.GetFileNameWithoutExtension(tmpPath) + "_" + Project.Format().FormatName() + "_conv_" + Random.Shared.Next());
						string fileName = Path.GetFileNameWithoutExtension(_path) + ".yyp";
						_path = Path.Combine(convFolder, fileName);
						if (Project.Format().CanSave())
						{
							Save(_path, string.Empty);
						}

						intermediateProjects.Add(Project);

						ProjectLoadResult = Formats[0].LoadEx(_path);
						Project = ProjectLoadResult.Project;
					}

                    foreach(var proj in intermediateProjects)
                    {
						proj.Close();
					}
				}

                if (Project == null)
                {
                    // Prefer the last format's own result and message over the generic failure.
                    if(ProjectLoadResult != null)
                    {
                        return ProjectLoadResult;
                    }
                    return LoadResult.Failed($"Cannot load project at '{_path}' in format '{_format}'");
                }


                // Only an in-place version change is reported as such; every other success,
                // including a direct load, is reported as ConvertedAndReloaded.
                if (ProjectLoadResult.Case == LoadResult.ResultCase.VersionedWhereVersionWasChangedInPlace)
                {
                    return ProjectLoadResult;
                }

                // If we reach this point then we've successfully converted yey
                return LoadResult.ConvertedAndReloaded(Project);
            }
            catch (Exception ex) 
            {
                return LoadResult.Failed("Could not open project:\n" + ex.StackTrace);
            }
        }

        /// <summary>
        /// Save the project to a specific path and project format
        /// If the destination format matches the source format then
        /// we can directly save without conversion, otherwise we need
        /// to convert to the destination format then save
        /// </summary>
        /// <param name="_path">The path the project should be saved to</param>
        /// <param name="_format">The format the project should be saved as</param>
        /// <returns>Returns whether the project was successfully saved</returns>
        public static bool Save(string _path, string _format)
        {
            if (Project == null)
            {
                return false;
            }

            // Make sure that the destination folder exists
            bool success;
            // A path without a .yyp extension is treated as a folder, e.g. "out" with project
            // "C:/p/Game.yyp" becomes "out/Game.yyp". An empty path saves in place.
            if (false == string.IsNullOrWhiteSpace(_path))
            {
                string pathExt = Path.GetExtension(_path).ToUpper();
                if (".YYP" != pathExt)
                {
                    _path = Path.Combine(_path, Path.GetFileNameWithoutExtension(Project.GetPath()) + ".yyp");
                }

                string tgtDir = Path.GetDirectoryName(_path);
                if (false == string.IsNullOrWhiteSpace(tgtDir) && false == Directory.Exists(tgtDir))
                {
                    Console.WriteLine("Creating: " + tgtDir);
                    Directory.CreateDirectory(tgtDir);
                }
                Console.WriteLine("Saving to: " + _path + " as " + Project.Format().FormatName());
            }
            else
            {
                Console.WriteLine("Saving To: " + Project.GetPath() + " as " + Project.Format().FormatName());
            }

            // Save to the path as the format defined in source as long as the formats are compatible
            success = Project.Format().Save(Project, _path);

            // If the formats differ then we need to convert to the new format and save
            if (success && !String.IsNullOrWhiteSpace(_format) && _format != Project.Format().FormatName())
            {
                // Keeps the caller's path, possibly empty, for the final save and the VERSIONED
                // upgrade below, since Load rewrites _path to its last intermediate copy.
                string bakPath = _path;

                if (string.IsNullOrWhiteSpace(_path))
                {
                    _path = Project.GetPath();
                }

                // Load replaces the global Project with the converted one, so the save below uses
                // the new format. Load's own saves pass an empty format, which ends the recursion.
                LoadResult result = Load(ref _path, _format);
                if (false == result.Success)
                {
                    Console.WriteLine(result.Message);
                }

                success = result.Success;
                if (success)
                {
                    success = Project.Format().Save(Project, bakPath);
                }
                _path = bakPath;
            }

            // Upgrades the saved copy in place, once every save above has succeeded.
            if(success && _format == "VERSIONED")
            {
                try
                {
                    if (string.IsNullOrWhiteSpace(_path)) _path = Project.GetPath();
                    success = ConvertVersionedProject(_path, _path);
                }
                catch(Exception ex)
                {
                    Console.WriteLine(ex.Message);
                    return false;
                }
            }

            return success;
        }

        /// <summary>
        /// Exports a project from its current source to a specific path and using a specific export implementation
        /// </summary>
        /// <param name="_path">The path the project should be exported to</param>
        /// <param name="_details">The export details</param>
        /// <returns>Returns whether or not the project was exported successfully</returns>
        public static bool Export(string _path, ProjectExportDetails _details)
        {
            if(Project == null)
            {
                return false;
            }

            return Project.Format().Export(Project, _path, _details);
        }

        /// <summary>
        /// Archive a directory into an archive at a particular path
        /// </summary>
        /// <param name="_source">The source directory to be archived</param>
        /// <param name="_dest">The destination path for the archive</param>
        /// <returns>Returns whether or not the directory was archived successfully</returns>
        public static bool ZipExport(string _source, string _dest)
        {
            try 
            {
                // An existing destination file is removed first; any exception from the delete or
                // the compression returns false.
                if (FileIO.CheckFileExists(_dest))
                {
                    FileIO.DeleteFile(_dest);
                }

                ZipUtil.CompressDirectory(_source, _dest);
            }
            catch(System.Exception) 
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Returns the IProjectFormat for the supplied file format
        /// Returns null if the format is not recognized
        /// </summary>
        /// <param name="_format">The file format</param>
        /// <returns></returns>
        public static IProjectFormat GetProjectFormat(string _format)
        {
            // Exact, case-sensitive match on FormatName.
            foreach (IProjectFormat format in Formats)
            {
                if (format.FormatName() == _format)
                {
                    return format;
                }
            }

            Console.WriteLine("Unrecognised Project Format: " + _format);

            return null;
        }

        /// <summary>
        /// Gets a number representing the YYP version of the Project at the specified path
        /// </summary>
        /// <param name="_path">The path to the project to check the version of</param>
        /// <returns>Returns an integer representing a specific YYP file format version</returns>
        public static int ProjectVersion(string _path)
        {
            int version = ProjectToolLib.ProjectsLib.ProjectVersion(_path);
            // 21 is reported as 20 so callers treat both alike; other values, including 9999, pass
            // through.
            if (ProjectToolLib.ProjectsLib.ProjectVersionNumbers.VERSIONED == version)
            {
                version = 20;
            }

            return version;
        }
		
		/// <summary>
		/// Upgrades resource files in place to the versions in the RESOURCETYPESPATH list, or to
		/// this build's own versions. Prefab-location failures are rethrown; other errors print and
		/// return false.
		/// </summary>
		public static bool ConvertVersionedProject(string source, string destination)
		{
			if(source != destination)
			{
				Console.WriteLine("SOURCE and DESTINATION project paths must be the same.");
				return false;
			}
            
			try
			{
                string projectDir = Path.GetDirectoryName(source);
                if(null == projectDir)
                {
                    Console.WriteLine($"Cannot obtain SOURCE project folder path");
                    return false;
                }

                TypeVersionList? harvestedList = null;
                TypeVersionList? ourList = 
                    TypeVersionList.HarvestFromAssembly(Assembly.GetAssembly(typeof(YYResources.ResourceBase))!)
                ;

                
                // We need resources from one of the releases we support
                if( string.IsNullOrWhiteSpace(CommandGlobals.ResourcesListJson)
                    ||
                    false == FileIO.CheckFileExists(CommandGlobals.ResourcesListJson)
                )
                {
                    Console.WriteLine("RESOURCETYPESPATH file path missing. Conversion will target the resource versions corresponding to this release of ProjectTool.");
                    harvestedList = ourList;
                }
                else
                {
                    string resourcesList = CommandGlobals.ResourcesListJson;

					try
					{
						Console.WriteLine($"Harvesting resource versions from: {resourcesList}");
						harvestedList = TypeVersionList.LoadFromFileImage(FileIO.ReadDataFile(resourcesList), resourcesList);
					}
					catch(System.Exception ex)
					{
						Console.WriteLine($"Failed to harvest resource classes and versions from {resourcesList}");
						Console.WriteLine(ex.Message);
						return false;
					}

                    // If the list of resources asks for a version that is further on than what
                    // we can do then let's adjust down and hope for the best.
					var misMatches = harvestedList.GetListOfMismatchErrorsWhenTargetting(ourList);
					if(misMatches.Any())
					{
						Console.WriteLine("This version of ProjectTool has problems with:");
						bool hadFatal = false;
						foreach( var info in misMatches)
						{
							Console.WriteLine("    - " + info.Message());
							// A type asked for above what this build supports is lowered to this
							// build's version; for example, a request for version 5 when 4 is
							// known targets 4. Entries for these types must be in both lists, or
							// First throws.
							if(info is TypeVersionList.TypeVersionTooHigh)
							{
                                // After a fatal mismatch no more entries are replaced, as the
                                // method then returns false anyway.
                                if(!hadFatal)
                                {
                                    var harvestedModified = harvestedList.List.ToList();
                                    var toRemove = harvestedModified.First(_x => _x.TypeName == info.TypeVersionInfo().TypeName);
                                    harvestedModified.Remove(toRemove);
                                    harvestedModified.Add(ourList.List.First(_x => _x.TypeName == info.TypeVersionInfo().TypeName));
                                    harvestedList = new TypeVersionList(harvestedModified.ToImmutableList());
                                }
							}
							else
							{
								hadFatal |= info.IsFatal();
							}
						}
						// Printed for any mismatch, fatal or not.
						Console.WriteLine("This version of ProjectTool cannot target the resources needed by the requested CoreResources DLL.  Consider upgrading ProjectTool to the latest release.");
						if(hadFatal)
						{
							Console.WriteLine("Fatal errors with the selected resources mean we cannot continue.");
							return false;
						}
					}

                    Console.WriteLine("Targeting resource versions from: " + CommandGlobals.ResourcesListJson);
				}

                
				Console.WriteLine("Changing the class revisions of a VERSIONED file");
				Console.WriteLine($"Class count: {harvestedList!.List.Count}");
				Console.WriteLine("Source: " + source);
				Console.WriteLine("Destination: " + destination);

				string inYypPath = source;
                string prefabRootPath = Path.Combine(projectDir, "prefabs");
				PrefabSearchPaths prefabSearch = new PrefabSearchPaths(
					new PrefabCentralPaths(CommandGlobals.PrefabsFolder!), prefabRootPath);
				SerialiserFilePathProvider filePaths = new SerialiserFilePathProvider(
					PathToFolderAndYYP.From(inYypPath), prefabSearch,
					Service.GetFileIOFunctions());

				// Get a parser for the current format (should already be recent)
				IVersionStepFunctionLocator versioner = DynamicVersionConverter.FindResourceUpgradeFunctions();

                // Compared case-insensitively to "TRUE". Archive inputs always arrive here as
                // FALSE, set by ExtractArchive.
                bool isReadOnly = GMTool.GMTool.GlobalArguments[GlobalArgs.READONLY].Value.ToUpper() == "TRUE" ;
                
                VersionChangeApplyMode applyMode = isReadOnly
                    ? ( VersionChangeApplyMode.ModifyFilesInMemoryOnly )
                    : ( VersionChangeApplyMode.ModifyAndSaveFilesOnDisk );

				var conversion = DynamicVersionConverter.ConvertProjectFilesAndPrefabLibrariesToVersionGiven(
					inYypPath, filePaths, 8, harvestedList!,
					versioner, applyMode);

                // In read-only mode changes stay in memory and only the counts are printed.
                if(!isReadOnly)
                {
                    // Save all the files that were changed on disk, applying all changes
                    // to the file system at the same time.

                    foreach( var state in conversion.ConvertedFiles )
                    {
                        // .LST files that don't need changing, are reported with a null 'FileImage'
                        // and we wouldn't want to do that anyway
                        if(null != state.FileImage)
                        {
							FileIO.WriteDataFile(state.FilePath, state.FileImage!);
						}
                    }

                    conversion.ApplyAnyFileSystemChanges(applyMode);

					foreach( var state in conversion.ConvertedFiles )
					{
						// Lists every converted entry, including those with a null image that were
						// not written.
						Console.WriteLine("    - Updated: " + state.FilePath);
					}

					Console.WriteLine($"{conversion.ConvertedFiles.Count} files changed of {conversion.TotalFilesScanned}");
				}
                else
                {
					Console.WriteLine($"Project requested to be read only, {conversion.ConvertedFiles.Count} files would have been changed of {conversion.TotalFilesScanned}");
				}

                return true;
			}
			catch(Exception ex)
			{
				// Only aggregates holding a PrefabLocatorException reach the caller; every other
				// error becomes false with its message printed.
				if(ex is YYPSerialiserLoadingAggregateException aex)
				{
					if(aex.Exceptions.Where(_x => _x is PrefabLocatorException ).Select(_x => _x as PrefabLocatorException).Any() )
					{
						throw ex;
					}
				}

				Console.WriteLine(ex.Message);
				return false;
			}         
		}
    }
}
