/*
 * Provides the project format named "VERSIONED" at format version 20, with create, import, load,
 * save and export operations built on GMProject and the shared ProjectInfo state. Create, Import
 * and Load first call a one-time Setup that configures file I/O, resource discovery, the prefabs
 * folder and the license-module list; Save and Export do not call it. Create makes its new project
 * current, and Import returns whatever ProjectInfo.Current holds after the package import. Load
 * converts the file in place, loads it on a task and waits for it, and wraps the result in a
 * VERSProject.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using System.Xml.Serialization;
using GMTool;
using GMTool.JSONRepresentation;
using GMTool.Library;
using Newtonsoft.Json;
using ProjectTool.Commands;
using ProjectTool.Utils;
using SolbeTec;
using SolbeTec.Core.Utils;
using SolbeTec.FileAPI;
using SolbeTec.Globalization;
using SolbeTec.Plugins.MiscPlugins.MarketplacePackage;
using SolbeTec.Resources;
using SolbeTec.Resources.YYPSerialiser;
using SolbeTec.Resources.YYPSerialiser.Utils;
using SolbeTec.Resources.YYPSerialiser.Versioning;
using SolbeTec.Settings;

namespace ProjectTool
{
	public class VERSFormat : IProjectFormat
	{
		/// <summary>
		/// Set at the end of Setup so its global initialisation runs only once per instance.
		/// </summary>
		private bool IsSetup = false;
		
		/// <summary>
		/// Load reports ConvertedAndReloaded when this is empty and VersionedUpOrDowngraded
		/// otherwise.
		/// </summary>
		public string ResourceTypesJsonPath        { get; set; } = "";
		public string EnvironmentPackagesFolderPath    { get; set; } = "";

		public string FormatName()
		{
			return "VERSIONED";
		}

		public int FormatVersion()
		{
			return 20;
		}

		public IProject Create(string _name, string _path)
		{
			Setup();
			
			var project = new GMProject {
				name = _name
			};
			project.project = project;

			project.SerialiserSetpathToYYP(_path);

			// default texture and audio groups will always exist
			var textureGroup = new GMTextureGroup { name = "Default" };
			// Each default group is both added to the project and placed in storage, so a new
			// project starts with one texture group and one audio group.
			project.AddResource(textureGroup);
			project.AddResourceToStorage(textureGroup, true, true);

			var audioGroup = new GMAudioGroup { name = "audiogroup_default" };
			project.AddResource(audioGroup);
			project.AddResourceToStorage(audioGroup, true, true);

			// Registered and made current, so code that reads ProjectInfo.Current afterwards sees
			// this project.
			ProjectInfo.AddProject(project);
			ProjectInfo.SetProjectAsCurrent(project);

			return new VERSProject(this, project);
		}

		public IProject Import(PackageInfo _pInfo, string _filepath)
		{
			Setup();

			// Import brings up the file system, MVC, editor, macro and language services itself,
			// and shuts the file system down after the package import.
			FileSystem.Initialise(new FileSystem_Local(new AsyncQueue(8)));
			SolbeTec.MVC.ResourceManager.Initialise();
			SolbeTec.MVC.ModelBase.Initialise();
			TextEditorManager.Initialise();
			MacroExpansion.Initialise();
			Language.Initialise();
			// Languages are discovered under the "Formats" folder of the program path; a null
			// program path gives a relative "Formats".
			Language.DiscoverLanguages(Path.Combine(GMTool.GMTool.ProgramPath ?? "", "Formats"));
			Language.Select("English");
			
			PackageImporter _packageImporter = new PackageImporter();
			_packageImporter.ImportPackage(_pInfo, true, null, _filepath, true);
			IDE.CloseMVCProject();

			FileSystem.Quit();

			// The result is whatever project the importer left current.
			return new VERSProject(this, ProjectInfo.Current);
		}

		public bool Export(IProject _project, string _path, ProjectExportDetails _details)
		{
			PackageExporter _packageExporter = new PackageExporter();
			_packageExporter.SelectResources(_details);

			switch (_details.packageType)
			{
				case ProjectExportDetails.ExportType.Archive:
				case ProjectExportDetails.ExportType.EnvironmentPackage:
				{
					// For example, _path "out/game.zip" stages the project at "out/yyp/game.yyp".
					string _yypPath = Path.Combine(Path.GetDirectoryName(_path) ?? "", "yyp", Path.GetFileNameWithoutExtension(_path) + ".yyp");
					if (!Save(_project, _yypPath))
					{
						Console.WriteLine("Could not export project to: " + _yypPath);
						return false;
					}

					string _yypFolder = Path.GetDirectoryName(_yypPath);
					GMProject _gmProject = (_project as VERSProject).Project();
					if (_details.bundleAllPrefabs)
					{
						_packageExporter.BundleAllPrefabs(_gmProject, _yypFolder);
					}

					// Prefabs are stripped only when neither local prefabs nor bundling was
					// requested.
					if (!_details.localPrefabs && !_details.bundleAllPrefabs)
					{
						_packageExporter.RemovingPrefabs(_yypFolder);
					}

					// Archive gives a .zip and EnvironmentPackage a .yyz; any existing output file
					// is deleted first.
					string _outPath = ProjectExportDetails.ExportType.Archive == _details.packageType
						? Path.ChangeExtension(_path, ".zip")
						: Path.ChangeExtension(_path, ".yyz");
					if (System.IO.File.Exists(_outPath))
					{
						System.IO.File.Delete(_outPath);
					}

					if (!string.IsNullOrWhiteSpace(_yypFolder))
					{
						Console.WriteLine("Packaging: " + _yypFolder + " to " + _outPath);
						ZipUtil.CompressDirectory(_yypFolder, _outPath);
						// The staging folder is zipped, then deleted with everything in it.
						System.IO.Directory.Delete(_yypFolder, true);
					}

					return true;
				}				
				case ProjectExportDetails.ExportType.ArchiveAsset:
				case ProjectExportDetails.ExportType.BinaryPackage:
				{
					// For example, "out/game.zip" becomes "out/game.yymps".
					_path = Path.ChangeExtension(_path, ".yymps");
					_packageExporter.SetPackagePath(_path);
					
					_packageExporter.SaveAndCreateAssetPackage(_details);
					return true;
				}
			}

			// Any other export type reaches here and returns false.
			Console.WriteLine("Unknown Export Type: " + _details.packageType.ToString());
			return false;
		}
		
		public bool CanSave() => true;
		public bool CanImport(PackageInfo _pInfo)
		{
			// A null _pInfo also returns true, because null does not equal EDL.
			return PackageInfo.ePackageType.EDL != _pInfo?.PackageType;
		}

		public bool CanLoad(string _filepath)
		{
			// Upper-casing lets ".yyp" and ".YYP" both pass.
			string extension = System.IO.Path.GetExtension(_filepath).ToUpper();
			if (".YYP" != extension)
			{
				Console.WriteLine("The project at '{0}' cannot be loaded as VERSIONED", _filepath);
				return false;
			}

			int version = ProjectLoader.ProjectVersion(_filepath);
			// Only a project whose stored version equals 20 is loadable by this format.
			return FormatVersion() == version;
		}

		public bool CanEdit() => true;
		
		public LoadResult Load(string _path)
		{
			Setup();
			
			// The source and destination are the same path, so the file is converted in place
			// before loading.
			if (ProjectLoader.ConvertVersionedProject(_path, _path) == false)
			{
				return LoadResult.Failed("Cannot convert project");
			}

			string extension = System.IO.Path.GetExtension(_path).ToUpper();
			IProject project = null;
			
			if (".YYP" == extension)
			{
				project = LoadYYP(_path);
			}
			else
			{
				return LoadResult.Failed("Failed to convert");
			}

			if (project != null)
			{
				if (string.IsNullOrEmpty(ResourceTypesJsonPath))
				{
					return LoadResult.ConvertedAndReloaded(project);
				}
				
				return LoadResult.VersionedUpOrDowngraded(project);
			}

			return LoadResult.Failed("Converted but failed to re-load");
		}
		/// <summary>
		/// Only the exact, case-sensitive name "VERS0" is accepted.
		/// </summary>
		public bool CanConvertTo(string _format) => "VERS0" == _format;

		public IProject LoadYYP(string _path)
		{
			GMProject _project = null;
			
			Console.Write("Loading...");
			
			YYPSerialiser.SerialiserSettings _settings = 
				new YYPSerialiser.SerialiserSettings(true, false, null);

			// The read-only flag is "TRUE" in any letter case.
			bool isReadOnly = "TRUE" == GMTool.GMTool.GlobalArguments[GlobalArgs.READONLY].Value.ToUpper();
			
			Task _proj_load = ProjectInfo.LoadProjectOnTask
			(
				_path, true, _settings, isReadOnly,
				_onSuccess =>
				{
					Console.WriteLine("Success");
					_project = _onSuccess.Resource as GMProject;
					_project.isReadOnly = isReadOnly;
					// After a successful load the global flag is reset to "FALSE", so it affects
					// only this load.
					GMTool.GMTool.GlobalArguments[GlobalArgs.READONLY].Value = "FALSE";
				},
				_progress => {/*skip printing progress*/},
				_onFailed => { Console.WriteLine("Failed: " + _onFailed.SerialiseException.Message); }
			);

			// Blocks until the task ends, so the callback has set _project before the check; null
			// means the load failed.
			_proj_load.Wait();

			if (null != _project)
			{
				return new VERSProject(this, _project);
			}
			
			return null;
		}

		public bool Save(IProject _project, string _path)
		{
			// Copy prefabs to new location
			string prefabsFolder = Path.Combine(Path.GetDirectoryName(_project?.GetPath()), "prefabs");
			// When saving to a different path, a prefabs folder beside the current project is
			// copied beside the new one.
			if (Directory.Exists(prefabsFolder) && !string.IsNullOrWhiteSpace(_path) && _path != _project.GetPath())
			{
				string newPrefabsFolder = Path.Combine(Path.GetDirectoryName(_path), "prefabs");
				FileIO.CopyFolder(prefabsFolder, newPrefabsFolder, null);
			}
			// Returns false when _project is not a VERSProject.
			return (_project as VERSProject)?.Save(_path) ?? false;
		}

		private void Setup()
		{
			if (IsSetup)
			{
				return;
			}
			
			Console.WriteLine("Setting up CoreResources for VERSIONED");
			
			FileIO.SetDefaultFileFunctions();
			if ("TRUE" == GMTool.GMTool.GlobalArguments[GlobalArgs.CASEINSENSITIVE].Value.ToUpper())
			{
				Console.WriteLine("Setting Case-Insensitive Filesystem");
				FileIO.SetCaseInsensitiveFileIOFunctions();
			}
			MessageIO.SetDefaultMessageFunctions();

			ResourceInfo.FindAllResources();
			
			string customPrefabsFolder = GMTool.GMTool.PrefabsFolder;
			if (string.IsNullOrWhiteSpace(customPrefabsFolder))
			{
                // With no prefabs folder configured, a macro-expanded default path is used.
                customPrefabsFolder = MacroExpansion.Expand("${CommonApplicationData}/${program_dir_name}/Prefabs");
			}

			ProjectInfo.Init(customPrefabsFolder);
			
			ProjectInfo.IsIDE = true;
			
			// License modules become every concrete options type found in the loaded assemblies.
			GMProject.LicenseModules = new AllOptionsList();
			IsSetup = true;
		}

		public class AllOptionsList : ILicenseModulesSource
		{
			public IEnumerable<string> Modules => GetAllOptions();

			private List<string> GetAllOptions()
			{
				List<Type> optionTypes = new List<Type>();
				foreach (Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())
				{
					// Every loaded assembly is scanned for non-abstract subclasses of
					// GMOptionsBase.
					IEnumerable<Type> types = assembly.GetTypes()
						.Where(type => type.IsSubclassOf(typeof(GMOptionsBase)) && !type.IsAbstract);
					optionTypes.AddRange(types);
				}

				// For example, a type named "GMWindowsOptions" loses its first two characters to
				// give "WindowsOptions", then "Options" is removed, leaving "Windows".
				return optionTypes
					.Select(x => x.Name)
					.Select(x => x.Remove(0, 2))
					.Select(x => x.Replace("Options", ""))
					.ToList();
			}

			public void AddMissingOptions()
			{
				List<string> options = Modules.ToList();
				// Metadata is matched by rebuilding "GM" + module + "Options" and comparing type
				// names without regard to case.
				IEnumerable<SerialiseMetaData> optionMetaData = SerialiseInfo.MetaData()
					.Where(_meta => options.Find(_x => _meta.type.Name.ToLower() == ("GM" + _x + "Options").ToLower()) != null);

				GMProject project = ProjectInfo.Current;
				foreach (SerialiseMetaData md in optionMetaData)
				{
					GMOptionsBase existing = project.Options
						.FirstOrDefault(x => x?.GetType().Name.ToLower() == md.name.ToLower());
					ResourceMetaData resourceMetaData = md as ResourceMetaData;
					// Only option types with no existing instance in the current project are
					// created and added to storage.
					if (existing == null)
					{
						ResourceBase resource = resourceMetaData.createResource();
						if (resource != null)
						{
							project.AddResourceToStorage(resource, false, true);
						}
					}
				}
			}
		}
	}
}
