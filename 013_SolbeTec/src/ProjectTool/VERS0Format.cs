/*
 * Handles VERS0 projects, which are .yyp files whose recorded version lies between 10 and 20.
 * Setup does one-time resource and adapter discovery and JSON converter setup. On every call it
 * reapplies the downgrade flag and the ordered contract resolvers. CanLoad sets that flag, so it
 * has to run before Load for the flag to take effect. Load may begin a project conversion and then
 * loads the .yyp through the resource library, waiting on its callbacks. Save copies a
 * neighbouring prefabs folder and then hands off to VERS0Project.
 */
using GMTool;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using System.Reflection;
using SolbeTec;
using SolbeTec.Core.Utils;
using SolbeTec.FileAPI;
using SolbeTec.MVC;
using SolbeTec.Plugins.MiscPlugins.MarketplacePackage;
using SolbeTec.Resources;

namespace ProjectTool
{
	public class VERS0Format : AllFormatsBase, IProjectFormat
	{
		/// <summary>
		/// CanLoad sets this to true only when the project version equals FormatVersion exactly,
		/// and Setup copies it into JSONSerialiseInfo.Downgrade.
		/// </summary>
		public bool DowngradeMode = false;
		/// <summary>
		/// Guards the one-time part of Setup for this instance only.
		/// </summary>
		bool IsSetup = false;

		public string FormatName()
		{
			return "VERS0";
		}

		public int FormatVersion()
		{
			return 20;
		}

		public IProject Create(string _name, string _path)
		{
			return null;
		}

		public IProject Import(PackageInfo _pInfo, string _filepath)
		{
			Setup();
			// Brings up the file system, resource, model, editor, macro and language services
			// before the import, then closes the MVC project and shuts the file system down. The
			// result wraps whatever ProjectInfo.Current holds after that.
			FileSystem.Initialise(new FileSystem_Local(new AsyncQueue(8)));
            ResourceManager.Initialise();
            ModelBase.Initialise();
            TextEditorManager.Initialise();
            MacroExpansion.Initialise();
            Language.Initialise();
            Language.DiscoverLanguages(Path.Combine(GMTool.GMTool.ProgramPath ?? string.Empty, "Formats"));
            Language.Select("English");

            var importer = new SolbeTec.Resources.PackageImporter();
			importer.ImportPackage(_pInfo, true, null, _filepath, true);
			IDE.CloseMVCProject();
			FileSystem.Quit();
			return new VERS0Project(this, SolbeTec.Resources.ProjectInfo.Current);
		}

		public bool Export(IProject _project, string _path, ProjectExportDetails _details)
		{
			return false;
		}


		public bool CanSave() => true;
		public bool CanImport(PackageInfo _pInfo) => false;
		public bool CanLoad(string _filepath)
		{
			// The extension is uppercased before the comparison, so ".yyp" is accepted as well.
			string ext = System.IO.Path.GetExtension(_filepath).ToUpper();
			if (".YYP" != ext)
			{
				Console.WriteLine("The project at '{0}' cannot be loaded as VERS0", _filepath);
				return false;
			}

			// Must be 20 or below
			int version = ProjectLoader.ProjectVersion(_filepath);

			// Set downgrade mode
			DowngradeMode = (version == FormatVersion());

			// Examples: version 20 loads with DowngradeMode true, version 15 loads with it false,
			// and 21 or 9 are rejected.
			return (FormatVersion() >= version) && (version >= 10);
		}

		public bool CanEdit() => false;
		public bool CanConvertTo(string _format) => (_format == "AUG23") || (_format == "NOV23") || (_format == "VERSIONED");
		public LoadResult Load(string _path)
		{
			Setup();

			// A conversion is begun only when the project path macro has a non-blank value.
			if (!string.IsNullOrWhiteSpace(DefaultMacros.ProjectFullFilePath))
			{
				ProjectConversion.Begin(_path, true, false);
			}

			string ext = System.IO.Path.GetExtension(_path).ToUpper();
			if (".YYP" == ext)
			{
				var project = LoadYYP(_path);
				if (project == null)
				{
					return LoadResult.Failed($"Converted but failed to reload project");
				}

				return LoadResult.ConvertedAndReloaded(project);
			}
			else
			{
				return LoadResult.Failed("Failed to load project");
			}
		}

