/*
 * Holds one current project in static state and drives creating, loading, converting, saving and
 * exporting it through a fixed list of project formats. Load first unpacks compressed input with
 * ExtractArchive and reads the file's version number. It then filters the formats down to
 * candidates and tries a direct load or package import in the requested format. Failing that, it
 * chains loads and temporary saves through the candidates until a project in the requested format
 * results. Save writes with the project's own format, reloads through Load when another format is
 * asked for, and for VERSIONED rewrites resource class versions in place with
 * ConvertVersionedProject. Project and ProjectLoadResult are shared by every method, so each call
 * acts on whatever the last Load or Create left there.
 */
using System.Collections.Immutable;
using System.Diagnostics.CodeAnalysis;
using System.Reflection;
using System.Security;
using CoreResources;
using GMSCJsonLibrary;
using GMSCJsonLibrary.IO;
using GMSCJsonLibrary.Versioning;
using GMSCJsonLibrary.Versioning.Converting;
using GMTool;
using ProjectTool;
using ProjectTool.Commands;
using ProjectToolLib;
using SharpCompress.Archives;
using SharpCompress.Archives.SevenZip;
using SharpCompress.Archives.Zip;
using SharpCompress.Common;
using SharpCompress.Common.Zip;
using SharpCompress.Readers;
using SolbeTec;
using SolbeTec.Core.IO;
using SolbeTec.Core.Utils;
using SolbeTec.Data;
using SolbeTec.Plugins.MiscPlugins.MarketplacePackage;
using SolbeTec.Resources;
using SolbeTec.Resources.MiscResources;
using SolbeTec.Resources.Prefabs;
using SolbeTec.Resources.YYPSerialiser;
using SolbeTec.Resources.YYPSerialiser.Versioning;
using SolbeTec.Utils;
using static GMTool.GMTool;

namespace ProjectTool
{
    public static class ProjectLoader
    {
        /// <summary>
        /// Looks up the format by name and creates a project with it as the current project. An
        /// unknown name gives a null format; the CanEdit test then compares false with null, which
        /// is false, so the null-conditional Create runs, Project becomes null and the method
        /// returns false.
        /// </summary>
        public static bool Create(string _name, string _path, string _format)
        {
            IProjectFormat format = GetProjectFormat(_format);
            if (false == format?.CanEdit())
            {
                Console.WriteLine("Cannot create a new project with format: " + _format);
                return false;
            }

            Project = format?.Create(_name, _path);
            return null != Project;
        }

        /// <summary>
        /// Returns true when nothing is open. When the project's own Close reports failure, Project
        /// is kept so the same project stays current and the call can be repeated; only a
        /// successful close clears it.
        /// </summary>
        public static bool Close()
        {
            if (null == Project)
            {
                return true;
            }

            if (false == Project.Close())
            {
                return false;
            }

            Project = null;
            return true;
        }

