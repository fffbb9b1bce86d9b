/*
 * Builds an IDE workspace tab where the user picks project assets to export as a prefab package,
 * fills in package metadata, and produces a .yymps package plus a package.json manifest. A
 * BuilderTree of project resources drives the state. RecalculateDeps walks it to fill the visible,
 * included and dependency sets, merging dependencies computed once per asset and cached with
 * manual ones kept in ExtraDeps. Details and selections are saved as package.json and
 * prefab_assets.json in a save directory chosen by preference, and are reloaded when the tab
 * opens. Packaging saves the project, writes the icon and a publish-form package.json to the temp
 * directory, and then runs an EXPORT command through ProjectTool. A separate window keeps registry
 * entries in a per-user JSON file, with passwords passed through EncryptionUtil.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Assembly = System.Reflection.Assembly;
using Log = SolbeTec.Core.Utils.Log;
using System.Text;
using System.Text.RegularExpressions;
using CorePlugins;
using CorePlugins.Attributes;
using Core.CoreOS.FileAPI;
using global::Graphics;
using Newtonsoft.Json;
using SolbeTec.GUI;
using SolbeTec.GUI.Gadgets;
using SolbeTec.GUI.Layout;
using SolbeTec.GUI.Styles;
using SolbeTec.Core.Utils;
using SolbeTec.KeyboardShortcuts;
using SolbeTec.Resources;
using SolbeTec.Resources.Prefabs;
using SolbeTec.Resources.YYPSerialiser;
using FileSystem = SolbeTec.FileAPI.FileSystem; //Note: conflicting namespaces
using static SolbeTec.IDE;
using Core.CoreOS.Graphics;
using System.Collections.Immutable;
using System.Runtime;
using SolbeTec.Core.Utils.Preferences;
using System.Runtime.Serialization;

namespace SolbeTec.Plugins.PrefabBuilder
{
	/// <summary>
	/// Works as a single-tab module. Initialise either builds the tab or re-activates the one held
	/// in the static ms_workspaceTab. In every path it deactivates itself once its tab is gone.
	/// </summary>
	[Module("Prefab Builder", "")]
	public class PrefabBuilderModule : IProvideIDE, IDisposable, IShortcutContext
	{
		// prefab_assets.json
		public class AssetSelectionJson
		{
			/// <summary>
			/// WriteAssetSelections picks the value per node. Visible nodes get Exported, nodes
			/// that are only Included get Included, and nodes written only because they carry
			/// manual deps get None.
			/// </summary>
			public enum eExportType
			{
				None = 0,
				Included = 1,
				Exported = 2
			}

			/// <summary>
			/// name is a key built by MakeResourceKey. deps holds the keys of manually added
			/// dependencies and stays null when there are none, so the Ignore null setting leaves
			/// it out of the JSON.
			/// </summary>
			public class ResEntry
			{
				public eExportType export { get; set; }
				public string name { get; set; }
				public string[]? deps { get; set; }

				public ResEntry() { }

				public ResEntry(string _name, string[]? _deps)
				{
					name = _name;
					deps = _deps;
				}
			}

			/// <summary>
			/// Written as 1.0; LoadAssetSelections reads the file without checking this value.
			/// </summary>
			public Version Version { get; set; } = new(1, 0);
			public ResEntry[]? assets { get; set; }
		}

		// package.json
		private class PackageJson
		{
			/// <summary>
			/// LoadDetailsFrom decodes the icon only when mime contains "png". data is the Base64
			/// text of the PNG bytes.
			/// </summary>
			public class IconData
			{
				public string? mime { get; set; }
				public string? data { get; set; }
			}

			public class PackageConfig
			{
				public string? destination { get; init; }

				public IconData? icon { get; set; }
				public string? displayName { get; set; }
				public string? shortDescription { get; set; }

				/// <summary>
				/// Each value is "&gt;=" followed by the version typed in a MinVersionGadget.
				/// LoadDetailsFrom strips that prefix back off.
				/// </summary>
				public Dictionary<IDE.eBuildType, string>? ide_versions { get; set; }

				public bool visible { get; set; } = true;
				public bool notifyOfUpdates { get; set; }
				public bool requiresRestart { get; set; }
				public string supportedArchitecture { get; set; } = "any";
				public string removeDependenciesOnUninstall { get; set; } = "always";
			}

			public string? name { get; set; }
			public string? version { get; set; }
			public string? description { get; set; }

			/// <summary>
			/// The first entry is "&lt;PackageId&gt;-&lt;version&gt;.yymps". LoadDetailsFrom
			/// recovers PackageId from it by cutting at the last '-'.
			/// </summary>
			public IReadOnlyList<string>? files { get; set;  }
			public List<string>? keywords { get; set; }
			public string? author { get; set; }
			public string? license { get; set; }
			public PackageConfig? gm { get; set; }
		}

		/// <summary>
		/// Assigned only after Initialise passes its project and feature checks; Package and
		/// WindowInterface read through it.
		/// </summary>
		private ModulePackage m_ide;
		public ModulePackage Package => m_ide;
		private IWindowInterface WindowInterface => Package.WindowManager;
		/// <summary>
		/// Static, so a second Initialise finds the open tab and activates it instead of building
		/// another. The tab's OnDestroyed handler resets it to null.
		/// </summary>
		private static TabItem ms_workspaceTab;
		/// <summary>
		/// Largest width and height in pixels accepted for a browsed icon; also passed as both
		/// arguments of the max-size label text.
		/// </summary>
		const int kMAX_ICON_SIZE = 172;
		const string kLICENCE_FILE = "licence.txt";

		// GUI crap
		GUIBase? m_packageWarningIcon;
		GUIBase? m_collectionNameWarningIcon;
		GUIBase? m_packageIdWarningIcon;
		TextBox? m_packageScope;
		TextBox? m_packageName;
		/// <summary>
		/// Major, minor and build boxes, in that order; PackageVersion joins their text with dots.
		/// </summary>
		NumericTextBox[] m_packageVersionBoxes = new NumericTextBox[3];
		TextBox? m_publisherName;
		TextBox? m_collectionName;
		TextBox? m_packageID;
		Image? m_iconImage;
		/// <summary>
		/// Non-null means an icon has been set. Initialise uses null to decide whether to fall back
		/// to the project's template icon.
		/// </summary>
		string? m_base64IconData;
		/// <summary>
		/// Raw PNG bytes that SaveAndCreateAssetPackage writes to the temp directory as the package
		/// icon.
		/// </summary>
		byte[]? m_iconPNGBytes;
		/// <summary>
		/// Reference-counted image; each holder calls DecRefCount before replacing it and on
		/// Dispose to balance the IncRefCount taken when it was created.
		/// </summary>
		ImageRef? m_iconImageRef;
		FileInputGadget? m_licenseBrowse;
		Button? m_licenseViewButton;
		TextBox? m_keywords;
		TextBox? m_descShort;
		MultiLineTextBox? m_descFull;
		BuilderTree? m_tree;
		ListBox? m_assetDepsListbox;
		Label? m_assetDepsLabel;
		Button? m_btnAddAssetDeps;
		ListBox? m_pkgDepsListbox;
		SolbeTec.GUI.Window? m_msgBox;
		Button? m_refreshButton;
		/// <summary>
		/// Seconds accumulated by Tick; polling starts once it reaches 0.5.
		/// </summary>
		private double m_refreshCounter = 0.0;
		/// <summary>
		/// Last forced collection references seen by Tick; the dependency list box is rebuilt when
		/// the project's list stops matching it.
		/// </summary>
		GMProject[] mCollectionReferences = Array.Empty<GMProject>();
		StackPanel? mMinVersionStack;
		Button? mMinVersionAddButton;
		/// <summary>
		/// At most one gadget per build type, because AddVersionEntry returns an existing gadget
		/// instead of adding a second one.
		/// </summary>
		readonly Dictionary<SolbeTec.IDE.eBuildType, MinVersionGadget> mMinVersionGadgets = new();

		// Package save location
		private string? m_localPackageSavePath;
		// Distribute package window
		private ListBox? m_registryListbox;
		/// <summary>
		/// Only one distribute window exists at a time; its OnDestroyed handler resets this to
		/// null.
		/// </summary>
		private Window? m_distributeWindow;
		private Window? m_registryEditWindow;

		/// <summary>
		/// Automatic dependencies of one asset: the assets themselves and the distinct other
		/// projects they belong to.
		/// </summary>
		private record DependencyInfo(ImmutableArray<ResourceBase> AssetDeps, ImmutableArray<GMProject> ProjectDeps);

		/// <summary>
		/// Resources whose tree node is marked Visible, which are the prefab's exported assets.
		/// </summary>
		private HashSet<ResourceBase> VisibleResources = new HashSet<ResourceBase>();
		/// <summary>
		/// Every resource that goes into the package: Visible or Included nodes, plus the manual
		/// deps of Visible nodes.
		/// </summary>
		private HashSet<ResourceBase> IncludedResources = new HashSet<ResourceBase>();
		/// <summary>
		/// Cache filled by GetAssetDependencyInfo; only RefreshAssetTree clears it.
		/// </summary>
		private Dictionary<ResourceBase, DependencyInfo> PerAssetDependencies = new Dictionary<ResourceBase, DependencyInfo>();
		/// <summary>
		/// Union of the automatic deps of every included resource, plus included resources that are
		/// themselves manual deps. IsDependency answers from this set.
		/// </summary>
		private HashSet<ResourceBase> AssetDependencies = new HashSet<ResourceBase>();
		/// <summary>
		/// Manual dependencies per target resource, added from the deps explorer or loaded from
		/// prefab metadata or prefab_assets.json.
		/// </summary>
		private Dictionary<ResourceBase, List<ResourceBase>> ExtraDeps = new Dictionary<ResourceBase, List<ResourceBase>>();
		/// <summary>
		/// Other projects referenced by included assets. RecalculateDeps replaces it only when the
		/// new set differs, so the list box is rebuilt only then.
		/// </summary>
		private HashSet<GMProject> ProjectDependencies = new HashSet<GMProject>();
		/// <summary>
		/// Computes a resource's dependencies once and caches them. The base group and the resource
		/// itself are dropped, and project deps are the projects of the remaining deps minus the
		/// current one, made distinct through a HashSet. For example, deps spr_a in the current
		/// project and spr_b and snd_c both in project P give ProjectDeps = [P].
		/// </summary>
		private DependencyInfo GetAssetDependencyInfo(ResourceBase res)
		{
			if(!PerAssetDependencies.TryGetValue(res, out DependencyInfo? info))
			{
				// Don't want the base group self-reference, or to export self
				var deps = res.GetExportDependencies(true).Where(_res => (_res is not GMBaseGroup) && (_res != res));

				var projectDeps = deps.Select(_res => _res.project).Where(_proj => _proj != ProjectInfo.Current);

				info = new( deps.ToImmutableArray(), projectDeps.ToHashSet().ToImmutableArray() );
				PerAssetDependencies[res] = info;
			}
			return info;
		}

		/// <summary>
		/// Answers from the set built by the last RecalculateDeps, so it is only current after that
		/// runs.
		/// </summary>
		public bool IsDependency(ResourceBase res) => AssetDependencies.Contains(res);

		/// <summary>
		/// Rebuilds the visible, included and dependency sets from the tree's node flags.
		/// IncludedResources must be complete, manual deps included, before the loop that gathers
		/// their dependency info. Example: obj_player is Visible with manual dep spr_x. spr_x joins
		/// IncludedResources, its own automatic deps are merged in, and because it is a manual dep
		/// it is also added to AssetDependencies.
		/// </summary>
		public void RecalculateDeps()
		{
			AssetDependencies.Clear();
			VisibleResources.Clear();
			IncludedResources.Clear();

			var extraDeps = new HashSet<ResourceBase>();
			var projDeps = new HashSet<GMProject>();
			// Folder nodes and nodes without a resource are skipped; only leaf resources count.
			m_tree!.VisitNodes((_node) =>
			{
				var res = _node.Resource;
				if (res != null && !_node.IsFolder)
				{
					// Build a list of all resources that will be packaged
					if (_node.Visible || _node.Included)
						IncludedResources.Add(res);

					if (_node.Visible)
					{
						VisibleResources.Add(res);

						// Merge in the manual dependency list for this resource
						if (ExtraDeps.TryGetValue(res, out List<ResourceBase>? xdeps))
							extraDeps.UnionWith(xdeps);
					}
				}
			});

			// Any manually-selected deps must also be packaged
			IncludedResources.UnionWith(extraDeps);

			// Iterates the completed included set, so the automatic deps of manual deps are
			// gathered as well.
			foreach (var res in IncludedResources)
			{
				var depInfo = GetAssetDependencyInfo(res);

				// Collect our deps
				projDeps.UnionWith(depInfo.ProjectDeps);
				AssetDependencies.UnionWith(depInfo.AssetDeps);

				// If this asset has manually-chosen deps beyond the default set, then ensure they appear in the asset list at the end of the package so we know what to select
				if (extraDeps.Contains(res))
					AssetDependencies.Add(res);
			}

			m_tree!.RefreshGadgets(); // Sync check-boxes

			// Project deps have changed? Tell UIs to update
			if (!projDeps.SetEquals(ProjectDependencies))
			{
				ProjectDependencies = projDeps;
				PopulatePackageDependencyList();
			}
		}

		/// <summary>
		/// Returns false for a null argument or when the dependency is already listed; otherwise
		/// records it and returns true. The list is created on first use. Sets are recalculated
		/// only when the target is Visible, since RecalculateDeps merges manual deps only from
		/// visible nodes.
		/// </summary>
		public bool AddDependency(ResourceBase _targetRes, ResourceBase _resource)
		{
			if (_targetRes == null || _resource == null)
				return false;

			bool bSuccess = false;
			ExtraDeps.TryGetValue(_targetRes, out List<ResourceBase>? list);
			if(list==null)
			{
				list = new List<ResourceBase>();
				ExtraDeps[_targetRes] = list;
			}
			if(!list.Contains(_resource))
			{
				list.Add(_resource);
				bSuccess = true;

				if (VisibleResources.Contains(_targetRes))
					RecalculateDeps(); // Not fast, but should be ok as we're not likely to have many exported rsrc
			}
			return bSuccess;
		}

		/// <summary>
		/// Returns true only when the dependency was in the target's list. An emptied list stays in
		/// ExtraDeps, and the Any() checks elsewhere treat it as having no extra deps.
		/// </summary>
		public bool RemoveDependency(ResourceBase _targetRes, ResourceBase _resource)
		{
			if(ExtraDeps.TryGetValue(_targetRes, out List<ResourceBase>? list) && list.Remove(_resource))
			{
				if (VisibleResources.Contains(_targetRes))
					RecalculateDeps(); // Not fast, but should be ok as we're not likely to have many exported rsrc
				return true;
			}
			return false;
		}

		/// <summary>
		/// Static setup that runs once the plugin is loaded. It does nothing unless the
		/// prefab-builder feature is on. It registers the preferences and adds a Tools menu entry
		/// that runs the open_prefab_builder command. The entry is active only when a project is
		/// current at this moment.
		/// </summary>
		static public void PluginInitialised()
		{
			if(!SolbeTec.IDE.IsFeatureEnabled("prefab-builder"))
				return;

			PreferencesManager.Register(typeof(PrefabBuilderPrefs));

			var mastDetails = SolbeTec.IDE.WindowManager.GetDesktopDetails(SolbeTec.IDE.MasterDesktopID);
			if (mastDetails.HasChrome())
			{
				var tools = mastDetails.MasterMenuBar?.FindGadget<MenuBarEntry>("bar_tools");
				if(tools != null)
				{
					var menuEntry = tools.ContextMenu.AddLocalisedEntry("PrefabBuilder_Title", () => Command.execute("open_prefab_builder"));
					menuEntry.MenuEntryID = new LayoutID("bar_tools_prefab_builder");
					menuEntry.Active = SolbeTec.Resources.ProjectInfo.Current != null;
				}
			}
		}
		/// <summary>
		/// Reverses PluginInitialised, removing the menu entry by the same LayoutID it was given.
		/// </summary>
		public static void Unload()
		{
			PreferencesManager.Unregister(typeof(PrefabBuilderPrefs));

			var mastDetails = SolbeTec.IDE.WindowManager.GetDesktopDetails(SolbeTec.IDE.MasterDesktopID);
			if (mastDetails.HasChrome())
			{
				(mastDetails.MasterMenuBar?.FindGadget("bar_tools") as MenuBarEntry)?.ContextMenu?.RemoveEntry("bar_tools_prefab_builder");
			}
		}

		/// <summary>
		/// The layout must exist before any Load call, because every loader writes into its
		/// gadgets. Details come first, then the prefab project's metadata overrides them, then
		/// asset selections, then fallbacks from the project's main options for empty fields.
		/// </summary>
		public void Initialise(ModulePackage _ide)
		{
			// Without a current project or the feature flag the module deactivates straight away
			// and builds nothing.
			if (SolbeTec.Resources.ProjectInfo.Current == null || !SolbeTec.IDE.IsFeatureEnabled("prefab-builder"))
			{
				PluginManager.ResourceEditorManager.DeactivateModule(GetType(), this);
				return;
			}

			m_ide = _ide;

			// Show existing
			if(ms_workspaceTab != null && !ms_workspaceTab.Destroyed)
			{
				// Brings the existing tab forward and drops this second instance, so only one
				// builder is ever open.
				ms_workspaceTab.TabControlGadget.ActivateTab(ms_workspaceTab);
				PluginManager.ResourceEditorManager.DeactivateModule(GetType(), this);
				return;
			}

			List<ResourceBase>? resourceSelection = null;
			// Params[0] may carry a list of resources to preselect; any other type leaves the
			// selection null.
			if (m_ide.Params.Length != 0)
				resourceSelection = m_ide.Params[0] as List<ResourceBase>;

			// Loads the registry list before the layout, so the distribute window can show it at
			// once.
			LoadRegistryEntries();

			GUIBase layout = CreateLayout();

			ms_workspaceTab = WindowInterface.OpenLocalisedDesktopTab("PrefabBuilder_Title", layout, false);
			ms_workspaceTab.IgnoreLayoutSerialization = true;
			ms_workspaceTab.AllowEditTitle = false;
			// Closing the tab saves details and selections, clears the static tab and deactivates
			// the module.
			ms_workspaceTab.OnDestroyed.DoEveryTime((_destroyed) =>
			{
				SaveDetails();
				ms_workspaceTab = null!;
				PluginManager.ResourceEditorManager.DeactivateModule(GetType(), this);
			});

			bool filledInFromSaveData = false;

			// For a prefab project, package.json beside the .yyp is tried first and the save
			// directory is the fallback. Non-empty metadata fields then overwrite what was loaded.
			if (SolbeTec.Resources.ProjectInfo.Current.IsPrefabProject())
			{
				string metaPath = FileAPIPath.Combine(FileAPIPath.GetDirectoryName(SolbeTec.Resources.ProjectInfo.Current.pathToYYP)!, "package.json");
				if (!LoadDetailsFrom(metaPath))
					LoadDetails();

				PrefabMetadata meta = SolbeTec.Resources.ProjectInfo.Current.mPrefabMetadata;
				if (!string.IsNullOrEmpty(meta.DisplayName))
					CollectionName = meta.DisplayName;
				if (!string.IsNullOrEmpty(meta.Description))
					PackageDescriptionShort = meta.Description!;
				if (!string.IsNullOrEmpty(meta.Author))
					PublisherName = meta.Author!;
				if (!string.IsNullOrEmpty(meta.PackageId))
					PackageId = meta.PackageId!;
				if (!string.IsNullOrEmpty(meta.Version))
				{
					// Missing version parts become "0" and extra parts are ignored, so "2.1" fills
					// the boxes 2, 1, 0.
					var versionNums = SolbeTec.Resources.ProjectInfo.Current.mPrefabMetadata?.Version.Split('.');
					for(int i=0;i<3;++i)
						m_packageVersionBoxes[i].Text = i < versionNums.Length ? versionNums[i] : "0";
				}
				var pkgDirectory = FileAPIPath.GetDirectoryName(SolbeTec.Resources.ProjectInfo.Current.pathToYYP)!;
				// The icon is looked for as "<PackageIdAndVersion>.png" in the project folder.
				string iconPath = FileAPIPath.Combine(pkgDirectory, meta.PackageIdAndVersion + ".png");
				if (SolbeTec.Resources.FileIO.CheckFileExists(iconPath))
					SetIconFromFileImage(iconPath);

				string licencePath = FileAPIPath.Combine(pkgDirectory, kLICENCE_FILE);
				if(SolbeTec.Resources.FileIO.CheckFileExists(licencePath))
				{
					LicenceFilePath = licencePath;
					m_licenseViewButton!.Deactivated = false;
				}
			}
			else
			{
				LoadDetails();
			}

			// A passed-in selection takes precedence over prefab metadata and saved selections.
			if (resourceSelection?.Any() == true)
			{
				// Use asset selection from a previous prefab requirements test run.
				HashSet<ResourceBase> resourceSet = new(resourceSelection);
				m_tree.VisitNodes((_node) =>
				{
					if (!_node.IsFolder && _node.Resource != null && resourceSet.Contains(_node.Resource))
					{
						// Preselected resources become both exported and packaged.
						_node.Visible = _node.Included = true;
					}
				});
				filledInFromSaveData = true;
			}
			else
			{
				if (SolbeTec.Resources.ProjectInfo.Current.IsPrefabProject())
					filledInFromSaveData = PopulateTreeFromPrefabMeta();
				if (!filledInFromSaveData)
					LoadAssetSelections();
			}
			// LoadAssetSelections refreshes the tree and sets on its own, so this block covers
			// only the other two fill paths.
			if (filledInFromSaveData)
			{
				m_tree.UpdateFolderStates();
				RecalculateDeps();
				m_tree.RefreshGadgets();
			}

			// Main options only fill gaps: the full description when it is empty and the icon when
			// none has been set.
			GMMainOptions? options = SolbeTec.Resources.ProjectInfo.Current.adapter<GMProjectAdapter>().GetMainOptions();
			if (options != null)
			{
				// Only overwrite with (non-prefab) main options metadata if it isn't present from other sources
				if (string.IsNullOrEmpty(PackageDescriptionFull))
					PackageDescriptionFull = options.option_template_description;
				if (m_base64IconData == null)
					SetIconFromFileImage(options.option_template_icon);
			}
		}

		/// <summary>
		/// Called every IDE tick. Once at least half a second has accumulated, it compares the
		/// project's forced prefab references with the last copy and rebuilds the dependency list
		/// on change. Any exception is logged rather than thrown out of the tick.
		/// </summary>
		[PluginFunction("inspector_tick", "ide_tick", "Tick the inspector window", PluginFunctionType.Command)]
		public void Tick()
		{
			try
			{
				// Until we get a dependency callback, just poll for changes in the list.
				m_refreshCounter += DeltaTime.TotalSeconds;
				if (m_refreshCounter >= 0.5)
				{
					var refs = SolbeTec.Resources.ProjectInfo.Current?.ForcedPrefabProjectReferences;
					if (refs != null && !refs.SequenceEqual(mCollectionReferences))
					{
						mCollectionReferences = refs.OfType<GMProject>().ToArray();
						PopulatePackageDependencyList();
					}
				}
			}
			catch(Exception e)
			{
				Log.Write(eLog.Error, e.ToString());
			}
		}

		/// <summary>
		/// Marks nodes from the prefab project's exports and returns true when at least one export
		/// matched a tree node. Exports flagged IsDependency are not marked. Stored dependencies
		/// that the automatic calculation does not produce become manual deps. Example: obj_a
		/// stored with spr_a and spr_b while only spr_a is computed gives ExtraDeps[obj_a] =
		/// [spr_b].
		/// </summary>
		private bool PopulateTreeFromPrefabMeta()
		{
			bool bResult = false;
			PrefabMetadata meta = SolbeTec.Resources.ProjectInfo.Current.mPrefabMetadata;
			if (meta.Exports?.Any() == true)
			{
				var nodeMap = m_tree!.GetAssetNodeMap();
				foreach (var expMeta in meta.Exports)
				{
					var res = expMeta.Asset;
					if (res != null && !expMeta.IsDependency && nodeMap.TryGetValue(expMeta.Asset, out TreeNode? node))
					{
						node.Included = node.Visible = true;
						bResult = true;

						if (expMeta.DependencyAssets?.Any() == true)
						{
							var depInfo = GetAssetDependencyInfo(res);
							var deps = depInfo.AssetDeps.ToHashSet();

							// Gripe, if the stored deps are different from the deps we can auto-calculate, then track them manually
							foreach (var dep in expMeta.DependencyAssets)
							{
								// Base groups are dropped, matching GetAssetDependencyInfo, which
								// also excludes them.
								if (dep is GMBaseGroup || dep == null)
									continue;
								if (!deps.Contains(dep))
								{
									if (!ExtraDeps.TryGetValue(res, out List<ResourceBase>? xdeps))
									{
										xdeps = new List<ResourceBase>();
										ExtraDeps[res] = xdeps;
									}
									xdeps.Add(dep);
								}
							}
						}
					}
				}
			}

			return bResult;
		}

		/// <summary>
		/// Throws when the layout is missing. Otherwise it finds each named gadget, wires its
		/// handlers, builds the resource tree and the dependency list box, and returns the root for
		/// the tab. Version boxes start at 1.0.0.
		/// </summary>
		GUIBase CreateLayout()
		{
			GUIBase layoutRoot = (WindowInterface.CreateLayout("PrefabBuilder2")?.FirstOrDefault()) as GUIBase ?? throw new Exception("PrefabBuilder layout missing");

			m_packageWarningIcon = layoutRoot.FindGadget("pkgname_warning_icon");
			m_collectionNameWarningIcon = layoutRoot.FindGadget("collection_warning_icon");
			m_packageIdWarningIcon = layoutRoot.FindGadget("packageid_warning_icon");
			m_packageScope = layoutRoot.FindGadget<TextBox>("package_scope");
			m_packageName = layoutRoot.FindGadget<TextBox>("package_name");
			m_publisherName = layoutRoot.FindGadget<TextBox>("publisher_name");
			m_collectionName = layoutRoot.FindGadget<TextBox>("collection_name");
			m_packageID = layoutRoot.FindGadget<TextBox>("package_id");
			m_packageVersionBoxes[0] = layoutRoot.FindGadget<NumericTextBox>("version_major");
			m_packageVersionBoxes[1] = layoutRoot.FindGadget<NumericTextBox>("version_minor");
			m_packageVersionBoxes[2] = layoutRoot.FindGadget<NumericTextBox>("version_build");
			m_packageVersionBoxes[0].Text = "1";
			m_packageVersionBoxes[1].Text = "0";
			m_packageVersionBoxes[2].Text = "0";

			m_keywords = layoutRoot.FindGadget<TextBox>("keywords");

			m_iconImage = layoutRoot.FindGadget<Image>("icon_image");
			m_iconImage.StyleName = "pman_pkg_default_icon";
			layoutRoot.FindGadget<Button>("icon_browse")!.OnButtonClick.DoEveryTime(BrowseForIconImage);
			layoutRoot.FindGadget<Label>("max_size_label").LocalisationArguments = new string[] {kMAX_ICON_SIZE.ToString(), kMAX_ICON_SIZE.ToString()};

			m_licenseBrowse = layoutRoot.FindGadget<FileInputGadget>("license_browse");
			m_licenseBrowse.SetFilterType("FileFilter_TextFile", "*.txt");
			// The view button is enabled only while the chosen licence path points to an existing
			// file.
			m_licenseBrowse.OnValueChanged.DoEveryTime((_filePath) =>
			{
				bool bValid = FileIO.CheckFileExists(_filePath);
				m_licenseViewButton!.Deactivated = !bValid;
			});
			m_licenseViewButton = layoutRoot.FindGadget<Button>("license_view_button");
			m_licenseViewButton.Deactivated = true;
			m_licenseViewButton.OnButtonClick.DoEveryTime(()=>
			{
				FileSystem.OpenFile(m_licenseBrowse.ValueToString());
			});

			m_descShort = layoutRoot.FindGadget<TextBox>("desc_short");
			m_descFull = layoutRoot.FindGadget<MultiLineTextBox>("desc_full");
			m_descFull.WrapText = true;

			m_pkgDepsListbox = layoutRoot.FindGadget<ListBox>("pkg_deps_list");

			var treeCell = layoutRoot.FindGadget("tree_cell");
			var depsCell = layoutRoot.FindGadget("deps_cell");
			m_assetDepsLabel = layoutRoot.FindGadget<Label>("asset_deps_label");
			m_assetDepsLabel.LocalisationArguments = new string[] { string.Empty }; // "No asset selected"

			// Packaging starts only after validation passes; a name warning may instead ask for
			// confirmation first.
			layoutRoot.FindGadget<Button>("btn_package_install").OnButtonClick.DoEveryTime(() =>
			{
				if (ValidatePackageDetails())
					PackageAndInstall();
			});

			Button? distribButton = layoutRoot.FindGadget<Button>("btn_distribute");
			if (distribButton != null)
			{
				distribButton.OnButtonClick.DoEveryTime(() =>
				{
					ShowDistributePackageWindow();
				});
			}

			m_btnAddAssetDeps = layoutRoot.FindGadget<Button>("btn_add_asset_deps");
			m_btnAddAssetDeps.OnButtonClick.DoEveryTime(ShowDepsExplorer);
			m_btnAddAssetDeps.Deactivated = true;

			Button? saveBtn = layoutRoot.FindGadget<Button>("btn_save");
			if(saveBtn != null)
				saveBtn.OnButtonClick.DoEveryTime(SaveDetails);

			layoutRoot.FindGadget<Button>("btn_close").OnButtonClick.DoEveryTime(() =>
			{
				// Closing the tab runs its OnDestroyed handler, which saves the current state.
				ms_workspaceTab.CloseTab();
			});

			m_refreshButton = layoutRoot.FindGadget<Button>("button_refresh_tree");
			if (m_refreshButton != null)
			{
				m_refreshButton.OnButtonClick.DoEveryTime(RefreshAssetTree);
			}

			// version dependency stuff
			mMinVersionStack = layoutRoot.FindGadget<StackPanel>("minver_stack");
			mMinVersionAddButton = layoutRoot.FindGadget<Button>("btn_add_minver");

			// add a gadget for the currently running ide version by default
			MinVersionGadget ide = AddVersionEntry(SolbeTec.IDE.eBuildType.IDE);
			Version? appVersion = Assembly.GetEntryAssembly()!.GetName().Version;
			ide.Version = appVersion!.ToString();

			// Builds a menu with one entry per build type. The IDE type is left out, and so is the
			// debug type unless the user is an internal developer. Types that already have a
			// gadget are shown inactive.
			mMinVersionAddButton.OnMouseDown.DoEveryTime((_mx, _my, _buttons) =>
			{
				var ctxMenu = new ContextMenu { DestroyOnClose = true };

				// add an entry for each build type that does not already have one and isnt the ide one
				SolbeTec.IDE.eBuildType[] allBuildTypes = Enum.GetValues<SolbeTec.IDE.eBuildType>();
				foreach (SolbeTec.IDE.eBuildType buildType in allBuildTypes)
				{
					// debug is skipped
					if (buildType == SolbeTec.IDE.eBuildType.eBuildType_Debug && SolbeTec.IDE.CurrentUser.InternalDeveloper == false)
					{
						continue;
					}

					if(buildType == SolbeTec.IDE.eBuildType.IDE)
					{
						continue;
					}

					// foreach gives each iteration its own buildType variable, so each lambda adds
					// the type of its own entry.
					MenuEntry entry = ctxMenu.AddEntry(MinVersionGadget.GetBuildTypeCaption(buildType), () => AddVersionEntry(buildType));

					if(GetVersionEntry(buildType) != null)
					{
						entry.Active = false;
					}
				}

				ctxMenu.ActivateMenuAtMousePos(mMinVersionAddButton);
			});

			m_tree = new BuilderTree(this)
			{
				Left = GUIMeasurement.ZeroNativePixels,
				Top = GUIMeasurement.ZeroNativePixels,
			};
			// Nodes are built from the current project before the tree is placed in its cell.
			m_tree.BuildNodes(SolbeTec.Resources.ProjectInfo.Current!);
			_ = treeCell.AddChildGadget(m_tree);

			m_assetDepsListbox = new ListBox
			{
				Left = GUIMeasurement.ZeroNativePixels,
				Top = GUIMeasurement.ZeroNativePixels,
				DisableHighlightRendering = true,
			};
			_ = depsCell.AddChildGadget(m_assetDepsListbox);

			// Only the first selected node counts, and folders count as no selection. That
			// disables the add button and clears the deps list with an empty label argument.
			m_tree.OnSelectionChanged.DoEveryTime((List<TreeNode> _selectedNodes) =>
			{
				var resource = _selectedNodes?.FirstOrDefault()?.Resource;
				if (resource is GMFolder)
					resource = null;
				m_btnAddAssetDeps.Deactivated = resource == null;
				PopulateAssetDepsList(resource);
			});

			// Scope and name share one validation, because both feed the full package name.
			m_packageName.OnTextChanged.DoEveryTime(_text =>
			{
				UpdatePackageNameValidation();
			});

			m_packageScope.OnTextChanged.DoEveryTime(_text =>
			{
				UpdatePackageNameValidation();
			});

			m_collectionName.OnTextChanged.DoEveryTime(_text =>
			{
				UpdateCollectionNameValidation();
			});
			m_packageID.OnTextChanged.DoEveryTime(_text =>
			{
				UpdatePackageIDValidation();
			});

			return layoutRoot;
		}

		/// <summary>
		/// Sets the warning icon's RequestDisabled flag to the validity result after each edit.
		/// </summary>
		private void UpdatePackageNameValidation()
		{
			bool bIsValid = IsPackageNameValid();
			m_packageWarningIcon!.RequestDisabled = bIsValid;
		}

		private void UpdateCollectionNameValidation()
		{
			bool bIsValid = !string.IsNullOrEmpty(CollectionName);
			m_collectionNameWarningIcon!.RequestDisabled = bIsValid;
		}

		private void UpdatePackageIDValidation()
		{
			bool bIsValid = !string.IsNullOrEmpty(PackageId) && PackageIdentifierParser.CanParseLibNameOnly(PackageId);
			m_packageIdWarningIcon!.RequestDisabled = bIsValid;
		}

		/// <summary>
		/// The first pattern also allows capitals and is used only for internal developers;
		/// everyone else gets the lowercase pattern.
		/// </summary>
		Regex m_upperRegex = new Regex("^[A-Za-z0-9._-]+$");
		Regex m_lowerRegex = new Regex("^[a-z0-9._-]+$");
		private bool IsPackageNameValid()
		{
			var package_scope = CurrentUser?.InternalDeveloper == true ? m_upperRegex : m_lowerRegex;
			string scope = Scope;
			string packageName = PackageName;
			string fullName = PackageScopeAndName;

			// Check package name
			if (string.IsNullOrEmpty(packageName))
				return false;
			if (fullName.Length > 214)
				return false;

			// Check scope + package name don't start with an underscore or dot
			if(string.IsNullOrEmpty(scope))
			{
				if (packageName.StartsWith('.') || packageName.StartsWith('_'))
					return false;
			}
			else if (scope.StartsWith('.') || scope.StartsWith('_'))
				return false;

			// Check scope contains only lowercase characters
			if (!string.IsNullOrEmpty(scope) && !package_scope.IsMatch(scope))
				return false;

			// Check package name contains only letters, numbers, hyphens, underscore and dots
			if (!package_scope.IsMatch(packageName))
				return false;

			return true;
		}

		private MinVersionGadget? GetVersionEntry(SolbeTec.IDE.eBuildType buildType)
		{
			mMinVersionGadgets.TryGetValue(buildType, out MinVersionGadget? result);
			return result;
		}

		/// <summary>
		/// Returns the existing gadget for a build type, or adds a new one to the stack and the
		/// map. Deleting it removes the map entry too, so its gate is no longer written to
		/// package.json.
		/// </summary>
		private MinVersionGadget AddVersionEntry(SolbeTec.IDE.eBuildType _buildType)
		{
			MinVersionGadget? existing = GetVersionEntry(_buildType);
			if (existing != null)
				return existing;

			MinVersionGadget gadget = new MinVersionGadget(_buildType);
			mMinVersionStack!.AddChildGadget(gadget);
			mMinVersionGadgets[_buildType] = gadget;
			if (gadget.DeleteButton != null)
			{
				gadget.DeleteButton.OnButtonClick.DoEveryTime(() =>
				{
					gadget.Destroy();
					mMinVersionGadgets.Remove(gadget.BuildType);
				});
			}
			return gadget;
		}

		/// <summary>
		/// The text properties trim on read, so stray spaces never reach validation or the written
		/// JSON.
		/// </summary>
		private string PackageName { get => m_packageName!.Text.Trim(); set => m_packageName!.Text = value; }
		private string Scope { get => m_packageScope!.Text.Trim(); set => m_packageScope!.Text = value; }
		private string PackageScopeAndName => !string.IsNullOrEmpty(Scope) ? $"@{Scope}/{PackageName}" : PackageName;

		private string PublisherName { get => m_publisherName!.Text.Trim(); set => m_publisherName!.Text = value; }
		private string CollectionName { get => m_collectionName!.Text.Trim(); set => m_collectionName!.Text = value; }
		private string PackageId { get => m_packageID!.Text.Trim(); set => m_packageID!.Text = value; }
		/// <summary>
		/// The setter applies only when there are exactly three dot-separated parts, so "1.2"
		/// leaves the boxes unchanged.
		/// </summary>
		private string PackageVersion { get => $"{m_packageVersionBoxes[0].Text}.{m_packageVersionBoxes[1].Text}.{m_packageVersionBoxes[2].Text}"; set
			{
				var nums = value.Split('.');
				if (nums.Length == 3)
				{
					m_packageVersionBoxes[0].Text = nums[0];
					m_packageVersionBoxes[1].Text = nums[1];
					m_packageVersionBoxes[2].Text = nums[2];
				}
			}
		}
		private string PackageDescriptionShort { get => m_descShort!.Text; set => m_descShort!.Text = value; }
		private string PackageDescriptionFull { get => m_descFull!.Text; set => m_descFull!.Text = value; }
		private string[] PackageKeywords
		{
			// Splits on commas, dropping blank entries and trimming each one, so "a, b,,c" reads
			// as ["a","b","c"].
			get => m_keywords!.Text.Split(",", StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
			set
			{
				// Null or empty input leaves the current keyword text as it is.
				if(value != null && value.Any())
				{
					var keywordsString = string.Join(',', value);
					m_keywords!.Text = keywordsString;
				}
			}
		}
		private string? LicenceFilePath { get => m_licenseBrowse!.ValueToString(); set => m_licenseBrowse!.ValueFromString(value!); }

		/// <summary>
		/// Saves the current selections to disk first, so rebuilding the tree does not lose them.
		/// It then clears the dependency cache, rebuilds the nodes and reloads the selections onto
		/// the new nodes.
		/// </summary>
		void RefreshAssetTree()
		{
			var saveDataDirectory = GetSaveDataDirectory();
			if (saveDataDirectory == null)
				return;

			FileIO.CreateFolder(saveDataDirectory);
			WriteAssetSelections(saveDataDirectory);

			PerAssetDependencies.Clear();
			m_tree!.ClearSelectedNodes(); // Important! If we don't do this we may get crashes due to re-using the same TreeNode
			m_tree.BuildNodes(SolbeTec.Resources.ProjectInfo.Current!);
			LoadAssetSelections();
		}

		/// <summary>
		/// PNG files only. An image larger than kMAX_ICON_SIZE in either dimension is rejected with
		/// a warning and the current icon is kept.
		/// </summary>
		void BrowseForIconImage()
		{
			var dialog = FileSystem.OpenFileDialog();
			dialog.Filters.Add(new Tuple<string, string>(Language.GetString("FileFilters_ImageFiles"), "*.png"));
			dialog.MultiSelect = false;
			dialog.ShowDialog((_result, _userData) =>
			{
				string? imagePath = _result as string;
				if (!string.IsNullOrEmpty(imagePath))
				{
					ImageFile? image = ImageFile.FromFilename(imagePath);
					if (image != null && (image.Width > kMAX_ICON_SIZE || image.Height > kMAX_ICON_SIZE))
					{
						MessageDialog.ShowWarning("ImagePath_ImageError", "PrefabBuilder_MaxImageSizeWarning", new string[] { kMAX_ICON_SIZE.ToString(), kMAX_ICON_SIZE.ToString() }, true);
						return;
					}
					SetIconFromFileImage(imagePath);
				}
			}, null);
		}

		/// <summary>
		/// Re-encodes the file as PNG and keeps both the Base64 text for package.json and the raw
		/// bytes for the export. An exception from loading or encoding is swallowed before any
		/// field is assigned, leaving the previous icon.
		/// </summary>
		void SetIconFromFileImage(string imagePath)
		{
			try
			{
				byte[] pngBytes = ImageFile.FromFilename(imagePath).GetBinaryFile(ImageFormat.PNG);
				m_base64IconData = Convert.ToBase64String(pngBytes);
				m_iconImage!.ImagePath = imagePath;
				m_iconPNGBytes = pngBytes;
			}
			catch (Exception)
			{
			}
		}

		private const string kAssetSelectionJsonFilename = "prefab_assets.json";
		/// <summary>
		/// Resources whose names must be unique use the bare name. Other included files become
		/// "filePath/name", and any other resource becomes "TypeName:name". Example: included file
		/// a.txt in "datafiles/sub" gives "datafiles/sub/a.txt". FindResourceByKey reverses this.
		/// </summary>
		internal static string MakeResourceKey(ResourceBase _res)
		{
			string? rootName = null;
			string resName = _res.name;
			if (!_res.NameMustBeUnique())
			{
				var resIncFile = _res as GMIncludedFile;
				if (resIncFile != null)
					resName = $"{resIncFile.filePath}/{resName}";
				else
					rootName = _res.GetType()!.Name.ToString();
			}
			return rootName == null ? resName : rootName + ":" + resName;
		}

		/// <summary>
		/// Saves leaf nodes that are Included or carry manual deps, with their export type and
		/// manual dep keys, as prefab_assets.json. Write errors are logged, not thrown.
		/// </summary>
		void WriteAssetSelections(string _outputFolder)
		{
			List<AssetSelectionJson.ResEntry> assets = new();

			bool HasExtraDeps(ResourceBase _res) => ExtraDeps.TryGetValue(_res, out List<ResourceBase>? xdeps) && xdeps?.Any() == true;

			AssetSelectionJson.ResEntry ResEntryFromResource(ResourceBase _res)
			{
				string[]? deps = null;
				ExtraDeps.TryGetValue(_res, out List<ResourceBase>? xdeps);
				if (xdeps?.Any() == true)
					deps = xdeps.Select(_resource => MakeResourceKey(_resource)).ToArray();
				return new AssetSelectionJson.ResEntry(MakeResourceKey(_res), deps);
			}

			m_tree!.VisitNodes((_node) =>
			{
				var res = _node.Resource;
				if (res != null && !_node.IsFolder)
				{
					// A node that is neither Included nor Visible is still written when it has
					// manual deps, so those deps survive a reload.
					if (_node.Included || HasExtraDeps(res))
					{
						var info = ResEntryFromResource(res);
						info.export = _node.Visible ? AssetSelectionJson.eExportType.Exported : _node.Included ? AssetSelectionJson.eExportType.Included : AssetSelectionJson.eExportType.None;
						assets.Add(info);
					}
				}
			});

			AssetSelectionJson assetSelectionJson = new AssetSelectionJson()
			{
				Version = new Version(1,0),
				assets = assets.ToArray(),
			};
			try
			{
				var json = JsonConvert.SerializeObject(assetSelectionJson, Formatting.Indented, new JsonSerializerSettings { NullValueHandling = NullValueHandling.Ignore });
				FileIO.WriteTextFile(FileAPIPath.Combine(_outputFolder, kAssetSelectionJsonFilename), json);
			}
			catch (Exception e)
			{
				Log.WriteLine(eLog.Error, $"PrefabBuilder.WriteAssetSelections exception: {e.Message}");
			}
		}

		/// <summary>
		/// Returns false when there is no save directory, no readable file or no asset entries.
		/// Otherwise it sets node flags from the entries, refreshes folder states and sets, and
		/// returns true. Entries whose resource cannot be found, or has no tree node, are skipped.
		/// </summary>
		bool LoadAssetSelections()
		{
			var saveDataDirectory = GetSaveDataDirectory();
			if (saveDataDirectory == null)
				return false;

			var dataFile = LoadAssetSelectionsJson(saveDataDirectory);
			if (dataFile == null)
				return false;

			Dictionary<ResourceBase, TreeNode> nodeMap = m_tree!.GetAssetNodeMap();

			var project = SolbeTec.Resources.ProjectInfo.Current;
			var roomUI = project?.GetResourcesByType<GMRoomUI>()?.FirstOrDefault() as GMRoomUI;

			// Resolves keys from MakeResourceKey. A prefixed key resolves only when the prefix is
			// GMRUILayer, by name among the first room UI's layers; any other prefix returns null.
			// A key starting "datafiles/" is split at its last slash into path and file name.
			// Anything else is found by name.
			ResourceBase? FindResourceByKey(string _name)
			{
				ResourceBase? rsrc = null;
				string name = _name;
				string[] parts = name.Split(':');
				if (parts.Length > 1)
				{
					string rootName = parts[0];
					name = parts[1];
					if (rootName == nameof(GMRUILayer))
						rsrc = roomUI?.GetUILayers()?.FirstOrDefault(_uilayer => _uilayer.name == name);
				}
				else if(name.StartsWith("datafiles/"))
				{
					var lastSlashOffset = name.LastIndexOf("/");
					if(lastSlashOffset != -1)
					{
						var ifName = name.Substring(lastSlashOffset+1);
						var ifPath = name.Substring(0, lastSlashOffset);
						rsrc = project.IncludedFiles?.FirstOrDefault(_incFile => _incFile.name == ifName && _incFile.filePath == ifPath);
					}
				}
				else
				{
					rsrc = project.FindResourceByName(name, null);
				}

				return rsrc;
            }

			// Resolves an entry and, as a side effect, replaces the resource's manual deps with
			// those whose keys still resolve; unresolved keys are dropped.
			ResourceBase? ResourceFromEntry(AssetSelectionJson.ResEntry _entry)
			{
				ResourceBase? res = FindResourceByKey(_entry.name);
				if (res != null && _entry.deps != null)
				{
					var xdeps = _entry.deps.Select(_dep => FindResourceByKey(_dep)).Where(_res => _res != null).ToList();
					if (xdeps.Any())
						ExtraDeps[res] = xdeps!;
				}
				return res;
			}

			if (dataFile.assets == null || !dataFile.assets.Any())
				return false;

			foreach (var resEntry in dataFile.assets)
			{
				var res = ResourceFromEntry(resEntry);
				if (res != null && nodeMap.TryGetValue(res, out TreeNode? node))
				{
					if (resEntry.export == AssetSelectionJson.eExportType.Exported)
						node.Visible = node.Included = true;
					else if (resEntry.export == AssetSelectionJson.eExportType.Included)
						node.Included = true;
				}
			}

			m_tree.UpdateFolderStates();
			RecalculateDeps();

			m_tree.RefreshGadgets();
			return true;
		}

		/// <summary>
		/// Returns null when the file is missing, empty or fails to parse; parse exceptions are
		/// swallowed.
		/// </summary>
		AssetSelectionJson? LoadAssetSelectionsJson(string _directory)
		{
			AssetSelectionJson? oResult = null;
			string? text = FileIO.ReadTextFile(FileAPIPath.Combine(_directory, kAssetSelectionJsonFilename));
			if (!string.IsNullOrEmpty(text))
			{
				try
				{
					// Parse JSON into the data structs
					oResult = JsonConvert.DeserializeObject<AssetSelectionJson>(text);
				}
				catch (Exception)
				{
				}
			}
			return oResult;
		}

		/// <summary>
		/// Returns null without a current project. The preference picks the project folder or
		/// "${user_directory}/PrefabBuilder/&lt;project name&gt;", and prefab projects always use
		/// the user directory.
		/// </summary>
		private string? GetSaveDataDirectory()
		{
			if (SolbeTec.Resources.ProjectInfo.Current == null)
				return null;

			var saveLocation = PreferencesManager.Get<PrefabBuilderPrefs.eSaveLocation>("machine.Plugins.PrefabBuilder.SaveLocation");
			if (SolbeTec.Resources.ProjectInfo.Current.IsPrefabProject())
				saveLocation = PrefabBuilderPrefs.eSaveLocation.UserDir; // Save data is always local to the prefab project

			string directory = saveLocation == PrefabBuilderPrefs.eSaveLocation.ProjectDir ? FileAPIPath.GetDirectoryName(SolbeTec.Resources.ProjectInfo.Current.pathToYYP)! :
				FileAPIPath.Combine(MacroExpansion.Expand("${user_directory}"), "PrefabBuilder", SolbeTec.Resources.ProjectInfo.Current!.name);
			return directory;
		}

		/// <summary>
		/// Creates the folder first, then writes the package.json form that keeps the licence's
		/// local path, followed by the asset selections.
		/// </summary>
		void SaveDetails()
		{
			var saveDataDirectory = GetSaveDataDirectory();
			if (saveDataDirectory == null)
				return;

			FileIO.CreateFolder(saveDataDirectory);
			// Save JSON
			WritePackageJson(saveDataDirectory);
			WriteAssetSelections(saveDataDirectory);
		}

		bool LoadDetails()
		{
			var saveDataDirectory = GetSaveDataDirectory();
			if (saveDataDirectory == null)
				return false;

			{
				// attempt to load from package.json
				string packageJsonPath = FileAPIPath.Combine(saveDataDirectory, "package.json");
				return LoadDetailsFrom(packageJsonPath);
			}
		}

		bool LoadDetailsFrom(string _pkgJsonFilePath)
		{
			// Load package.json
			PackageJson? pkgJson = LoadPackageJson(_pkgJsonFilePath);
			if (pkgJson == null)
				return false;

			// Parse & display contents in GUI
			if (pkgJson.name.StartsWith('@'))
			{
				string[] scopeAndName = pkgJson.name.Substring(1).Split('/');
				Scope = scopeAndName[0];
				PackageName = scopeAndName.Length > 1 ? scopeAndName[1] : string.Empty;
			}
			else
			{
				Scope = string.Empty;
				PackageName = pkgJson.name;
			}

			PublisherName = pkgJson.author;
			CollectionName = pkgJson.gm?.displayName;
			var filename = pkgJson.files?.FirstOrDefault();
			if (filename != null)
			{
				var fields = FileAPIPath.GetFileNameWithoutExtension(filename);
				var versionOffset = fields.LastIndexOf('-');
				if (versionOffset != -1)
					fields = fields.Substring(0, versionOffset);
				PackageId = fields;
			}
			PackageVersion = pkgJson.version;
			PackageKeywords = pkgJson.keywords?.ToArray();
			PackageDescriptionFull = pkgJson.description;
			PackageDescriptionShort = pkgJson.gm?.shortDescription;
			LicenceFilePath = pkgJson.license;
			// The view button stays disabled when no licence path was stored or the file no longer
			// exists.
			m_licenseViewButton!.Deactivated = string.IsNullOrEmpty(LicenceFilePath) || !SolbeTec.Resources.FileIO.CheckFileExists(LicenceFilePath);
			// Releases the previous image reference before a new one can be created.
			m_iconImageRef?.DecRefCount();
			m_iconImageRef = null;

            var icon = pkgJson.gm?.icon;
            // A decode failure is swallowed and leaves m_iconImageRef null, so the default icon
            // style is shown.
            if (icon?.mime?.Contains("png") == true && icon.data != null)
            {
                try
                {
                    // Decode Base64 data
                    var data = Convert.FromBase64String(icon.data);
                    m_iconPNGBytes = data;
                    m_base64IconData = icon.data;

                    // Init ImageFile from png data
                    ImageFile image;
                    using (var memStream = new MemoryStream(data))
                    {
                        image = new ImageFile(memStream, string.Empty);
                    }

                    // Setup image ref
                    m_iconImageRef = new ImageRef("prefab_builder_icon");
                    // Pixel data is copied into the ref; IncRefCount keeps it alive until the next
                    // load or Dispose releases it.
                    m_iconImageRef.UpdateData(image.Width, image.Height, image.GetPixelsUint(), null);
                    m_iconImageRef.IncRefCount();
                }
                catch (Exception)
                {
                }
            }

            if (m_iconImageRef != null)
            {
                m_iconImage!.StyleName = "pman_pkg_empty_icon";
                m_iconImage.SetFrame(m_iconImageRef, 0);
            }
            else
            {
                m_iconImage!.StyleName = "pman_pkg_default_icon";
            }

            foreach (var kvp in mMinVersionGadgets)
            {
                // ide version is always shown, the rest are hidden until added
                if (kvp.Key != SolbeTec.IDE.eBuildType.IDE)
                {
                    kvp.Value.Destroy();
                }
            }

            // A missing ide_versions section is treated as empty. Each value loses a leading ">=",
            // so ">=2.3.1" fills its gadget with "2.3.1".
            foreach (var kvp in pkgJson.gm?.ide_versions ?? new Dictionary<eBuildType, string>())
            {
                string minVersion = kvp.Value;
                if(minVersion.StartsWith(">="))
                {
                    minVersion = minVersion.Substring(2, minVersion.Length - 2);
                }
                MinVersionGadget entry = AddVersionEntry(kvp.Key);
                entry.Version = minVersion;
            }

			return true;
		}

		/// <summary>
		/// Stops with an error when nothing is packaged. When nothing is Visible it asks for
		/// confirmation, and OK continues to the save location. Otherwise it goes straight to
		/// choosing where to save.
		/// </summary>
		void PackageAndInstall()
		{
			if (!IncludedResources.Any())
			{
				ShowMessage("Marketplace_Package_ExportNoResources");
				return;
			}

			// If no explicitly visible resources, then user probably forgot to set the prefab exports, so alert them
			if (!VisibleResources.Any())
			{
				var dlg = ConfirmDialog.ShowDialog("OKCancelBigDialog", (_result) =>
				{
					if (_result == ConfirmDialog.eResult.OK)
						ChoosePackageSaveLocation(()=>
						{
							SaveAndCreateAssetPackage();
						});
				}, "PrefabBuilder_NoVisibleExportsWarning", "Dialog_Warning");
				dlg!.Button_Yes!.LocalisedLabel = "PrefabBuilder_PackageInstall";
				return; // We'll deal with the result above
			}

			ChoosePackageSaveLocation(() =>
			{
				SaveAndCreateAssetPackage();
			});
		}

		/// <summary>
		/// Saves the project, then builds the EXPORT arguments. Each visible asset is "name" or
		/// "name;dep1;dep2" with its manual deps, and entries are joined by commas. For example,
		/// obj_a with manual dep spr_b plus obj_c gives PREFABASSETS="obj_a;spr_b,obj_c".
		/// INCLUDERESOURCES lists every included name.
		/// </summary>
		void SaveAndCreateAssetPackage()
		{
			SaveProjectIncremental((bool _result, Exception? _serialiseException) =>
			{
				List<string> resList = new List<string>();
				HashSet<ResourceBase> deps = new();
				foreach (var rsrc in VisibleResources)
				{
					if(ExtraDeps.TryGetValue(rsrc, out List<ResourceBase>? extraDeps) && extraDeps.Any())
					{
						deps.UnionWith(extraDeps);
						resList.Add($"{rsrc.name};{string.Join(';', extraDeps.Select(_res => _res.name))}");
					}
					else
					{
						resList.Add(rsrc.name);
					}
				}
				var resToInclude = IncludedResources.Select(_res => _res.name).ToArray();

				// CRLF is normalised first, so each line break becomes one literal backslash-n. An
				// empty description falls back to "<CollectionName> Prefab".
				string prefabDescription = PackageDescriptionShort.Replace("\r\n", "\n").Replace("\n", "\\n");
				if (string.IsNullOrWhiteSpace(prefabDescription))
					prefabDescription = CollectionName + " Prefab";

				// Write icon PNG from bytearray
				string iconPNGPath = string.Empty;
				string tempDir = MacroExpansion.Expand("${temp_directory}");
				if (m_iconPNGBytes != null)
				{
					// The icon goes into the temp directory named "<PackageId>-<version>.png" and
					// is passed as PREFABICON; with no icon, an empty path is passed.
					iconPNGPath = FileAPIPath.Combine(tempDir, PackageId + "-" + PackageVersion + ".png");
					FileIO.WriteDataFile(iconPNGPath, m_iconPNGBytes, false);
				}

				// Writes the publish form of package.json to the temp directory; the returned
				// paths become the comma-separated ADDITIONALFILES argument.
				var additionalFiles = WritePackageJson(tempDir, true);
				string additionalFilesArg = additionalFiles.Any() ? String.Join(",", additionalFiles) : string.Empty;

				SolbeTec.Resources.ProjectTool.Run($"EXPORT SOURCE=\"{SolbeTec.Resources.ProjectManager.Current.pathToYYP}\" DESTINATION=\"{m_localPackageSavePath}\" " +
					$"PACKAGETYPE=PREFAB PACKAGEID=\"{PackageId}\" PACKAGENAME=\"{EscapeQuotes(CollectionName)}\" PACKAGEVERSION=\"{PackageVersion}\"\tPUBLISHERNAME=\"{EscapeQuotes(PublisherName)}\" PACKAGEDESCRIPTION=\"{EscapeQuotes(prefabDescription)}\" " +
					$"PREFABASSETS=\"{string.Join(',', resList)}\" INCLUDERESOURCES= \"{string.Join(',', resToInclude)}\" READONLY=TRUE PREFABICON=\"{iconPNGPath}\" ADDITIONALFILES=\"{additionalFilesArg}\"", (bool _bSuccess) =>
					{
						OnCreatePackageDone(_bSuccess);
					}, false);
			});
		}
		// Fix up command args so quotes can be handled when passed to command line
		internal static string EscapeQuotes(string _input)
		{
			// Turns double quotes into single quotes, so a value does not close its quoted
			// argument early: My "Best" Pack becomes My 'Best' Pack.
			return _input.Replace("\"", "'");
		}

		/// <summary>
		/// On success it writes a publish-form package.json beside the saved .yymps and offers to
		/// import the package. On failure it logs and shows an error. Either way the export
		/// progress bar is completed.
		/// </summary>
		void OnCreatePackageDone(bool _bSuccess)
		{
			if (_bSuccess)
			{
				string saveDir = FileAPIPath.GetDirectoryName(m_localPackageSavePath)!;
				WritePackageJson(saveDir, true);

				var snackBar = ConfirmDialog.ShowDialog("PrefabPackageSuccessDialog", (_result) =>
				{
					if (_result == ConfirmDialog.eResult.Yes)
					{
						Command.execute("import_local_package_file", m_localPackageSavePath);
					}
				}, "Package_Local_SuccessMsg", "Dialog_Success", null, true, -1, new string[] { m_localPackageSavePath });
				var openLocationButton = snackBar.FindGadget<Button>("open_explorer_button");
				if (openLocationButton != null)
				{
					openLocationButton.OnButtonClick.DoEveryTime(() =>
					{
						var explorerPath = m_localPackageSavePath;
						FileSystem.OpenLocation(explorerPath);
					});
				}
			}
			else
			{
				Log.WriteLine(eLog.Error, "FAILED creating package at: {0}", m_localPackageSavePath);
				ShowMessage("Marketplace_Package_CreateError");
			}
			WindowInterface.CompleteProgressBar("Export");
		}

		/// <summary>
		/// Clears the previous path first. It offers "&lt;PackageId&gt;-&lt;version&gt;.yymps" in
		/// the packages folder and runs the continuation only when a non-empty path comes back.
		/// </summary>
		void ChoosePackageSaveLocation(Action _onComplete)
		{
			m_localPackageSavePath = null;
			string defaultFileName = PackageId + "-" + PackageVersion + ".yymps";
			var dialog = FileSystem.SaveFileDialog();
			dialog.Filters.Add(new Tuple<string, string>(Language.GetString("FileFilter_AssetPackage"), "*.yymps"));
			dialog.FileName = defaultFileName;
			dialog.InitialDirectory = MacroExpansion.Expand(SolbeTec.Resources.ProjectInfo.PrefabCentralPaths.EnvironmentPackagesFolderPath);
			dialog.ShowDialog((_result, _userData) =>
			{
				m_localPackageSavePath = _result as string;
				if (string.IsNullOrEmpty(m_localPackageSavePath))
					return;
				_onComplete();
			}, null);
		}

		/// <summary>
		/// Collection name and package ID are required, and the ID must parse as a library name.
		/// The package name is optional, but an invalid one raises a confirmation, and OK calls
		/// PackageAndInstall directly without validating again. It returns false while that dialog
		/// is shown.
		/// </summary>
		bool ValidatePackageDetails()
		{
			if (string.IsNullOrEmpty(CollectionName) || string.IsNullOrEmpty(PackageId))
			{
				ShowMessage("PrefabBuilder_ValidationError");
				return false;
			}

			if (!PackageIdentifierParser.CanParseLibNameOnly(PackageId))
			{
				ShowMessage("PrefabBuilder_InvalidPackageId2");
				return false;
			}

			if (!string.IsNullOrEmpty(PackageName) && !IsPackageNameValid())
			{
				var dlg = ConfirmDialog.ShowDialog("PFB_Dialog_PackageNameWarning", (_result) =>
				{
					if (_result == ConfirmDialog.eResult.OK)
						PackageAndInstall();
				}, "PrefabBuilder_PkgNameWarningMsg", "Dialog_Warning", "machine.Plugins.PrefabBuilder.Confirm Dialogs.InvalidPkgNameConfirm");
				if (dlg != null)
				{
					dlg.Height = GUIMeasurement.DpiPixels(220f);
					dlg.Width = GUIMeasurement.DpiPixels(500f);
				}
				return false;
			}

			return true;
		}

		/// <summary>
		/// Keeps at most one message box by destroying the previous one first. The destroy handler
		/// clears the field only when the destroyed box is still the current one, so a late destroy
		/// of an older box cannot clear a newer box.
		/// </summary>
		void ShowMessage(string _msg, string[]? _args = null)
		{
			m_msgBox?.Destroy();
			m_msgBox = MessageDialog.ShowWarning("Dialog_Error", _msg, _args, true);
			m_msgBox!.OnDestroyed.DoEveryTime((_g) =>
			{
				if(_g == m_msgBox)
					m_msgBox = null;
			});
		}

		/// <summary>
		/// Opens a resource picker for the selected tree resource. Offered items exclude the
		/// target, resources from other projects and anything already a dependency, automatic or
		/// manual. Room UI layers and an Included Files tree are added as extra items. A pick adds
		/// a manual dep and refreshes the list.
		/// </summary>
		void ShowDepsExplorer()
		{
			ResourceBase? targetRes = m_tree?.SelectedNode?.Resource;
			if (targetRes == null)
				return;

			Type[] resTypes = ResourcesHelper.GetPrimaryResourceTypes(false).Select(_md => _md.type).ToArray();
			var currentDeps = GetAssetDependencyInfo(targetRes).AssetDeps.ToHashSet();
			if (ExtraDeps.TryGetValue(targetRes, out List<ResourceBase>? xDeps))
				currentDeps.UnionWith(xDeps);

			List<ListViewItem>? roomLayers = null;

			// DEV-NOTE: We should really create an actual node type for uilayers so we don't have to special case them here
			var roomUI = SolbeTec.Resources.ProjectInfo.Current?.GetResourcesByType<GMRoomUI>()?.FirstOrDefault() as GMRoomUI;
			if (roomUI != null)
			{
				var uiLayers = roomUI.GetUILayers();
				if(uiLayers.Any())
				{
					roomLayers = new List<ListViewItem>();
					foreach(var uiLayer in uiLayers.OrderBy(_uilayer => _uilayer.name))
					{
						ListViewItem lvItem = new(uiLayer, null, uiLayer.name);
						lvItem.Tag = uiLayer;
						roomLayers.Add(lvItem);
					}
				}
			}

			// Mirrors the tree's included files subtree into list items through lvMap. A child is
			// attached only when its parent node already has an item in the map.
			if (SolbeTec.Resources.ProjectInfo.Current.IncludedFiles.Any())
			{
				ListViewItem incFilesRoot = new("ListViewExplorer/folder_icon.png", "Included Files", null);

				TreeNode rootNode = m_tree.IncludedFilesNode;
				Dictionary<TreeNode, ListViewItem> lvMap = new();
				lvMap[rootNode] = incFilesRoot;
				BuilderTree.VisitNodes(rootNode, (_node) =>
				{
					if (_node == rootNode)
						return;

					var lvItem = MakeLVItemFromTreeNode(_node);
					if(lvItem != null)
					{
						lvMap[_node] = lvItem;
						if(_node.ParentNode != null && lvMap.TryGetValue( _node.ParentNode, out ListViewItem? parent) )
						{
							parent.AddChildGadget(lvItem);
						}
					}
				});

				roomLayers ??= new();
				// The included files root goes first among the extra items, ahead of the room
				// layers.
				roomLayers.Insert(0, incFilesRoot);
			}
			ResourcesHelper.ShowResourceAssetExplorer(new ResourceListViewParams(this, resTypes)
			{
				LocalisationCaption = "PrefabBuilder_AddDepsExplorerTitle",
				FocusParent = m_btnAddAssetDeps,
				FilterFunction = (_in) => _in != targetRes && _in.project == SolbeTec.Resources.ProjectInfo.Current && !currentDeps.Contains(_in),
				ExtraListItems = roomLayers, // Room layers
			}, (_selectedResource) =>
			{
				if (AddDependency(targetRes, _selectedResource))
				{
					PopulateAssetDepsList(targetRes);
				}
			});
		}
		/// <summary>
		/// Folders get a folder icon item and resource nodes get an item tagged with their
		/// resource. Any other node returns null and is left out of the explorer.
		/// </summary>
		internal static ListViewItem? MakeLVItemFromTreeNode(TreeNode _node)
		{
			ListViewItem? lvItem = null;
			if (_node.IsFolder)
			{
				lvItem = new ListViewItem("ListViewExplorer/folder_icon.png", null, _node.DisplayName);
			}
			else if (_node.Resource != null)
			{
				lvItem = new ListViewItem(_node.Resource, null, _node.Resource.name);
				lvItem.Tag = _node.Resource;
			}
			return lvItem;
		}

		/// <summary>
		/// Clears and refills the package dependency list: forced collection references first, each
		/// with a help icon, then the project dependencies computed by RecalculateDeps.
		/// </summary>
		void PopulatePackageDependencyList()
		{
			m_pkgDepsListbox!.RemoveAllListItems(true);

			var comsRefs = SolbeTec.Resources.ProjectInfo.Current?.ForcedPrefabProjectReferences;
			if (comsRefs != null)
			{
				foreach (var rsrc in comsRefs)
					AddDependencyEntry(rsrc as GMProject, true);
			}

			foreach (var proj in ProjectDependencies)
			{
				AddDependencyEntry(proj);
			}
		}

		/// <summary>
		/// Null projects are ignored. Collection references get an extra 24-pixel column for the
		/// help icon. The icon path is the project's .yyp path with a .png extension, and is used
		/// only when the project has prefab metadata.
		/// </summary>
		void AddDependencyEntry(GMProject? proj, bool _collectionRef = false)
		{
			if (proj == null)
				return;

			Grid entry = new Grid() { Height = GUIMeasurement.DpiPixels(24) };

			if (_collectionRef)
			{
				entry.GridColumnLayout = new GridLayout[] {
					new GridLayout(1.0f, eGridLayoutMode.Star),
					new GridLayout(24.0f, eGridLayoutMode.Pixels),
				};
			}

			Label titleLabel = new Label(proj.mPrefabMetadata?.DisplayName) { Left = GUIMeasurement.DpiPixels(32) };
			entry.AddChildGadget(titleLabel, 0, 0);
			string? imagePath = proj.mPrefabMetadata != null ? SolbeTec.Resources.FileIO.ChangeExtension(proj.pathToYYP, ".png") : null;

			if (_collectionRef)
			{
				var helpIcon = new Image();
				helpIcon.StyleName = "help_icon";
				helpIcon.ToolTipLocalisationCaption = "PrefabBuilder_CollectionRefTT";
				entry.AddChildGadget(helpIcon, 0, 1);
			}

			// Icon rendering on top of caption labels
			if (!string.IsNullOrEmpty(imagePath))
			{
				entry.OnRender.DoEveryTime((_deltatime, _contentArea) =>
				{
					// Square icon one row high minus two pixels, offset one pixel down; a 24-pixel
					// row gives a 22 by 22 icon.
					var iconRect = new rect(_contentArea.left, _contentArea.top + 1, _contentArea.h - 2, _contentArea.h - 2, true);
					if (SolbeTec.Graphics.Scene.DrawImageFromFile(imagePath, iconRect, SolbeTec.Graphics.Scene.eImageStretchAndAlignment.Center, RendererTextureFlags.RTF_CPB, RendererTextureMode.RTM_GBE_CLAMP_TO_EDGE) != SolbeTec.Graphics.CachedTextureManager.DrawImageFromFileResult.Succeeded)
					{
						// DEV-NOTE: icon_G is loaded by default. Probably should not be hardcoded.
						const string iconFontName = "start_screen_icon_font";
						const string icon = "icon_G";
						float rowHeight = _contentArea.h;
						// When the image cannot be drawn, a font glyph is drawn centred in a
						// square of the row height, sized four pixels under the row and converted
						// to DPI pixels.
						var vectorIconSizeDPI = (int)((rowHeight - 4) * entry.ScreenToDPIPixelConversion);
						IconTTF ttf = new IconTTF(iconFontName, icon) { VectorIconSizeDPI = vectorIconSizeDPI };
						ttf.Draw(_contentArea.x + rowHeight * 0.5f, _contentArea.y + rowHeight * 0.5f, true, StyleManager.DefaultFontIconColour);
					}
				});
			}

			m_pkgDepsListbox!.AddListItem(entry);

		}

		/// <summary>
		/// Clears the list and sets the label to the resource name, or to empty for no resource.
		/// Manual deps are listed first, each with a remove button, then automatic deps without
		/// one, with each group sorted by name.
		/// </summary>
		void PopulateAssetDepsList(ResourceBase? _resource)
		{
			m_assetDepsListbox!.RemoveAllListItems(true);
			m_assetDepsLabel!.LocalisationArguments = new string[] { _resource?.name ?? string.Empty };

			void AddDependencyEntry(ResourceBase _res, bool _allowRemove)
			{
				Grid entry = new Grid { Height = GUIMeasurement.DpiPixels(20), MarginBottom = GUIMeasurement.DpiPixels(4) };
				entry.GridColumnLayout = new GridLayout[] {
					new GridLayout(20.0f, eGridLayoutMode.Pixels),
					new GridLayout(1.0f, eGridLayoutMode.Star),
					new GridLayout(20.0f, eGridLayoutMode.Auto),
				};
				var icon = new CachedResourceImage()
				{
					ImageFlags = SolbeTec.Graphics.Scene.eImageStretchAndAlignment.Center,
					Filter = RendererTextureFlags.RTF_CPB,
					VectorIconSize = GUIMeasurement.DpiPixels(17f),
				};
				icon.IconPathGetter = (_obj) =>
				{
					if (_obj is ResourceBase res)
					{
						var path = ResourcesHelper.GetResourceIcon(res);
						// The style follows the kind of icon path: font icons and bitmaps are
						// coloured differently.
						icon.StyleName = IconTTF.TryParse(path).HasValue ? "font_icon_colour" : "bitmap_icon_colour";
						return path;
					}
					return string.Empty;
				};
				icon.DataSourceObj = _res;

				Label label = new Label { Left = GUIMeasurement.DpiPixels(8), Caption = _res.name };
				entry.AddChildGadget(icon, 0, 0);
				entry.AddChildGadget(label, 0, 1);
				if (_allowRemove)
				{
					Button btn = new Button() { StyleName = "close_button_up" };
					entry.AddChildGadget(btn, 0, 2);
					btn.OnButtonClick.DoEveryTime(() =>
					{
						// Removes from the resource shown when the list was built, then rebuilds
						// the list if anything was removed.
						if (RemoveDependency(_resource, _res))
						{
							PopulateAssetDepsList(_resource);
						}
					});
				}

				m_assetDepsListbox!.AddListItem(entry);
			}

			if (_resource != null)
			{
				if(ExtraDeps.TryGetValue(_resource, out List<ResourceBase>? extras))
				{
					foreach (var res in extras.OrderBy(_res => _res.name))
						AddDependencyEntry(res, true);
				}
				// Show dep list for whatever is selected
				foreach (var res in GetAssetDependencyInfo(_resource).AssetDeps.OrderBy(_res => _res.name))
					AddDependencyEntry(res, false);
			}
		}

		/// <summary>
		/// Writes package.json and returns the paths of files written for the export. In publish
		/// form the licence file is copied into the output folder as licence.txt and referenced by
		/// text; a missing licence file leaves the licence empty. Otherwise the local licence path
		/// is stored as it is. Publish form also adds the keywords "Prefab" and PackageId when
		/// missing.
		/// </summary>
		private List<string> WritePackageJson(string _outputDirectory, bool _forPublish = false)
		{
			// DEV-NOTE: This can be expanded to optionally include icon, screenshot, metadata etc
			List<string> additionalFiles = new List<string>();

			string yympsFilename = PackageId + "-" + PackageVersion + ".yymps";
			IReadOnlyList<string> files = new List<string>() { yympsFilename };
			Dictionary<eBuildType,string> ideVersionGates = new Dictionary<eBuildType, string>();

			foreach(var kvp in mMinVersionGadgets)
			{
				// Every gadget in the map becomes a gate, so the IDE entry added by default is
				// always written: "2.3.1" becomes ">=2.3.1".
				ideVersionGates[kvp.Key] = $">={kvp.Value.Version}";
			}

			PackageJson.IconData? iconData = null;
			if (!string.IsNullOrEmpty(m_base64IconData))
			{
				iconData = new PackageJson.IconData()
				{
					mime = "image/png",
					data = m_base64IconData,
				};
			}

			var keywords = PackageKeywords.Length > 0 ? PackageKeywords : new string[] { };

			// GameMaker manifest settings
			//set defaults that match the gm manifest part of of the package json schema
			var destinationString = PackageScopeAndName;
			if (destinationString.StartsWith("@"))
			{
				destinationString = destinationString.Substring(1);
			}
			PackageJson.PackageConfig packageConfig = new PackageJson.PackageConfig
			{
				destination = destinationString,
				icon = iconData,
				displayName = CollectionName,
				shortDescription = PackageDescriptionShort,
				ide_versions = ideVersionGates,
				notifyOfUpdates = true
			};

			string copyrightString = string.Empty;
			if (!_forPublish)
			{
				copyrightString = LicenceFilePath!;
			}
			else
			{
				// Copy the file into the output directory and reference it in the addendums
				if(FileIO.CheckFileExists(LicenceFilePath!) )
				{
					var licencePathDest = FileAPIPath.Combine(_outputDirectory, kLICENCE_FILE);
					FileIO.CopyFile(LicenceFilePath!, licencePathDest);
					copyrightString = "SEE LICENSE IN licence.txt";
					additionalFiles.Add(licencePathDest);
				}
			}

			PackageJson packageJson = new PackageJson
			{
				name = PackageScopeAndName,
				version = PackageVersion,
				description = PackageDescriptionFull,
				files = files,
				keywords = [.. keywords],
				license = copyrightString,
				author = PublisherName,
				gm = packageConfig,
			};

			if (_forPublish)
			{
				// Ensure "Prefab" keyword is set
				if (!packageJson.keywords.Contains("Prefab"))
				{
					packageJson.keywords.Add("Prefab");
				}
				if (!string.IsNullOrEmpty(PackageId) && !packageJson.keywords.Contains(PackageId))
				{
					packageJson.keywords.Add(PackageId);
				}
			}

			string? outputJsonPath;
			// A serialisation or write error is logged, and package.json is then left out of the
			// returned list.
			try
			{
				// Write JSON
				string pkgJsonText = JsonConvert.SerializeObject(packageJson, Formatting.Indented, new JsonSerializerSettings { NullValueHandling = NullValueHandling.Ignore });
				outputJsonPath = FileAPIPath.Combine(_outputDirectory, "package.json");
				FileIO.WriteTextFile(outputJsonPath, pkgJsonText);
				additionalFiles.Add(outputJsonPath);
			}
			catch (Exception e)
			{
				Log.WriteLine(eLog.Error, $"PrefabBuilder.WritePackageJson exception: {e.Message}");
			}

			return additionalFiles;
		}

		/// <summary>
		/// Returns null for a missing or empty file; parse errors are logged and also give null.
		/// </summary>
		PackageJson? LoadPackageJson(string _filePath)
		{
			PackageJson? packageJson = null;
			string? text = FileIO.ReadTextFile(_filePath);
			try
			{
				if (!string.IsNullOrEmpty(text))
				{
					// Parse JSON into the data structs
					packageJson = JsonConvert.DeserializeObject<PackageJson>(text);
				}
			}
			catch (Exception e)
			{
				Log.WriteLine(eLog.Error, $"PrefabBuilder.LoadPackageJson exception : {e.Message}");
			}
			return packageJson;
		}

		//////////////////////////////////////////////////////////////////////////
		// Registry/Repository handling

		[DataContract]
		private class RegistryEntry
		{
			[DataMember]
			public string? Url { get; set; }
			[DataMember]
			public string? Username { get; set; }
			/// <summary>
			/// Holds the EncryptionUtil output for the current user and salt, never the typed text;
			/// OpenRegistryEditWindow decrypts it for display.
			/// </summary>
			[DataMember]
			public string? Password { get; set; }
		}

		[DataContract]
		private class PrefabBuilderSerialisedData
		{
			/// <summary>
			/// Written as 1.0; LoadRegistryEntries does not read it back.
			/// </summary>
			[DataMember]
			public Version Version = new Version(1,0);

			[DataMember]
			public List<RegistryEntry>? RegistryEntries { get; set; }
		}

		/// <summary>
		/// Cleared after every save attempt, whether or not the write succeeded.
		/// </summary>
		private bool RegistryEntriesDirty { get; set; }

		private List<RegistryEntry> m_registryEntries = new List<RegistryEntry>();

		private string RegistryEntriesFilePath => MacroExpansion.Expand( FileAPIPath.Combine("${user_directory}", "prefab_builder.json") );

		/// <summary>
		/// Rewrites the whole list, creating or replacing the file; errors are logged and not
		/// thrown.
		/// </summary>
		private void SaveRegistryEntries()
		{
			var serialData = new PrefabBuilderSerialisedData()
			{
				RegistryEntries = m_registryEntries
			};
			try
			{
				var json = JsonConvert.SerializeObject(serialData, Formatting.Indented);
				FileSystem.WriteText(RegistryEntriesFilePath, json, SolbeTec.FileAPI.eFileMode.Create);
			}
			catch (Exception e)
			{
				Log.WriteLine(eLog.Error, "PrefabBuilder:Error saving registry entries:{0}", e.Message);
			}
			RegistryEntriesDirty = false;
		}

		/// <summary>
		/// Replaces the in-memory list with the file's entries when the file parses; read or parse
		/// errors keep the current list.
		/// </summary>
		private void LoadRegistryEntries()
		{
			string? text = FileIO.ReadTextFile(RegistryEntriesFilePath);
			if (!string.IsNullOrEmpty(text))
			{
				try
				{
					var dataFile = JsonConvert.DeserializeObject<PrefabBuilderSerialisedData>(text);
					if(dataFile != null)
					{
						m_registryEntries = dataFile.RegistryEntries!;
					}
				}
				catch (Exception e)
				{
					Log.WriteLine(eLog.Error, "PrefabBuilder:Error loading regsitry entries:{0}", e.Message);
				}
			}
		}

		/// <summary>
		/// Focuses the existing window instead of opening a second one, and does nothing if the
		/// layout is missing. Destroying the window also destroys any open edit window.
		/// </summary>
		private void ShowDistributePackageWindow()
		{
			if (m_distributeWindow != null)
			{
				WindowInterface.SetFocus(m_distributeWindow, true);
				return;
			}

			if ((WindowInterface.CreateLayout("PB_DistributeWindow")?.FirstOrDefault()) is not Window window)
				return;

			m_registryListbox = window.FindGadget<ListBox>("registry_listbox");
			m_registryListbox.DisableHighlightRendering = true;

			var addButton = window.FindGadget<Button>("btn_add_registry");
			addButton.OnButtonClick.DoEveryTime(() =>
			{
				OpenRegistryEditWindow(null, addButton);
			});

			PopulateRegistryList();

			WindowInterface.AddWindow(window, false, false);
			WindowInterface.SetFocus(window, true);
			m_distributeWindow = window;

			window.OnDestroyed.DoEveryTime((_g) =>
			{
				m_distributeWindow = null;
				m_registryEditWindow?.Destroy();
			});
		}

		/// <summary>
		/// Rebuilds one row per entry from the item layout, skipping rows whose layout fails.
		/// Delete removes the entry from memory only; the file changes on the next
		/// SaveRegistryEntries.
		/// </summary>
		void PopulateRegistryList()
		{
			m_registryListbox!.RemoveAllListItems(true);

			foreach (var entry in m_registryEntries)
			{
				GUIBase? layoutRoot = (WindowInterface.CreateLayout("PB_RegistryListItem")?.FirstOrDefault()) as GUIBase;
				if (layoutRoot == null)
					continue;

				Label label = layoutRoot.FindGadget<Label>("label_name");
				Button editButton = layoutRoot.FindGadget<Button>("btn_edit");
				Button deleteButton = layoutRoot.FindGadget<Button>("btn_delete");
				Button publishButton = layoutRoot.FindGadget<Button>("btn_publish");

				label.Caption = entry.Url;

				editButton.OnButtonClick.DoEveryTime(() =>
				{
					OpenRegistryEditWindow(entry, editButton);
				});

				deleteButton.OnButtonClick.DoEveryTime(() =>
				{
					if (m_registryEntries.Remove(entry))
						PopulateRegistryList();
				});

				publishButton.OnButtonClick.DoEveryTime(() =>
				{
				});

				m_registryListbox.AddListItem(layoutRoot);
			}
		}

		/// <summary>
		/// Only one edit window is open at a time. A null entry means a new entry, created and
		/// added on Apply. Apply stays disabled until URL and username are both non-empty. Apply
		/// encrypts the password, closes the window, rebuilds the list and saves the file.
		/// </summary>
		void OpenRegistryEditWindow(RegistryEntry? _entry, GUIBase _fromGadget)
		{
			m_registryEditWindow?.Destroy();

			Window? window = (WindowInterface.CreateLayout("PB_RegistryEdit_Window")?.FirstOrDefault()) as Window;
			if (window == null)
				return;

			TextBox urlTextbox = window.FindGadget<TextBox>("url_textbox");
			TextBox usernameTextbox = window.FindGadget<TextBox>("username_textbox");
			TextBox passwordTextbox = window.FindGadget<TextBox>("password_textbox");
			CheckBox showPassword = window.FindGadget<CheckBox>("show_password");
			Button applyButton = window.FindGadget<Button>("btn_apply");

			if (_entry != null)
			{
				urlTextbox.Text = _entry.Url;
				usernameTextbox.Text = _entry.Username;
				string passString = EncryptionUtil.Decrypt(_entry.Password!, eEncryptionApproach.eCurrentUser, CurrentUser.EncryptionSalt);
				passwordTextbox.Text = passString;
			}

			showPassword.OnValueChanged.DoEveryTime((value) =>
			{
				if (showPassword.Checked)
				{
					passwordTextbox.ObscureText = false;
				}
				else
				{
					passwordTextbox.ObscureText = true;
				}
			});

			passwordTextbox.ObscureText = true;

			void validate()
			{
				applyButton.Deactivated = string.IsNullOrEmpty(urlTextbox.Text) || string.IsNullOrEmpty(usernameTextbox.Text);
			}

			urlTextbox.OnTextChanged.DoEveryTime(_strValue => validate());
			usernameTextbox.OnTextChanged.DoEveryTime(_strValue => validate());
			validate();

			applyButton.OnButtonClick.DoEveryTime(() =>
			{
				if (_entry == null)
				{
					_entry = new RegistryEntry();
					m_registryEntries.Add(_entry);
				}

				_entry.Url = urlTextbox.Text;
				_entry.Username = usernameTextbox.Text;
				_entry.Password = EncryptionUtil.Encrypt(passwordTextbox.ValueToString(), eEncryptionApproach.eCurrentUser, CurrentUser.EncryptionSalt);

				window.Close(eWindowCloseReason.OK);

				PopulateRegistryList();
				SaveRegistryEntries();
			});

			if (_fromGadget != null)
			{
				// Position window adjacent to gadget
				float winWidth = window.Width.ToPixels(_fromGadget);
				float winHeight = window.Height.ToPixels(_fromGadget);
				window.Left = GUIMeasurement.NativePixels(Math.Clamp(_fromGadget.AbsoluteContentRect.x, 0f, SolbeTec.GUI.WindowManager.Width - winWidth));
				window.Top = GUIMeasurement.NativePixels(Math.Clamp(_fromGadget.AbsoluteContentRect.y, 0f, SolbeTec.GUI.WindowManager.Height - winHeight));
			}

			WindowInterface.AddWindow(window, false, false);
			WindowInterface.SetFocus(window, true);
			m_registryEditWindow = window;

			m_registryEditWindow.OnDestroyed.DoEveryTime(_g => m_registryEditWindow = null);
		}

		/// <summary>
		/// Runs when the project layout closes; closing the tab saves the current state through its
		/// OnDestroyed handler.
		/// </summary>
		[PluginFunction("close_prefab_builder", "close_project_layout", "Close sequence editor", PluginFunctionType.Function)]
		public void OnProjectClosing()
		{
			ms_workspaceTab?.CloseTab();
		}

		private bool m_disposed;
		/// <summary>
		/// Releases the icon reference and destroys the windows, then tells the GC to skip the
		/// finaliser.
		/// </summary>
		public void Dispose()
		{
			Dispose(true);
			//  Tell GC it doesn't need to finalize this instance.
			GC.SuppressFinalize(this);
		}
		/// <summary>
		/// The finaliser path passes false, and every release step sits under the managed branch,
		/// so it does no work.
		/// </summary>
		~PrefabBuilderModule()
		{
			Dispose(false);
		}

		// Dispose(bool _alsoManaged)
		private void Dispose(bool _alsoManaged)
		{
			// m_disposed is set only on the managed path, so a later Dispose(true) still runs
			// after the finaliser path.
			if(!m_disposed)
			{
				// Dispose of managed resources.
				if(_alsoManaged)
				{
					// Dereference objects.
					m_iconImageRef?.DecRefCount();
					m_iconImageRef = null;
					m_msgBox?.Destroy();

					m_distributeWindow?.Destroy();
					m_registryEditWindow?.Destroy();

					m_disposed = true;
				}
			}
		}
	}
}