		public IProject LoadYYP(string _path)
		{
			GMProject project = null;
			bool isLoaded = false;
			Console.Write("Loading...");
			// LoadProject reports through callbacks. When it returns true, this thread polls every
			// millisecond until the success or failure callback sets isLoaded. The failure
			// callback leaves project null, so null is returned in that case.
			if (SolbeTec.Resources.ProjectInfo.LoadProject(_path, true
					, delegate(ResourceBase _res) { Console.WriteLine("Success"); project = _res as GMProject; isLoaded = true; }
					, delegate (ResourceBase _res, float _progress) { Console.Write("."); }
					, delegate (ResourceBase _res) { Console.WriteLine("Failed"); isLoaded = true; })
				)
			{
				while (!isLoaded)
				{
					System.Threading.Thread.Sleep(1);
				}
			}

			if (project != null)
			{
				return new VERS0Project(this, project);
			}

			return null;
		}

		public bool Save(IProject _project, string _path)
		{
			// If a prefabs folder sits beside the source project file, it is copied beside the
			// target path.
			String srcfolder = System.IO.Path.Combine(System.IO.Path.GetDirectoryName(_project?.GetPath()), "prefabs");
			if (Directory.Exists(srcfolder))
			{
				String dstfolder = System.IO.Path.Combine(System.IO.Path.GetDirectoryName(_path), "prefabs");
				FileIO.CopyFolder(srcfolder, dstfolder);
			}

			// Returns false when the project is not a VERS0Project.
			return (_project as VERS0Project)?.Save(_path) ?? false;
		}

		private void Setup()
		{
            if (!IsSetup)
            {
                Console.WriteLine(SettingUpCoreResourcesMessage);
                FileIO.SetDefaultFileFunctions();
                MessageIO.SetDefaultMessageFunctions();
                ResourceInfo.FindAllResources();
                // The resource adapters (of the libraries and, in the IDE, its plugins) attach to the metadata found.
                ResourceInfo.FindAllResourceAdapters();
                GMProject.LicenseModules = new AllOptionsList();
                // The converters are gathered once from every registered serialise info, with
                // duplicates removed.
                JSONSerialiseInfo.DefaultSettings.Converters = SerialiseInfo.Infos.Values.Select(x => x.jsonConverter).Distinct().ToList();
                IsSetup = true;
            }
            JSONSerialiseInfo.Downgrade = DowngradeMode;
            // New ordered contract resolvers are assigned on every call, not only the first.
            JSONSerialiseInfo.DefaultSettings.ContractResolver = new SolbeTec.Resources.OrderedContractResolver();
            JSONSerialiseInfo.DefaultSerialiser.ContractResolver = new SolbeTec.Resources.OrderedContractResolver();
		}

        /// <summary>
        /// Supplies license module names by reflecting over every loaded assembly for concrete
        /// GMOptionsBase subclasses, and does this again each time Modules is enumerated.
        /// </summary>
        public class AllOptionsList : ILicenseModulesSource
        {
            public IEnumerable<string> Modules => GetAllOptions();

            private List<string> GetAllOptions()
            {
                var allOptions = new List<Type>();

                foreach (var assembly in AppDomain.CurrentDomain.GetAssemblies())
                {
                    var options = assembly.GetTypes().Where(type => type.IsSubclassOf(typeof(GMOptionsBase)) && !type.IsAbstract);
                    allOptions.AddRange(options);
                }

                // Each type name loses its first two characters and every "Options" substring, so
                // a type named GMWindowsOptions would give Windows.
                return allOptions
                    .Select(x => x.Name)
                    .Select(x => x.Remove(0, 2))
                    .Select(x => x.Replace("Options", "")).ToList();
            }
        }
    }
}