        // Marketplace package files can arrive compressed so we need to check here
        public static PackageInfo? ExtractArchive(ref string _path)
        {
            // Only zip or 7z files count as packages; anything else returns null with _path
            // unchanged. For .gmz and .yyz the archive is unpacked, _path is redirected to the
            // project file inside, and null is returned because no PackageInfo is built. Other
            // archives stay where they are and are described by a PackageInfo for import.
            bool isArchive = ZipUtil.IsZipFile(_path);
            bool is7Zip = ZipUtil.Is7ZipFile(_path);
            bool isPackage = isArchive || is7Zip;
            // Uppercased so that .gmz, .GMZ and .GmZ all match the uppercase literals below.
            string ext = Path.GetExtension(_path).ToUpper();
            bool betterBackCheckList = false;
            PackageInfo? packageInfo = null;
            if (isPackage)
            {
                // Any package clears the READONLY global argument, so ConvertVersionedProject
                // writes converted files for this run even if read-only was requested.
                GlobalArguments[GlobalArgs.READONLY].Value = "FALSE";
                string packagesRoot;
                if (".GMZ" == ext)
                {
                    // The folder name joins the archive's base name with a random number, e.g.
                    // game.gmz may unpack to ConvRoot/game_123456_gmz. A leftover folder with that
                    // name is deleted first so the extraction starts empty.
                    packagesRoot = Path.Combine(FormatsCommand.ConvRoot, Path.GetFileNameWithoutExtension(_path) + "_" + (Random.Shared.Next()).ToString() + "_gmz");
                    Console.WriteLine("Extracting '{0}' to '{1}'", _path, packagesRoot);
                    if (Directory.Exists(packagesRoot))
                    {
                        Directory.Delete(packagesRoot, true);
                    }
                    Directory.CreateDirectory(packagesRoot);
                    // .gmz archives are opened as 7z, and ExtractFullPath keeps the archive's
                    // internal folder layout on disk.
                    SevenZipArchive archive = SevenZipArchive.Open(_path);
                    IReader r = archive.ExtractAllEntries();
                    ExtractionOptions opts = new ExtractionOptions();
                    opts.ExtractFullPath = true;
                    r.WriteAllToDirectory(packagesRoot, opts);
                    archive.Dispose();
                    // Only the top folder of the extraction is searched, so a *.project.gmx inside
                    // a subfolder is not found; that case is reported as an extraction error and
                    // null is returned. When several files match, the first one listed is used.
                    string[] gmxList = Directory.GetFiles(packagesRoot, "*.project.gmx");
                    if (gmxList.Length == 0)
                    {
                        Console.WriteLine("Extraction Error {0} : {1}", _path, packagesRoot);
                        return packageInfo;
                    }
                    string gmxFile = FileAPIPath.GetFileName(gmxList[0]);
                    _path = FileAPIPath.Combine(packagesRoot, gmxFile);
                    betterBackCheckList = true; // Make the format checker run again on valid files
                }
                else if (".YYZ" == ext)
                {
                    packagesRoot = Path.Combine(FormatsCommand.ConvRoot, Path.GetFileNameWithoutExtension(_path) + "_" + Random.Shared.Next() + "_yyz");
                    Console.WriteLine("Extracting '{0}' to '{1}'", _path, packagesRoot);
                    if (Directory.Exists(packagesRoot))
                    {
                        Directory.Delete(packagesRoot, true);
                    }
                    Directory.CreateDirectory(packagesRoot);
                    // .yyz archives are opened as zip and unpacked the same way, and the first
                    // top-level *.yyp becomes the new _path.
                    ZipArchive archive = ZipArchive.Open(_path);
                    IReader r = archive.ExtractAllEntries();
                    ExtractionOptions opts = new ExtractionOptions();
                    opts.ExtractFullPath = true;
                    r.WriteAllToDirectory(packagesRoot, opts);
                    archive.Dispose();
                    string[] yypList = Directory.GetFiles(packagesRoot, "*.yyp");
                    if (yypList.Length == 0)
                    {
                        Console.WriteLine("Extraction Error {0} : {1}", _path, packagesRoot);
                        return packageInfo;
                    }
                    string yypFile = Path.GetFileName(yypList[0]);
                    _path = Path.Combine(packagesRoot, yypFile);
                    betterBackCheckList = true; // Make the format checker run again on valid files
                }
                else
                {
                    // We found a package but this is not an gmz or yyz
                    packageInfo = new PackageInfo(FileAPIPath.GetFileNameWithoutExtension(_path), _path, null) {
                        FromMarketplace = false, 
                        PackageType = MarketplacePackageModule.PackageTypeFromFilename(_path)
                    };
                    // When the file name yields no package type, the container decides: zip marks
                    // a marketplace YYMPS and 7z a marketplace YYMP.
                    if (PackageInfo.ePackageType.INVALID == packageInfo.PackageType)
                    {
                        if (isArchive)
                        {
                            packageInfo.FromMarketplace = true;
                            packageInfo.PackageType = PackageInfo.ePackageType.YYMPS;
                        }
                        else if (is7Zip)
                        {
                            packageInfo.FromMarketplace = true;
                            packageInfo.PackageType = PackageInfo.ePackageType.YYMP;
                        }
                        else
                        {
                            packageInfo = null;
                        }
                    }

                    Console.WriteLine("Package Type: " + packageInfo?.PackageType);
                }
            }
            // After a .gmz or .yyz extraction, each subfolder beside the project file whose name
            // starts with a dot is removed, e.g. ConvRoot/game_1_yyz/.cache. The name is found by
            // stripping the parent path plus separator from each entry.
            if (betterBackCheckList)
            {
                string directory = Path.GetDirectoryName(_path);
                string[] dirs = Directory.GetDirectories(directory);
                foreach (string d in dirs)
                {
                    if (d.Replace(directory + Path.DirectorySeparatorChar, "").StartsWith("."))
                    {
                        Directory.Delete(d, true);
                    }
                }
            }
            return packageInfo;
        }

