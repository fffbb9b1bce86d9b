/*
 * IDE module behind the local package commands: importing a .yymps, .yymp or .gmez file, importing
 * a template package to a new project path, and creating a package through PackageExporter.
 * Initialise stores the IDE package and builds the static importer and exporter the commands use,
 * so it must run before any command. Archives with a prefab.json entry are extracted into a folder
 * instead of going through the importer. PluginInitialised keeps current the certificate
 * preferences that the exporter reads.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

using Core.CoreOS.FileAPI;

using CorePlugins;
using CorePlugins.Attributes;

using SolbeTec.Core.Utils;
using SolbeTec.Core.Utils.Preferences;
using SolbeTec.FileAPI;
using SolbeTec.GUI;
using SolbeTec.GUI.Gadgets;
using SolbeTec.KeyboardShortcuts;
using SolbeTec.Resources;
using static SolbeTec.Resources.ProjectInfo;
using SolbeTec.User.Packaging;

namespace SolbeTec.Plugins.LocalPackage
{
    [Module("LocalPackage", "Local package/gmez import/export handling")]
    public class LocalPackageModule : IProvideIDE, IDisposable, IShortcutContext
    {
        public ModulePackage Package
        {
            get { return m_ide; }
        }

        public void Initialise(ModulePackage _ide)
        {
            m_ide = _ide;
            // When ms_instance is already set, the module is deactivated and returns before
            // creating another importer and exporter.
            if (ms_instance != null)
            {
                // Already instantiated
                PluginManager.ResourceEditorManager.DeactivateModule(GetType(), this);
                return;
            }
            ms_instance = this;

            // The importer and exporter are static, so these assignments replace the ones shared
            // by every instance of the module.
            ms_packageImporter = new PackageImporter(_ide.WindowManager);
            ms_packageExporter = new PackageExporter(_ide.WindowManager);
        }

        bool disposed = false;
        /// <summary>
        /// PackageExporter reads this for the certificate file and password. It is null until
        /// PluginInitialised runs.
        /// </summary>
        internal static CertificatePreferences CertificateSettings { get; private set; }

        public static void PluginInitialised()
        {
            // The preferences are loaded once up front. The handler then reloads them whenever any
            // changed setting name starts with "cloud.Certificate", so later reads see the edited
            // values.
            CertificateSettings = PreferencesManager.Get<CertificatePreferences>();

            PreferencesManager.OnChange.DoEveryTime(
                (_settings) =>
                {
                    if (_settings.Any((_s) => { return _s.StartsWith("cloud.Certificate"); }))
                    {
                        CertificateSettings = PreferencesManager.Get<CertificatePreferences>();
                    }
                });
        }

        /// <summary>
        /// The "${user_directory}" macro is left unexpanded in the returned path.
        /// </summary>
        public static string GetPackageFolder()
        {
            return FileAPIPath.Combine(
                "${user_directory}",
                "Marketplace",
                "Packages");
        }

        PackageInfo.ePackageType PackageTypeFromFilename(string _filename)
        {
            // The extension is lowercased, so "Pack.YYMPS" matches kPackageExtension. The
            // constants include the leading dot; any other extension, or none, gives Unknown.
            string ext = FileAPIPath.GetExtension(_filename).ToLower();
            PackageInfo.ePackageType pkgType = PackageInfo.ePackageType.Unknown;
            switch (ext)
            {
                case kPackageExtension:
                    pkgType = PackageInfo.ePackageType.YYMPS;
                    break;

                case kGMS2PackageExtension:
                    pkgType = PackageInfo.ePackageType.YYMP;
                    break;

                case k1xPackageExtension:
                    pkgType = PackageInfo.ePackageType.GMEZ;
                    break;

                default:
                    break;
            }

            return pkgType;
        }

        [PluginFunction("import_local_package", "", "import local package", "command", null)]
        public void ImportLocalPackage()
        {
            // The dialog opens once, after the next layout pass, rather than straight from the
            // command.
            WindowManager.OnPostLayout.DoOnce(() =>
            {
                IOpenFileDialog openFileDialog = FileSystem.OpenFileDialog();
                // One filter entry accepts all three extensions as "*.yymps;*.yymp;*.gmez".
                openFileDialog.Filters.Add(new Tuple<string, string>(
                    Language.GetString(
                        "FileFilters_Info",
                        "YYMPS,YYMP,GMEZ"),
                    "*" + kPackageExtension + ";*" + kGMS2PackageExtension + ";*" + k1xPackageExtension));
                openFileDialog.MultiSelect = false;
                openFileDialog.InitialDirectory = null;
                // The first callback imports the chosen file, and the second runs the
                // "import_complete" command.
                openFileDialog.ShowDialog(
                    (object _filename, object _user) =>
                    {
                        string filename = _filename.ToString();
                        ImportLocalPackageFile(filename);
                    },
                    (_result, _message, _userData) =>
                    {
                        Command.execute("import_complete");
                    });
            });
        }

        [PluginFunction("import_local_package_file", "", "import local package file", "command", null)]
        public void ImportLocalPackageFile(string _file)
        {
            bool bIsPrefab = false;

            // Check if package file is a prefab:
            List<string> filenamesInArchive = ZipUtil.GetZipArchiveFilelist(_file);
            // A package counts as a prefab only when the archive list contains an entry named
            // exactly "prefab.json".
            if (filenamesInArchive.Contains("prefab.json"))
            {
                bIsPrefab = true;
            }

            if (bIsPrefab)
            {
                // Install the prefab into the prefab central folder:
                string name = Path.GetFileNameWithoutExtension(_file);
                // The prefab goes under a folder named after the file without its extension; for
                // example, "Trees.yymps" installs to "Trees" in the environment packages folder.
                string dstDir = Path.Combine(PrefabCentralPaths.EnvironmentPackagesFolderPath, name);
                // An existing folder is never overwritten; the install stops with an error that
                // names the prefab.
                if (Directory.Exists(dstDir))
                {
                    MessageDialog.ShowError(
                            "Prefab_AlreadyInstalled",
                            null,
                            name).LocaliseTitle = "Prefab_InstallError_Title";
                    return;
                }

                string message = null;
                // A message from the extraction means it failed; the partial folder is removed
                // and the error is shown. Progress is ignored.
                ZipUtil.ExtractZipArchive(
                    _file,
                    dstDir,
                    ref message,
                    _percent => { });

                if (!string.IsNullOrEmpty(message))
                {
                    // Cleanup errors are swallowed so that the extraction error below is still
                    // shown.
                    try
                    {
                        if (Directory.Exists(dstDir))
                        {
                            Directory.Delete(dstDir, true);
                        }
                    }
                    catch (IOException)
                    {
                    }
                    catch (UnauthorizedAccessException)
                    {
                    }

                    // The extraction message itself becomes the dialog text.
                    MessageDialog.ShowError(
                            message,
                            null,
                            name).LocaliseTitle = "Prefab_InstallError_Title";
                    return;
                }

                MessageDialog.ShowSuccess(
                        "Prefab_Install_Title",
                        "Prefab_Installed",
                        name);
            }
            else
            {
                // Files that are not prefabs go through the importer. FromMarketplace is cleared
                // because the constructor defaults it to true.
                PackageInfo info = new PackageInfo(FileAPIPath.GetFileNameWithoutExtension(_file), _file);
                info.PackageType = PackageTypeFromFilename(_file);
                info.FromMarketplace = false;
                // With an unrecognised extension the import ends here without any message.
                if (info.PackageType != PackageInfo.ePackageType.Unknown)
                {
                    ms_packageImporter.ImportPackage(info, false, null, null, true);
                }
            }
        }

        // Import a template package to the selected path:
        [PluginFunction("import_template_package", "", "import local template package file", "command", null)]
        public void ImportTemplatePackageFile(string _file, string _newProjectFilePath, Action _onComplete)
        {
            // Unlike ImportLocalPackageFile, there is no prefab or Unknown-type check, and
            // FromMarketplace keeps its default. The importer gets the second flag true,
            // _onComplete, _newProjectFilePath and a last flag of false.
            PackageInfo info = new PackageInfo(FileAPIPath.GetFileNameWithoutExtension(_file), _file);
            info.PackageType = PackageTypeFromFilename(_file);
            ms_packageImporter.ImportPackage(info, true, _onComplete, _newProjectFilePath, false);
        }

        private void ShowPublisherPage(List<PublisherAccountItem> pubAccounts)
        {
            string page;

            // The first publisher account's id selects the tools page; for example, id 42 gives
            // "<marketplaceURI>/publishers/tools/42". A null or empty list goes to the
            // registration page.
            if (pubAccounts != null && pubAccounts.Count > 0)
            {
                int id = pubAccounts[0].id;
                page = $"{MacroExpansion.Expand("${marketplaceURI}")}/publishers/tools/{id.ToString()}";
            }
            else
            {
                page = $"{MacroExpansion.Expand("${marketplaceURI}")}/registration";
            }

            // The page is printed before the session token is appended as the "s" query parameter.
            // The page then opens in an external browser.
            System.Console.WriteLine(page);
            page += "?s=" + IDE.CurrentUser.SessionToken;
            IDE.OpenBrowser(page, true); // bExternal = true
        }

        [PluginFunction("create_local_package", "", "create local package", "command", null)]
        public void CreateLocalPackage()
        {
            ms_packageExporter.CreatePackage();
        }

        #region IDisposable & finaliser
        /// <summary>
        /// Disposal only sets the disposed flag, and SuppressFinalize stops the finaliser from
        /// running afterwards.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (!disposed)
            {
                disposed = true;
            }
        }

        ~LocalPackageModule()
        {
            Dispose(false);
        }
        #endregion

        #region Data members

        private ModulePackage m_ide;

        #region Singletons

        /// <summary>
        /// Initialise sets this to the module that created the static importer and exporter.
        /// </summary>
        private LocalPackageModule ms_instance = null;
        static private PackageExporter ms_packageExporter = null;
        static private PackageImporter ms_packageImporter = null;

        #endregion

        /// <summary>
        /// The extensions keep the leading dot and are lowercase, matching the lowercased extension
        /// compared in PackageTypeFromFilename and the import dialog filter.
        /// </summary>
        internal const string kPackageExtension = ".yymps";
        internal const string kGMS2PackageExtension = ".yymp";
        internal const string k1xPackageExtension = ".gmez";

        #endregion
    }
}