        /// <summary>
        /// Returns a LoadResult and may rewrite _path to an extracted, imported or converted file,
        /// so the caller learns where the loaded project lives. Any exception becomes a failed
        /// result that carries its stack trace.
        /// </summary>
        public static LoadResult Load(ref string _path, string _format)
        {
            try
            {
                if (!File.Exists(_path))
                {
                    return LoadResult.Failed("Could not open project. Path could not be found: " + _path);
                }

                // Fails only when the resource types list is set but the prefabs folder is not.
                // With both empty, both set, or only the prefabs folder set, loading continues.
                if (string.IsNullOrWhiteSpace(ResourcesListJson) || string.IsNullOrWhiteSpace(PrefabsFolder))
                {
                    if (!string.IsNullOrWhiteSpace(ResourcesListJson) && string.IsNullOrWhiteSpace(PrefabsFolder))
                    {
                        return LoadResult.Failed("ProjectTool RESOURCETYPESPATH and PREFABSFOLDER arguments must both be present if one is present");
                    }
                }

                // Marketplace packages are renamed on extraction to the internal packages name
                PackageInfo? packageInfo = ExtractArchive(ref _path);

                // Check if project is a special example version that can't be loaded
                int specialVersion = ProjectVersion(_path);

                // Candidates keep the order of Formats. A format qualifies when it can load the
                // file, can convert to the target, can import the package, or its name is the
                // target, subject to the version rules that follow.
                List<IProjectFormat> possibleFormats = new();
                foreach (IProjectFormat format in Formats)
                {
                    bool loadOK = format.CanLoad(_path);
                    bool formatOK = format.CanConvertTo(_format);
                    bool importOK = format.CanImport(packageInfo);

                    /// Allow loading VERS0 to VERS0 always
                    /// Allow loading VERSIONED to VERSIONED always
                    if ((_format == "LTS22") && (typeof(Format23) == format.GetType().BaseType) && (typeof(LTS22Format) != format.GetType()))
                    {
                        continue;
                    }

                    // The same test is made for each Format23 name: for such a target, other
                    // formats deriving directly from Format23 are skipped so that only the
                    // matching one stays. A VERSIONED target keeps VERS0Format as its only
                    // Format23-derived candidate, and formats not deriving directly from Format23
                    // pass these checks.
                    if ((_format == "JUN23") && (typeof(Format23) == format.GetType().BaseType) && (typeof(JUN23Format) != format.GetType()))
                    {
                        continue;
                    }

                    if ((_format == "AUG23") && (typeof(Format23) == format.GetType().BaseType) && (typeof(AUG23Format) != format.GetType()))
                    {
                        continue;
                    }

                    if ((_format == "NOV23") && (typeof(Format23) == format.GetType().BaseType) && (typeof(NOV23Format) != format.GetType()))
                    {
                        continue;
                    }

                    if ((_format == "VERS0") && (typeof(Format23) == format.GetType().BaseType) && (typeof(VERS0Format) != format.GetType()))
                    {
                        continue;
                    }

                    if ((_format == "VERSIONED") && (typeof(Format23) == format.GetType().BaseType) && (typeof(VERS0Format) != format.GetType()))
                    {
                        continue;
                    }

                    Console.WriteLine("Checking '{0}' can load/import '{1}' - {2}/{3} : {4}", format.FormatName(), _path, loadOK, importOK, specialVersion);

                    if (loadOK || formatOK || importOK || _format == format.FormatName())
                    {
                        // A format named VERSIONED is a candidate only for a VERSIONED target.
                        if ((format.FormatName() == "VERSIONED") && (_format != "VERSIONED"))
                        {
                            continue;
                        }

                        // For a VERSIONED target, VERS0 joins when the file's version is below 20
                        // or exactly 9999.
                        if ((format.FormatName() == "VERS0") && (_format == "VERSIONED") && (specialVersion == 9999 || specialVersion < 20))
                        {
                            possibleFormats.Add(format);
                            continue;
                        }

                        // For any target other than VERSIONED, a file version of 20 or more admits
                        // every format that got this far, VERS0 included.
                        if ((_format != "VERSIONED") && (specialVersion >= 20))
                        {
                            possibleFormats.Add(format);
                            continue;
                        }

                        // Otherwise VERS0 is kept only for a VERS0 target. For example, target
                        // LTS22 with version 5 drops VERS0, and target VERSIONED with version 25
                        // drops it as well.
                        if (((format.FormatName() == "VERS0") && (_format == "VERS0")) || format.FormatName() != "VERS0")
                        {
                            possibleFormats.Add(format);
                            continue;
                        }
                    }
                }

                // First pass: load directly with the format named as the target when its
                // FormatVersion equals the file version, when it is VERS0, or when a package is
                // being imported. The first match ends the loop.
                foreach (IProjectFormat format in possibleFormats)
                {
                    if (_format == format.FormatName() && ((format.FormatVersion() == specialVersion || "VERS0" == format.FormatName() || null !=packageInfo)))
                    {
                        if (null == packageInfo)
                        {
                            ProjectLoadResult = format.LoadEx(_path);
                            Project = ProjectLoadResult.Project;
                            break;
                        }
                        else
                        {
                            // A package import writes into a new random folder under ConvRoot,
                            // split by format name, with a .yyp named after the package file, e.g.
                            // ConvRoot/package_42/LTS22/asset.yyp.
                            string importPath = Path.Combine(FormatsCommand.ConvRoot, "package_" + Random.Shared.Next().ToString(), format.FormatName(), Path.GetFileNameWithoutExtension(_path) + ".yyp");
                            Project = format.Import(packageInfo, importPath);
                            // When the import gives no usable project, the shared state is cleared
                            // and Load restarts on the import path, going through the archive
                            // checks and format selection again. The recursion stops here when
                            // _path already equals that path.
                            if ((null == Project) || (false == Project.IsValid()))
                            {
                                Project = null;
                                ProjectLoadResult = null;
                                if (_path == importPath)
                                {
                                    break;
                                }

                                _path = importPath;
                                return Load(ref _path, _format);
                            }

                            ProjectLoadResult = LoadResult.ConvertedAndReloaded(Project);
                            break;
                        }
                    }
                }

                // A VERSIONED load that reports its version was changed in place is returned as it
                // is, skipping the conversion chain.
                if ((null != ProjectLoadResult) && ("VERSIONED" == _format) && (ProjectLoadResult.Case == LoadResult.ResultCase.VersionedWhereVersionWasChangedInPlace))
                {
                    // Early out for VERSIONED changes
                    return ProjectLoadResult;
                }

                // True when version 20 meets a non-VERSIONED target, or any other version meets a
                // VERSIONED target. For example, version 20 to LTS22 gives true, version 20 to
                // VERSIONED gives false, and version 5 to VERSIONED gives true. It lets the chain
                // below also use formats whose FormatVersion is 20.
                bool isSpecialVersion = ((20 == specialVersion && _format != "VERSIONED") || (20 != specialVersion && _format == "VERSIONED"));

                // Reverse the list to load an older project format, this allows the most suitable one to be loaded first
                if ((specialVersion < 20) || (9999 == specialVersion))
                {
                    // After reversing, candidates run against the order of Formats, e.g. GMXFormat
                    // before MVCFormat before LTS22Format, with VERSFormat last.
                    possibleFormats.Reverse();
                }

                // The second pass runs when nothing has loaded or the loaded project is in another
                // format. Each candidate loads the current _path. Any project not yet in the
                // target format is saved, with an empty format, to a new conversion folder that
                // becomes _path for the next candidate, so each step feeds the next.
                if ((null == Project) || (Project.Format().FormatName() != _format))
                {
                    int numberOfPossibleFormats = possibleFormats.Count;
                    List<IProject> projectlist = new();
                    // origPath keeps the first file's base name for naming every conversion
                    // folder, e.g. ConvRoot/game_<format name>_conv_<random>/game.yyp.
                    string origPath = _path;
                    for (int i = 0; i < numberOfPossibleFormats; ++i)
                    {
                        IProjectFormat format = possibleFormats[i];

                        // Skip the conversion step of the initial project
                        if ((isSpecialVersion) || (20 != format.FormatVersion()))
                        {
                            // Don't reload the project agin and cause issues
                            if (Project?.Format() != format)
                            {
                                // The format instance that already holds the current project is
                                // not loaded again. Otherwise the candidate loads the current
                                // _path and Project takes whatever its result holds.
                                ProjectLoadResult = format.LoadEx(_path);
                                Project = ProjectLoadResult.Project;
                            }

                            if (null != Project)
                            {
                                if (Project.Format().FormatName() != _format)
                                {
                                    string convDir = Path.Combine(FormatsCommand.ConvRoot, Path.GetFileNameWithoutExtension(origPath) + "_" + Project.Format().FormatName() + "_conv_" + (Random.Shared.Next()).ToString());
                                    string convName = Path.GetFileNameWithoutExtension(_path) + ".yyp";
                                    _path = Path.Combine(convDir, convName);
                                    if (Project.Format().CanSave())
                                    {
                                        // Save works on the shared Project, which here is the
                                        // project just loaded, and writes it in its own format.
                                        Save(_path, string.Empty);
                                    }

                                    // Intermediate projects are kept so they can be closed after
                                    // the chain. A project already in the target format is not
                                    // added and stays open.
                                    projectlist.Add(Project);
                                }
                            }
                        }
                    }

                    // Fallback for a VERSIONED target when nothing has loaded and ForceVers0 is
                    // set. Formats[1], the VERS0Format instance, loads the file and its output is
                    // saved to a conversion folder. Formats[0], the VERSFormat instance, then
                    // loads that saved copy.
                    if ((null == Project) && ("VERSIONED" == _format) && (true == ForceVers0))
                    {
                        // Force the downgrade flag since we will never load this way normally
                        ((Formats[1] as VERS0Format))!.DowngradeMode = false;
                        ProjectLoadResult = Formats[1].LoadEx(_path);
                        Project = ProjectLoadResult.Project;
                        // Save a temporary version so we can load the project with the format again
                        string convDir = Path.Combine(FormatsCommand.ConvRoot, Path.GetFileNameWithoutExtension(origPath) + "_" + Project.Format().FormatName() + "_conv_" + (Random.Shared.Next()).ToString());
                        string convName = Path.GetFileNameWithoutExtension(_path) + ".yyp";
                        _path = Path.Combine(convDir, convName);
                        if (Project.Format().CanSave())
                        {
                            Save(_path, string.Empty);
                        }

                        projectlist.Add(Project);

                        // Try Loading Versioned once more
                        ProjectLoadResult = Formats[0].LoadEx(_path);
                        Project = ProjectLoadResult.Project;
                    }

                    // Every intermediate project is closed, including one that Project still
                    // points at if it ended in a non-target format; the check below then discards
                    // that reference.
                    foreach (IProject p in projectlist)
                    {
                        p.Close();
                    }

                    // A chain that ends in a format other than the target counts as failure.
                    if ((null != Project) && (Project.Format().FormatName() != _format))
                    {
                        Project = null;
                        ProjectLoadResult = null;
                    }
                }

                // With no project, the last LoadEx result is passed on when one exists; otherwise
                // a generic failure is returned.
                if (null == Project)
                {
                    if (null != ProjectLoadResult)
                    {
                        return ProjectLoadResult;
                    }

                    return LoadResult.Failed($"Cannot load project at '{_path}' in format '{_format}'");
                }
                
                // A result marked as changed in place is returned unchanged. Any other success is
                // reported as converted and reloaded, even when the first pass loaded directly.
                if (ProjectLoadResult.Case == LoadResult.ResultCase.VersionedWhereVersionWasChangedInPlace)
                {
                    return ProjectLoadResult;
                }

                return LoadResult.ConvertedAndReloaded(Project);
            }
            catch (Exception e)
            {
                return LoadResult.Failed("Could not open project:\n" + e.StackTrace);
            }
        }

        /// <summary>
        /// Returns false when no project is open. With a non-empty path it saves there, otherwise
        /// at the project's own path. A path not ending in .yyp is taken as a folder, e.g.
        /// out/build becomes out/build/game.yyp when the project file is game.yyp.
        /// </summary>
        public static bool Save(string _path, string _format)
        {
            if (null == Project)
            {
                return false;
            }

            bool ok;
            if (false == string.IsNullOrWhiteSpace(_path))
            {
                string ext = Path.GetExtension(_path).ToUpper();
                if (".YYP" != ext)
                {
                    _path = Path.Combine(_path, Path.GetFileNameWithoutExtension(Project.GetPath()) + ".yyp");
                }

                // Missing parent folders are created so that the format's Save can write there.
                string pathDir = Path.GetDirectoryName(_path);
                if ((false == string.IsNullOrWhiteSpace(pathDir)) && (false == Directory.Exists(pathDir)))
                {
                    Console.WriteLine("Creating: " + pathDir);
                    Directory.CreateDirectory(pathDir);
                }
                Console.WriteLine("Saving to: " + _path + " as " + Project.Format().FormatName());
            }
            else
            {
                Console.WriteLine("Saving To: " + Project.GetPath() + " as " + Project.Format().FormatName());
            }

            // savedPath keeps the path used for the first save; the VERSIONED step below converts
            // the files at that path.
            string savedPath = _path;
            ok = Project.Format().Save(Project, _path);
            // When a different format is requested, Load reads back what was just saved and
            // converts it, which replaces Project. The converted project is then saved to res, the
            // path first given, which may be empty.
            if (ok && (false == string.IsNullOrWhiteSpace(_format)) && (_format != Project.Format().FormatName()))
            {
                // We need to convert the version and  save again
                string res = _path;
                // An empty path means the first save went to the project's own path, so that is
                // the file Load reads.
                if (string.IsNullOrWhiteSpace(_path))
                {
                    _path = Project.GetPath();
                }

                LoadResult loadResult = Load(ref _path, _format);
                if (false == loadResult.Success)
                {
                    Console.WriteLine(loadResult.Message);
                }

                ok = loadResult.Success;
                if (ok)
                {
                    ok = Project.Format().Save(Project, res);
                }
            }

            // A VERSIONED target also rewrites the resource class versions of the saved files in
            // place.
            if (ok && (_format == "VERSIONED"))
            {
                string versionedPath = string.IsNullOrWhiteSpace(savedPath) ? Project.GetPath() : savedPath;
                ok = ConvertVersionedProject(versionedPath, versionedPath);
            }

            return ok;
        }

        /// <summary>
        /// Delegates to the current project's format and returns false when nothing is open.
        /// </summary>
        public static bool Export(string _path, ProjectExportDetails _details)
        {
            if (null == Project)
            {
                return false;
            }

            return Project.Format().Export(Project, _path, _details);
        }

        /// <summary>
        /// Replaces any existing destination file with a compressed copy of the source folder. Any
        /// exception from the delete or the compression gives false.
        /// </summary>
        public static bool ZipExport(string _source, string _dest)
        {
            try
            {
                if (FileIO.CheckFileExists(_dest))
                {
                    FileIO.DeleteFile(_dest);
                }
                ZipUtil.CompressDirectory(_source, _dest);
            }
            catch (Exception)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Linear search by FormatName over Formats: the first equal name wins, and an unknown name
        /// is logged and returns null.
        /// </summary>
        public static IProjectFormat? GetProjectFormat(string _format)
        {
            foreach (IProjectFormat possibleformat in Formats)
            {
                if (possibleformat.FormatName() == _format)
                {
                    return possibleformat;
                }
            }

            Console.WriteLine("Unrecognised Project Format: " + _format);
            return null;
        }

        /// <summary>
        /// Reads the number stored in the project file via ProjectsLib and maps 21 to 20, so both
        /// values fall under the version-20 rules in Load.
        /// </summary>
        public static int ProjectVersion(string _path)
        {
            int version = ProjectsLib.ProjectVersion(_path);
            
            // Remap the GMS 2023.7 (LTS23) version to LTS22
            if (version == 21)
            {
                version = 20;
            }

            return version;
        }

        /// <summary>
        /// Order matters. Load builds its candidates in this order and reverses it for old files,
        /// and its ForceVers0 fallback indexes [0] and [1] directly as the VERS and VERS0 formats.
        /// </summary>
        static List<IProjectFormat> Formats = new()  { new VERSFormat(), new VERS0Format(), new NOV23Format(), new AUG23Format(), new JUN23Format(), new LTS22Format(), new MVCFormat(), new GMXFormat() };
        /// <summary>
        /// The single current project shared by Create, Close, Load, Save and Export. Load replaces
        /// it and may leave it null on failure.
        /// </summary>
        public static IProject? Project = null;
        /// <summary>
        /// Result of the latest load attempt; Load may return it as it is instead of building a new
        /// one.
        /// </summary>
        public static LoadResult ProjectLoadResult = null;

        /// <summary>
        /// Read only by Load, which, when this is set, retries a failed VERSIONED load by going
        /// through VERS0 first.
        /// </summary>
        public static bool ForceVers0 = false;

        /// <summary>
        /// Converts a project's resource files to a target set of class versions and writes them
        /// back over the same files, so source and destination must be the same path. Returns false
        /// on any logged error or exception.
        /// </summary>
        public static bool ConvertVersionedProject(string source, string destination)
        {
            if (source != destination)
            {
                Console.WriteLine( "SOURCE and DESTINATION project paths must be the same.");
                return false;
            }

            try
            {
                string projectFolderPath = Path.GetDirectoryName(source);

                if (projectFolderPath == null)
                {
                    Console.WriteLine("Cannot obtain SOURCE project folder path");
                    return false;
                }

                // Create the resource version list used as 'TO' for the conversion process

                // Grab the default types list compiled into the exe
                TypeVersionList defaultResourceVersionList = TypeVersionList.HarvestFromAssembly(Assembly.GetAssembly(typeof(ResourceBase)));

                // Load the types list wanted as 'TO', or fall back to default types list
                TypeVersionList customResourceVersionList = null;
                // Without a RESOURCETYPESPATH file, the default list is the target. With one, its
                // list is loaded and checked against the default, and a read failure stops the
                // conversion.
                if (string.IsNullOrWhiteSpace(GMTool.GMTool.ResourcesListJson) ||
                    !FileIO.CheckFileExists(GMTool.GMTool.ResourcesListJson))
                {
                    Console.WriteLine("RESOURCETYPESPATH file path missing. Conversion will target the resource versions " +
                                      "corresponding to this release of ProjectTool.");
                    customResourceVersionList = defaultResourceVersionList;
                }
                else
                {
                    string versionJSONPath = GMTool.GMTool.ResourcesListJson;
                    try
                    {
                        Console.WriteLine("Harvesting resource versions from: " + versionJSONPath);
                        customResourceVersionList =
                            TypeVersionList.LoadFromFileImage(FileIO.ReadDataFile(versionJSONPath), versionJSONPath);
                    }
                    catch (Exception e)
                    {
                        Console.WriteLine("Failed to harvest resource classes and versions from " + versionJSONPath);
                        Console.WriteLine(e.Message);
                        return false;
                    }

                    // Mismatches where the requested version is higher than this tool's are
                    // repaired by swapping in the default entry for that type. Other mismatches
                    // only set the fatal flag when they report themselves fatal.
                    ImmutableList<TypeVersionList.ITypeVersionInfo> typeListErrors =
                        customResourceVersionList.GetListOfMismatchErrorsWhenTargetting(defaultResourceVersionList);
                    if (typeListErrors.Any())
                    {
                        Console.WriteLine("This version of ProjectTool has problems with:");
                        bool fatalErrorOccurred = false;
                        foreach (TypeVersionList.ITypeVersionInfo info in typeListErrors)
                        {
                            Console.WriteLine("    - " + info.Message());
                            if (info is TypeVersionList.TypeVersionTooHigh)
                            {
                                // We can proceed in the event of this type of error, auto downgrade the versions
                                if (!fatalErrorOccurred)
                                {
                                    // Overwrite those with ProjectTools version
                                    List<TypeAndVersion> newList = customResourceVersionList.List.ToList();
                                    // The list is immutable, so a copy is edited: the entry with
                                    // this type name is removed, the default's entry for the same
                                    // name is appended, and a new TypeVersionList is built. First
                                    // throws when no entry has that name, and the outer catch
                                    // turns that into false.
                                    TypeAndVersion removed = newList.First(x => x.TypeName == info.TypeVersionInfo().TypeName);
                                    newList.Remove(removed);
                                    newList.Add(defaultResourceVersionList.List.First(x => x.TypeName == info.TypeVersionInfo().TypeName));
                                    customResourceVersionList = new TypeVersionList(ImmutableList.ToImmutableList(newList));
                                }
                            }
                            else
                            {
                                fatalErrorOccurred |= info.IsFatal();
                            }
                        }

                        // This warning prints for any mismatch, including ones that were repaired
                        // above.
                        Console.WriteLine("This version of ProjectTool cannot target the resources needed by the requested CoreResources DLL.  Consider upgrading ProjectTool to the latest release.");

                        if (fatalErrorOccurred)
                        {
                            Console.WriteLine("Fatal errors with the selected resources mean we cannot continue.");
                            return false;
                        }
                    }
                    Console.WriteLine("Targeting resource versions from: " + GMTool.GMTool.ResourcesListJson);
                }

                // Convert project to a version - change the class versions of any asset the project contains.
                Console.WriteLine("Changing the class revisions of a VERSIONED file");
                Console.WriteLine($"Class count: {customResourceVersionList.List.Count}");
                Console.WriteLine("Source: " + source);
                Console.WriteLine("Destination: " + destination);
                string projectPath = source;
                // Local prefabs are looked up in a prefabs folder beside the .yyp, alongside the
                // central PrefabsFolder.
                string prefabStorageFolderPath = Path.Combine(projectFolderPath, "prefabs");
                PrefabSearchPaths prefabsearchpaths =
                    new(new PrefabCentralPaths(PrefabsFolder),
                        _localFolderPath: prefabStorageFolderPath); // only one folder of prefabs
                SerialiserFilePathProvider serialiserPathInfo = new SerialiserFilePathProvider(
                    _pathToYYP: PathToFolderAndYYP.From(projectPath),
                    _prefabSearchPaths: prefabsearchpaths,
                    _serviceFileIO: Service.GetFileIOFunctions());
                FileConversionFunctionDictionary upgradeFunctions =
                    DynamicVersionConverter.FindResourceUpgradeFunctions();
                // The changed file images come back in converted together with the count of
                // scanned files, and this method writes them itself below.
                ConvertedResourceFiles converted =
                    DynamicVersionConverter.ConvertProjectFilesAndPrefabLibrariesToVersionGiven(projectPath,
                        serialiserPathInfo,
                        jsonFormatToUse: 8,
                        customResourceVersionList,
                        upgradeFunctions);

                // Writing happens unless READONLY is TRUE in any letter case. File images are
                // written before the file system changes are applied, and the list is printed
                // afterwards. In read-only mode only the counts are reported, and true is still
                // returned.
                if ("TRUE" != GlobalArguments[GlobalArgs.READONLY].Value.ToUpper())
                {
                    foreach (ConvertedJsonFileInfo updatedFile in converted.ConvertedFiles)
                    {
                        FileIO.WriteDataFile(updatedFile.FilePath, updatedFile.FileImage);
                    }

                    converted.ApplyAnyFileSystemChanges(); // i.e. folders names for folder resources

                    foreach (ConvertedJsonFileInfo updatedFile in converted.ConvertedFiles)
                    {
                        Console.WriteLine("    - Updated: " + updatedFile.FilePath);
                    }

                    Console.WriteLine($"{converted.ConvertedFiles.Count} files changed of {converted.TotalFilesScanned}");
                }
                else
                {
                    Console.WriteLine(
                        $"Project requested to be read only, {converted.ConvertedFiles.Count} files would have been changed of {converted.TotalFilesScanned}");
                }

                return true;
            }
            catch (Exception e)
            {
                // Only the exception message is logged here, not the stack trace.
                Console.WriteLine(e.Message);
                return false;
            }
        }
    }
}
