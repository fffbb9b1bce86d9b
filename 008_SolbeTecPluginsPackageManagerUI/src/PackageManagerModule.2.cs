/*
 * Runs the IDE's package manager window: the user picks a package source, browses that source's
 * cached package list, and installs, updates or uninstalls versions of the selected package, while
 * a nested dialog edits copies of the source list and hands them back through
 * PackageMan.UpdateSources. Initialise either refocuses the window already held in the static
 * m_window (optionally selecting a source and package from its params) and then deactivates
 * itself, or builds the window, restores the project layout, subscribes to PackageMan and
 * preferences events and picks an initial source. mCurrentSource and mCurrentPackageItem tie the
 * source combo, package list, version combo and buttons together, and the event handlers use them
 * to ignore results for other sources or packages. Cache refreshes run on background tasks and
 * come back through PackageMan events; Dispose removes those subscriptions.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Xml;

using CorePlugins.Attributes;

using DependencyResolver;

using Semver;

using SolbeTec.Core.Utils;
using SolbeTec.Core.Utils.Preferences;
using SolbeTec.GUI;
using SolbeTec.GUI.Gadgets;
using SolbeTec.GUI.Gadgets.Inspector;
using SolbeTec.GUI.Layout;
using SolbeTec.KeyboardShortcuts;
using SolbeTec.Packages;
using SolbeTec.Plugins.PackageManager;
using SolbeTec.User.UserPrefs;

namespace SolbeTec.Plugins.PackageManagerUI
{
	[Module("Package Manager UI", "")]
	public class PackageManagerModule : IProvideIDE, IDisposable, IShortcutContext
	{
		/// <summary>
		/// Dialog that edits the results of Copy() on each PackageMan source, kept in mSources.
		/// Each text box writes straight into the selected copy when input completes, and nothing
		/// reaches PackageMan until Apply sends the whole list, including additions and deletions.
		/// Cancel only destroys the window, so the edited copies are discarded.
		/// </summary>
		private class EditSourcesDialog : Window
		{
			private ListBox mSourcesListbox;
			private Button mButtonAdd;
			private Button mButtonDelete;
			private TextBox mTextName;
			private TextBox mTextURL;
			private TextBox mTextURLSearchPath;
			private TextBox mTextScopes;
			private TextBox mTextUsername;
			private TextBox mTextPassword;
			private TextBox mTextInstallSubdir;
			private CheckBox mForceVisible;
			private Button mButtonApply;
			private Button mButtonCancel;
			
			// Currently selected source to edit, can be null
			private PackageSource mSelectedSource;
			// The sources we're editing in the UI
			private List<PackageSource> mSources;

			public EditSourcesDialog() : base(eWindowFlags.Centred | eWindowFlags.CloseBox)
			{
				StyleName = "pman_sources_window";
				// The layout's first gadget is a Window, but only its "root_panel" is taken and
				// reparented into this dialog, so the dialog keeps its own Centred and CloseBox
				// flags while reusing the layout's contents.
				GUIBase root = (LayoutManager.CreateLayout("PkgMan_SourcesDialog")[0] as Window).FindGadget("root_panel", true);
				AddChildGadget(root);
				Width = GUIMeasurement.DpiPixels(800);
				Height = GUIMeasurement.DpiPixels(700);

				// Setup references
				mSourcesListbox = root.FindGadget<ListBox>("sources_listbox", true);
				mButtonAdd = root.FindGadget<Button>("button_add", true);
				mButtonDelete = root.FindGadget<Button>("button_delete", true);
				mTextName = root.FindGadget<TextBox>("name", true);
				// The name and install subdirectory boxes both reject characters that are invalid
				// in a file name.
				mTextName.InvalidChars = new string(FileAPIPath.GetInvalidFileNameChars());
				mTextURL = root.FindGadget<TextBox>("url", true);
				mTextURLSearchPath = root.FindGadget<TextBox>("urlSearchPath", true);
				mTextScopes = root.FindGadget<TextBox>("scopes", true);
				mTextUsername = root.FindGadget<TextBox>("username", true);
				mTextPassword = root.FindGadget<TextBox>("password", true);
				// Looked up on the dialog itself rather than on root; this finds it only because
				// root was added as a child a few lines above.
				CheckBox showPassword = FindGadget<CheckBox>("show_password", true);
				// The password starts obscured or shown to match the checkbox, and the handler
				// below keeps the two in step on each change.
				mTextPassword.ObscureText = !showPassword.Checked;
				showPassword.OnValueChanged.DoEveryTime(_ =>
				{
					mTextPassword.ObscureText = !showPassword.Checked;
				});
				mTextInstallSubdir = root.FindGadget<TextBox>("install_subdir", true);
				mTextInstallSubdir.InvalidChars = new string(FileAPIPath.GetInvalidFileNameChars());
				mForceVisible = root.FindGadget<CheckBox>("force_visible", true);
				mButtonApply = root.FindGadget<Button>("btn_apply", true);
				mButtonCancel = root.FindGadget<Button>("btn_cancel", true);
				
				// Setup callbacks
				mTextName.OnInputComplete.DoEveryTime(_str =>
				{
					if (mSelectedSource != null
						&& !string.IsNullOrEmpty(_str)
						&& mSources.FirstOrDefault(_s => _s.Name.Equals(_str, StringComparison.OrdinalIgnoreCase)) == null)
					{
						mSelectedSource.Name = _str;
					}
				});
				
				// An empty URL is ignored, while search path, scopes, username and password below
				// accept empty text and store it as is.
				mTextURL.OnInputComplete.DoEveryTime(_str =>
				{
					if (mSelectedSource != null
						&& !string.IsNullOrEmpty(_str))
					{
						mSelectedSource.URL = _str;
					}
				});
				
				mTextURLSearchPath.OnInputComplete.DoEveryTime(_str =>
				{
					if (mSelectedSource != null)
					{
						mSelectedSource.URLSearchPath = _str;
					}
				});
				
				mTextScopes.OnInputComplete.DoEveryTime(_str =>
				{
					if (mSelectedSource != null)
					{
						mSelectedSource.Scopes = _str;
					}
				});
				
				mTextUsername.OnInputComplete.DoEveryTime(_str =>
				{
					if (mSelectedSource != null)
					{
						mSelectedSource.Username = _str;
					}
				});
				
				mTextPassword.OnInputComplete.DoEveryTime(_str =>
				{
					if (mSelectedSource != null)
					{
						mSelectedSource.Password = _str;
					}
				});
				
				// An empty install subdirectory is ignored, so the source keeps its previous
				// value.
				mTextInstallSubdir.OnInputComplete.DoEveryTime(_str =>
				{
					if (mSelectedSource != null
						&& !string.IsNullOrEmpty(_str))
					{
						mSelectedSource.InstallSubdirectory = _str;
					}
				});
				
				// The checkbox reports its new checked state through OnUpdated rather than
				// OnInputComplete.
				mForceVisible.OnUpdated.DoEveryTime(_checked =>
				{
					if (mSelectedSource != null)
					{
						mSelectedSource.ForceAllPackagesVisible = _checked;
					}
				});
				
				// Fetch the available sources
				mSources = PackageMan.PackageSources
					.Select(_ps => _ps.Copy())
					.ToList();

				// Populate the list
				foreach (PackageSource source in mSources)
				{
					// Each label carries its source copy in Tag; selection, deletion and
					// SelectByTag all map a GUI item back to an entry in mSources through this
					// Tag.
					Label l = new Label(source.Name);
					l.Tag = source;
					mSourcesListbox.AddListItem(l);
				}
				
				mSourcesListbox.OnGadgetSelected.DoEveryTime((_g, _index) =>
				{
					// A null gadget, as when the selection is cleared, reaches SelectSource(null),
					// which blanks the fields.
					PackageSource source = _g?.Tag as PackageSource;
					SelectSource(source);
				});
				
				mButtonAdd.OnButtonClick.DoEveryTime(AddNewSource);
				
				mButtonDelete.OnButtonClick.DoEveryTime(() =>
				{
					// Only the first selected item is considered, and default sources are never
					// removed here, matching the Delete button being deactivated for them in
					// SelectSource.
					GUIBase selectedItem = mSourcesListbox.GadgetSelections.FirstOrDefault();
					// Need to manually remove so that we can delete items from our sources list which is separate to the GUI list
					// Cannot just call RemoveSelectedListItem :(
					if ((selectedItem?.Tag as PackageSource) is { } ps && !ps.IsDefault)
					{
						// The index is taken before removal and points at the item just above the
						// removed one. Deleting the item at position 2 selects position 1;
						// deleting position 0 yields -1, so the fields are cleared through
						// SelectSource(null) even when other items remain.
						int index = mSourcesListbox.Items.IndexOf(selectedItem) - 1;
						mSourcesListbox.RemoveListItem(selectedItem);
						mSources.Remove(ps);

						if (index >= 0 && index < mSourcesListbox.Items.Count)
						{
							mSourcesListbox.SelectListItem(index);
						}
						else
						{
							SelectSource(null);
						}
					}
				});
				
				// Cancel leaves PackageMan untouched; only ApplyChanges sends the edited list.
				mButtonCancel.OnButtonClick.DoEveryTime(() => Destroy());
				mButtonApply.OnButtonClick.DoEveryTime(ApplyChanges);
				
				// Select the first source available in the list
				if (mSourcesListbox.Items.Any())
				{
					mSourcesListbox.SelectFirstItem();
				}
				else
				{
					// With no sources at all the dialog opens with blank fields and the four main
					// boxes deactivated.
					SelectSource(null);
				}
			}

			/// <summary>
			/// Copies every field of the chosen source into the controls, or blanks them for null.
			/// Default sources keep their name and install subdirectory read-only and cannot be
			/// deleted, but URL, scopes, credentials and the visibility flag stay editable.
			/// </summary>
			private void SelectSource(PackageSource source)
			{
				mSelectedSource = source;

				if (source != null)
				{
					mTextName.Text = source.Name;
					mTextURL.Text = source.URL;
					mTextURLSearchPath.Text = source.URLSearchPath;
					mTextScopes.Text = source.Scopes;
					mTextUsername.Text = source.Username;
					mTextPassword.Text = source.Password;
					mTextInstallSubdir.Text = source.InstallSubdirectory;
					mForceVisible.Checked = source.ForceAllPackagesVisible;

					// Only these four boxes are switched between active and deactivated; the
					// search path, username, install subdirectory and checkbox are just filled or
					// emptied in both branches.
					mTextName.Deactivated = mTextURL.Deactivated = mTextScopes.Deactivated = mTextPassword.Deactivated = false;
					mButtonDelete.Deactivated = source.IsDefault;

					mTextName.ReadOnly = source.IsDefault;
					mTextInstallSubdir.ReadOnly = source.IsDefault;
				}
				else
				{
					// Invalid/none selected state
					mTextName.Deactivated = mTextURL.Deactivated = mTextScopes.Deactivated = mTextPassword.Deactivated = true;

					mTextName.Text = string.Empty;
					mTextURL.Text = string.Empty;
					mTextURLSearchPath.Text = string.Empty;
					mTextScopes.Text = string.Empty;
					mTextUsername.Text = string.Empty;
					mTextPassword.Text = string.Empty;
					mTextInstallSubdir.Text = string.Empty;
					mForceVisible.Checked = false;
				}
			}

			/// <summary>
			/// Picks a free name by trying "PackageSource", then "PackageSource1", "PackageSource2"
			/// and so on until no copy matches case-insensitively. With "PackageSource" and
			/// "packagesource1" already present, the loop rejects both and settles on
			/// "PackageSource2".
			/// </summary>
			private void AddNewSource()
			{
				string baseName = "PackageSource";
				string name = baseName;

				// Keep incrementing the value of the prefix we're going to use for the name
				int prefix = 0;
				while (mSources.Find(_s => _s.Name.Equals(name, StringComparison.OrdinalIgnoreCase)) != null)
				{
					name = baseName + ++prefix;
				}
				
				// Use the defaults from prefs for the new source
				string url = PreferencesManager.Get<string>("machine.PackageMan.packagesRemote");
				string searchPath = PreferencesManager.Get<string>("machine.PackageMan.packagesRemoteSearchPath");
				
				PackageSource newSource = new PackageSource(name, url, "", "Release");
				newSource.URLSearchPath = searchPath;
				mSources.Add(newSource);
				
				Label l = new Label(newSource.Name);
				l.Tag = newSource;
				mSourcesListbox.AddListItem(l);
				
				// Select the new item and show its details
				mSourcesListbox.SelectByTag(new[] { newSource });
				SelectSource(newSource);
			}

			/// <summary>
			/// Sends the full edited list in one call and closes the dialog. When PackageMan raises
			/// OnPackageSourcesUpdated, the module's handler rebuilds the source combo from the new
			/// list.
			/// </summary>
			private void ApplyChanges()
			{
				// Update the package sources
				// We send the modified copies of the package source list
				PackageMan.UpdateSources(mSources);
				Close(eWindowCloseReason.ProgrammaticClose);
			}
		}

		/// <summary>
		/// Exposes the ModulePackage given to Initialise.
		/// </summary>
		public ModulePackage Package => m_ide;
		private ModulePackage m_ide;
		/// <summary>
		/// Static, so it is shared across module instances; a later Initialise finds the open
		/// window here and defers to it, and the window's OnDestroyed handler clears it so the next
		/// call builds a fresh one.
		/// </summary>
		private static Window m_window;
		
		// Top bar
		private SearchBar mSearchBar;
		private ComboBox mSourceCombo;
		private Button mBtnEditSources;
		
		// Details panel
		private GUIBase mPkgDetailsPanel;
		private Label mPkgDescription;
		private Grid mVersionGrid;
		private TextBox mPkgInstalledVersion;
		private Button mPkgUninstallBtn;
		private ComboBox mPkgVersionCombo;
		private Button mPkgUpdateBtn;

		// Package list
		private GUIBase mPackageListCell;
		/// <summary>
		/// Created in code in CreateWindow and added to the package list cell, not taken from the
		/// layout.
		/// </summary>
		private PackagesListbox mPackagesListbox;

		// Spinners
		private GUIBase mLoadingSpinner;
		private GUIBase mUpdatingSpinner;

		/// <summary>
		/// Source whose cached packages fill the list; set only in SelectSource and used by the
		/// event handlers to ignore updates for other sources.
		/// </summary>
		private PackageSource mCurrentSource;
		/// <summary>
		/// Item whose details are shown; null means no package is selected and the details panel is
		/// disabled. Set in OnPackageSelected and cleared whenever a source is selected.
		/// </summary>
		private PackageListItem mCurrentPackageItem;
		/// <summary>
		/// The single uninstall listener for the plugin header shown now; replaced each time
		/// UpdatePluginHeader runs and removed in Dispose.
		/// </summary>
		private PackageMan.UninstallEvent mPluginUninstallHandler;

		/// <summary>
		/// At most one sources dialog is open; OpenEditSourcesDialog destroys any previous one.
		/// </summary>
		private Window mSourcesDialog;

		/// <summary>
		/// Set by Dispose(true); SelectSource returns early once it is set, so late combo callbacks
		/// do not rebuild the list.
		/// </summary>
		private bool m_disposed;
		
		public static void PluginInitialised() {}
		
		public static void Unload() {}
		
		/// <summary>
		/// Params is read as an object array: element 0 is either an XmlNode with saved layout or a
		/// source name string, and element 1 an optional package name. Without params or a package
		/// handler the module deactivates at once; with a window already open it refocuses that
		/// window, applies the optional selections and deactivates itself; otherwise it builds and
		/// wires a new window.
		/// </summary>
		public void Initialise(ModulePackage _ide)
		{
			m_ide = _ide;
			
			// A direct cast, so Params must be an object array or null here.
			object[] prms = (object[])_ide.Params;
			// Check that the GMPM stuff is defined. If it isn't, it means that the GMPM didn't get the required fields,
			// so it's been disabled so close this and return
			if (prms == null || PackageMan.PackageHandler == null)
			{
				PluginManager.ResourceEditorManager.DeactivateModule(GetType(), this);
				return;
			}

			// The instance that built the window keeps owning it; this instance only forwards the
			// requested selections and then deactivates at the end of the branch.
			if (m_window != null)
			{
				m_ide.WindowManager.SetFocus(m_window, true, false, false);

				// An optional param can be passed to select a source
				if (_ide.Params.Count() >= 1)
				{
					if (((_ide.Params as object[])?[0] is string paramSource) && !string.IsNullOrWhiteSpace(paramSource))
					{
						// Attempt to select the source via it's label
						int sourceIndex = 0;

						var sourceList = m_window.FindGadget<ComboBox>("source_combo");
						// Nothing changes when the requested source is already the selected one.
						var currentSelection = sourceList.SelectionListBox.Items[sourceList.GetSelectedItemIndex()];

						// If the selected source changed (i.e. if the selected isn't in front), select the new one
						if (paramSource != (currentSelection as Label)?.Caption)
						{
							// Counts captions until one equals the requested name; with sources
							// "A", "B", "C" and a request for "B" the loop breaks at index 1. If
							// nothing matches, the loop ends with sourceIndex equal to the item
							// count.
							foreach (var sourceLabel in sourceList.SelectionListBox.Items)
							{
								var targetSource = sourceLabel as Label;
								if (paramSource == targetSource.Caption)
								{
									break;
								}

								sourceIndex++;
							}

							sourceList.SelectionListBox.SelectListItem(sourceIndex);
						}
					}
				}
				
				// An optional param can be passed to select a package
				if (_ide.Params.Count() >= 2)
				{
					if (((_ide.Params as object[])?[1] is string paramPackage) && !string.IsNullOrWhiteSpace(paramPackage))
					{
						// CreateWindow never ran on this instance, so its gadget fields are empty
						// and are looked up from the static window first. Both deferred steps run
						// after this instance has deactivated itself below.
						WindowManager.DoLaterOnMainThread(() =>
						{
							mSearchBar = m_window.FindGadget<SearchBar>("search_bar");
							mPackageListCell = m_window.FindGadget("package_list_cell");
							mPackagesListbox = mPackageListCell.FindGadget<PackagesListbox>("packages_list_box");

							WindowManager.DoLaterOnMainThread(() =>
							{
								// There's no site feed yet, need to wait until the complete update has happened
								PackageListItem item = mPackagesListbox.SourceList
									.FirstOrDefault(_item => _item.LatestPackage.DisplayName == paramPackage);
								mPackagesListbox.SelectItem(item);
							});
						});
					}
				}
				
				PluginManager.ResourceEditorManager.DeactivateModule(GetType(), this);
				return;
			}
			
			// From here on this instance owns the window and holds references to its gadgets.
			CreateWindow();
			
			// Add and load layout
			ProjectLayout.RegisterForSave(m_window, this, SaveProjectLayout, "open_package_manager");
			// An XmlNode first param means a project layout is being restored: the source name
			// comes from its "source" attribute and no package is preselected. Otherwise both
			// params are plain strings.
			XmlNode layout = prms.FirstOrDefault() as XmlNode;

			string prmSource = null;
			string prmPackage = null;

			if (layout != null)
			{
				prmSource = LoadProjectLayout(layout);
			}
			else
			{
				prmSource = _ide.Params.Count() > 0 ? _ide.Params.ElementAt(0) as string : null;
				prmPackage = _ide.Params.Count() > 1 ? _ide.Params.ElementAt(1) as string : null;
			}

			// Details stay disabled until a package is selected.
			mPkgDetailsPanel.RequestDisabled = true;
			// The combo is filled before any handler is attached; the initial selection is made
			// only after all subscriptions below.
			PopulateSourcesCombo();
			
			// Setup callbacks
			mSourceCombo.OnSelectionChange.DoEveryTime(_g =>
			{
				if (_g.Tag is PackageSource psource)
				{
					SelectSource(psource);
					
					// We don't wait for this update as we have a cached listing of packages
					Task.Run(() => PackageMan.UpdateAvailablePackagesCacheFromSource(psource));   
				}
			});

			mSearchBar.OnSearchTextUpdated.DoEveryTime(_searchText =>
			{
				mPackagesListbox.SearchText = _searchText;
			});
			
			// A plain C# event rather than DoEveryTime; only the first selected package drives the
			// details, and an empty selection passes null, which disables the panel.
			mPackagesListbox.OnSelectionChanged += packages =>
			{
				OnPackageSelected(packages.FirstOrDefault());
			};

			// These PackageMan events carry results for every source, so each handler compares
			// against mCurrentSource or mCurrentPackageItem before touching the UI.
			PackageMan.OnPackagesUpdated.DoEveryTime(OnAvailablePackagesUpdated);
			PackageMan.OnPackageVersionsUpdated.DoEveryTime(OnAvailablePackageVersionsUpdated);
			PackageMan.OnPackageBeginUpdate.DoEveryTime(OnPackageBeginUpdating);
			PackageMan.OnPackageCompleteUpdate.DoEveryTime(OnPackageUpdated);
			
			// Only entries whose Tag is a SemVersion react; the "(outdated)" entry added by
			// PopulateAvailableVersions has no Tag, so choosing it changes nothing.
			mPkgVersionCombo.OnSelectionChange.DoEveryTime(_g =>
			{
				if (_g?.Tag is SemVersion version && mCurrentPackageItem != null)
				{
					OnPackageVersionSelected(version);
				}
			});
			
			mPkgUpdateBtn.OnButtonClick.DoEveryTime(OnPackageUpdateButtonClicked);
			mPkgUninstallBtn.OnButtonClick.DoEveryTime(OnPackageUninstallButtonClicked);
			PackageMan.OnUninstallPackage.DoEveryTime(OnPackageUninstalled);
			PackageMan.OnPackageSourcesUpdated.DoEveryTime(OnPackageSourcesUpdated);
			
			PreferencesManager.OnChange.DoEveryTime(OnPrefsChange);

			// Select the source based on the project layout
			TrySelectInitialPackageSourceByName(prmSource);

			// The package is matched by display name; when no item matches, SelectItem receives
			// null.
			if (!string.IsNullOrWhiteSpace(prmPackage))
			{
				WindowManager.DoLaterOnMainThread(() =>
				{
					WindowManager.DoLaterOnMainThread(() =>
					{
						// There's no site feed yet, need to wait until the complete update has happened
						PackageListItem item = mPackagesListbox.SourceList
							.FirstOrDefault(_item => _item.LatestPackage.DisplayName == prmPackage);
						mPackagesListbox.SelectItem(item);
					});
				});
			}

			// If an update is already running when the window opens, the spinner appears at once;
			// OnPackageUpdated removes it once PackageMan reports no update in progress.
			if (PackageMan.IsUpdating)
			{
				ShowUpdatingSpinner(true);
			}
		}

		/// <summary>
		/// Fallback order: the name from the project or params, then the machine DefaultSource
		/// preference, then the first combo item. If the layout names "Local" but no such source
		/// exists and DefaultSource is "Main", "Main" is selected.
		/// </summary>
		private void TrySelectInitialPackageSourceByName(string name)
		{
			if (SelectSourceByName(name))
			{
				return;
			}
			
			// Project preferred source name wasn't found, try the default source
			string defaultName = PreferencesManager.GetSetting<string>("machine.PackageMan.DefaultSource");
			if (SelectSourceByName(defaultName))
			{
				return;
			}

			// Everything has failed so select the first item in the list
			mSourceCombo.SelectionListBox.SelectFirstItem();
		}

		/// <summary>
		/// Exact, case-sensitive caption comparison; a null or empty name never matches, and
		/// returns false without touching the combo.
		/// </summary>
		private bool SelectSourceByName(string name)
		{
			if (string.IsNullOrEmpty(name))
			{
				return false;
			}

			for (int i = 0; i < mSourceCombo.SelectionListBox.Items.Count; i++)
			{
				Label label = mSourceCombo.SelectionListBox.Items[i] as Label;

				if (label != null && name == label.Caption)
				{
					mSourceCombo.SelectionListBox.SelectListItem(i);
					return true;
				}
			}

			return false;
		}

		/// <summary>
		/// The header layout is chosen by whether the package is a plugin. The description reads
		/// "scope: " plus the package scope, a blank line, then the description text. Cached
		/// versions fill the combo immediately; the background refresh raises
		/// OnPackageVersionsUpdated, whose handler repopulates the combo.
		/// </summary>
		private void OnPackageSelected(PackageListItem selectedPackageItem)
		{			
			if (selectedPackageItem == null)
			{
				mCurrentPackageItem = null;
				mPkgDetailsPanel.RequestDisabled = true;
				return;
			}
			
			// Must be set before the header is built, because both header methods read the icon
			// from mCurrentPackageItem.
			mCurrentPackageItem = selectedPackageItem;
			mPkgDetailsPanel.RequestDisabled = false;

			if (PluginPackageInstaller.IsPackageAPlugin(selectedPackageItem.LatestPackage.PackageName))
			{
				UpdatePluginHeader(selectedPackageItem);
			}
			else
			{
				UpdatePackageHeader(selectedPackageItem);
			}
			
			mPkgDescription.Caption = "scope: " + selectedPackageItem.LatestPackage.PackageName.Scope + "\n\n" + selectedPackageItem.LatestPackage.Description;
			IReadOnlyList<SemVersion> versions = PackageMan.GetCachedPackageVersionsFromSource(mCurrentSource, selectedPackageItem.LatestPackage);
			
			// We don't wait for this update as we have a cache of the versions
			PopulateAvailableVersions(selectedPackageItem, versions);
			Task.Run(() => PackageMan.UpdateAvailableVersionsCacheFromSource(mCurrentSource, selectedPackageItem.LatestPackage));
		}

		/// <summary>
		/// Sets the labels and enabled state of the Update and Uninstall buttons for the chosen
		/// version; callers only reach it with mCurrentPackageItem set. isCurrentPackageBundled
		/// compares install paths, so it is also true when there is neither an install nor a
		/// bundled copy.
		/// </summary>
		private void OnPackageVersionSelected(SemVersion selectedVersion)
		{
			InstalledPackage installed = mCurrentPackageItem.InstalledPackage;
			
			// Check if the selected package/version is also the bundled package
			InstalledPackage bundled = PackageMan.BundledPackages
				.FirstOrDefault(_bundled => _bundled.PackageName == mCurrentPackageItem.LatestPackage.PackageName);
			bool isCurrentPackageBundled = installed?.Path == bundled?.Path;
			
			// Button logic
			// Selected version matches the bundled version -> Disabled: In Use
			// Selected version matches the installed version -> Enabled: Use Bundled
			// Selected version != installed -> Enabled: Uninstall/Install
			
			if (selectedVersion == bundled?.Version)
			{
				mPkgUninstallBtn.RequestDisabled = true;
				if (isCurrentPackageBundled)
				{
					mPkgUpdateBtn.LocalisedLabel = "PackageMan_InUse";
					mPkgUpdateBtn.Deactivated = true;
				}
				else
				{
					mPkgUpdateBtn.LocalisedLabel = "PackageMan_UseBundled";
					mPkgUpdateBtn.Deactivated = false;
				}
			}
			else
			{
				// Uninstall is usable only for an install outside the bundled folder. Update reads
				// "Install" when nothing is installed, and is deactivated when the chosen version
				// equals the installed one.
				bool showUninstall = installed != null && installed.Path != bundled?.Path;
				mPkgUninstallBtn.LocalisedLabel = "PackageMan_Uninstall";
				mPkgUninstallBtn.RequestDisabled = false;
				mPkgUninstallBtn.Deactivated = !showUninstall;
				
				mPkgUpdateBtn.LocalisedLabel = installed == null ? "PackageMan_Install" : "PackageMan_Update";
				mPkgUpdateBtn.Deactivated = installed?.Version == selectedVersion;
			}

			// Queue state overrides the branches above: the request being processed for this
			// source and package shows "Updating", a queued one shows "UpdateQueued", and both
			// leave the button deactivated.
			if (PackageMan.UpdatingPackageRequest != null && CurrentPackageEqualsUpdateRequest(PackageMan.UpdatingPackageRequest))
			{
				mPkgUpdateBtn.Deactivated = true;
				mPkgUpdateBtn.LocalisedLabel = "PackageMan_Updating";
			}
			else if (PackageMan.GetPackageUpdateRequests().Any(CurrentPackageEqualsUpdateRequest))
			{
				mPkgUpdateBtn.Deactivated = true;
				mPkgUpdateBtn.LocalisedLabel = "PackageMan_UpdateQueued";
			}
		}

		/// <summary>
		/// Reads the chosen version from the first selected combo entry's Tag. If that version is
		/// bundled for this package, nothing is downloaded: the current install is uninstalled
		/// instead, and GetInstalledPackage then falls back to the bundled copy.
		/// </summary>
		private void OnPackageUpdateButtonClicked()
		{
			SemVersion selectedVersion = (mPkgVersionCombo.SelectionListBox.GadgetSelections.FirstOrDefault()?.Tag as SemVersion);

			// Check if the selected version is bundled so we don't need to install it
			InstalledPackage bundledSelected = PackageMan.BundledPackages
				.FirstOrDefault(bundled => bundled.Version == selectedVersion && bundled.PackageName == mCurrentPackageItem.LatestPackage.PackageName);
			
			// Allow uninstalling of the bundled package (so we don't bother checking bundled folder here)
			if (bundledSelected != null)
			{
				// We don't need to install, but need to uninstall any currently installed version
				OnPackageUninstallButtonClicked();
				return;
			}
			
			// Checked only on the download path; the bundled path above needs no connection.
			if (!HttpUtil.CheckForInternetConnection())
			{
				MessageDialog.ShowError("PackageInstall_NoInternet");
				return;
			}

			// Source and item are captured at click time so the queued request targets what was
			// shown when the user clicked.
			PackageListItem item = mCurrentPackageItem;
			PackageSource source = mCurrentSource;
			
			if (selectedVersion == null || item == null)
			{
				return;
			}
			
			// Update UI
			ShowUpdatingPackageUI();

			// Update the package in the background
			PackageMan.QueuePackageUpdate(new PackageUpdateRequest(source, item.LatestPackage.PackageName, selectedVersion));
		}

		/// <summary>
		/// Relabels Update as "Updating" only when the starting request is for the source and
		/// package currently shown; any other request is ignored.
		/// </summary>
		private void OnPackageBeginUpdating(PackageUpdateRequest packageUpdateRequest)
		{
			if (mCurrentSource == null || mCurrentPackageItem == null)
			{
				return;
			}
			if (packageUpdateRequest.Source != mCurrentSource)
			{
				return;
			}
			if (packageUpdateRequest.Name != mCurrentPackageItem.LatestPackage.PackageName)
			{
				return;
			}
			
			mPkgUpdateBtn.LocalisedLabel = "PackageMan_Updating";
		}

		/// <summary>
		/// Refreshes the installed state of the uninstalled package and its direct dependencies,
		/// then rebuilds the version combo from the cache for the matching list item.
		/// </summary>
		private void OnPackageUninstalled(PackageSource source, PackageInfo package)
		{
			UpdateInstalledPackageDisplay(source, package);
			PackageListItem item = mPackagesListbox.SourceList.FirstOrDefault(item => item.LatestPackage.PackageName.ScopedName == package.PackageName.ScopedName);

			if (item != null)
			{
				IReadOnlyList<SemVersion> versions = PackageMan.GetCachedPackageVersionsFromSource(source, package);
				PopulateAvailableVersions(item, versions);
			}
		}

		/// <summary>
		/// Uninstall is refused while any other installed package from the current source depends
		/// on this one. The graph is built from every cached package in the source that has an
		/// effective install, bundled copies included. If the graph or the package's node cannot be
		/// built, the package is uninstalled through UninstallPackage without the dependency check;
		/// otherwise UninstallPackageWithDialog is used.
		/// </summary>
		private void OnPackageUninstallButtonClicked()
		{
			if (mCurrentPackageItem.InstalledPackage == null)
			{
				return;
			}
			
			InstalledPackage installed = mCurrentPackageItem.InstalledPackage;

			if (installed == null)
			{
				return;
			}

			DependencyGraph graph = DependencyResolving.TryBuildDependencyGraphFromPackages(PackageMan
				.GetCachedPackagesFromSource(mCurrentSource).Packages
				.Select(pkg => GetInstalledPackage(mCurrentSource, pkg))
				.Where(installedPackage => installedPackage != null).ToList());

			if (graph == null)
			{
				Log.WriteLine(eLog.DEBUG_PLUS, $@"Could not create a valid dependency graph from packages installed in the {mCurrentSource.Name} source");
				Uninstalling.UninstallPackage(mCurrentSource, installed);
				return;
			}

			var node = graph.FindNode(installed.PackageName.ScopedName, installed.Version);

			if (node == null)
			{
				Log.WriteLine(eLog.DEBUG_PLUS, $@"Could not find package {installed.DisplayName} in the dependency graph");
				Uninstalling.UninstallPackage(mCurrentSource, installed);
				return;
			}

			// If installed package B depends on A, A's node lists B as a dependent, so
			// uninstalling A shows an error naming B and removes nothing.
			if (node.Dependents.Count > 0)
			{
				// Dependent node names are parsed back into package names to look up their display
				// names in the current source.
				string output = Formatting.ConcatenatePackageNames(node.Dependents
					.Select(node => PackageName.Parse(node.Name))
					.Select(name => Formatting.GetDisplayNameOfPackageMatchingName(mCurrentSource, name))
					.ToArray());
				
				MessageDialog.ShowError(
					"PackageMan_UninstallDependencyFailure",
					null,
					installed.DisplayName,
					output
				);
					
				return;
			}

			Uninstalling.UninstallPackageWithDialog(mCurrentSource, installed);
		}

		/// <summary>
		/// Used on an Update click and, marshalled to the main thread, when a version valid for the
		/// IDE is being searched for.
		/// </summary>
		private void ShowUpdatingPackageUI()
		{
			// Disable button
			mPkgUpdateBtn.Deactivated = true;
			mPkgUpdateBtn.LocalisedLabel = "PackageMan_UpdateQueued";
			
			// Show window spinner
			ShowUpdatingSpinner(true);
		}

		/// <summary>
		/// Re-enables Update and refreshes the list gadgets; the version combo is rebuilt only when
		/// the given item is the one shown. Passing null, as the failed IDE-version search does,
		/// only re-enables and refreshes while a package is selected.
		/// </summary>
		private void StopUpdatingPackageUI(PackageListItem updatedPackageListItem)
		{
			mPkgUpdateBtn.Deactivated = false;
			mPackagesListbox.RequestUpdateGadgets();

			if (updatedPackageListItem != mCurrentPackageItem)
			{
				return;
			}
			
			IReadOnlyList<SemVersion> versions = PackageMan.GetCachedPackageVersionsFromSource(mCurrentSource, mCurrentPackageItem.LatestPackage);
			PopulateAvailableVersions(mCurrentPackageItem, versions);
		}
		
		/// <summary>
		/// The spinner goes only once PackageMan reports no update running, so with several queued
		/// requests it stays until the last one finishes. Results for other sources stop after
		/// that. A failure caused by the IDE version for the shown package offers to search older
		/// versions; any other failure is handed to PackageMan for reporting.
		/// </summary>
		private void OnPackageUpdated(UpdatePackagesResult result)
		{
			// Remove updating spinner
			if (!PackageMan.IsUpdating)
			{
				ShowUpdatingSpinner(false);
			}
			
			if (result.Source != mCurrentSource)
			{
				return;
			}

			if (!result.Success)
			{
				// An install of the selected package refused as not valid for this IDE version offers
				// to search older versions instead of just reporting a failure.
				if (result.InstallResult.FailReason == PackageInstallFailReason.VersionInvalidForIDE && mCurrentPackageItem != null && result.Request.Name == mCurrentPackageItem.LatestPackage.PackageName)
				{
					OnPackageNotValidWithIde(result.Source, mCurrentPackageItem);
					
					// Don't execute the rest of the function
					return;
				}
				
				// We know the update has failed, so just ensure some error has been shown to the user in the log history
				PackageMan.ProcessGMPMResultFailure(result.InstallResult);
				
				// Don't execute the rest of the function
				return;
			}

			// A success without a package refreshes nothing further.
			if (result.Package == null)
			{
				return;
			}
			
			// Update the UI for the just-installed package
			InstalledPackage installed = result.Package.InstalledPackage;
			UpdateInstalledPackageDisplay(result.Source, installed);

			// Shown for every successful result from the current source, before checking whether
			// it is the package on screen.
			MessageDialog.ShowSuccess("GMPM_Success_Title", "GMPM_Success", new[] { PackageMan.InstallDir }, true, null, -1);

			// Check if the package requires a restart
			if (installed?.GmPackageConfig?.RequiresRestart == true)
			{
				// Only configs that ask for a restart prompt; choosing OK shuts the IDE down
				// through IDE.Shutdown.
				ConfirmDialog.ShowDialog("OKCancelDialog",
				async _result =>
				{
					if (_result == ConfirmDialog.eResult.OK)
					{
						SolbeTec.IDE.Shutdown(true, false, true);
					}
				},
				"PackageMan_PromptRestart",
				"Dialog_Confirm");
			}

			// The button reset and the install-complete event happen only when the result is for
			// the package currently shown.
			if (mCurrentPackageItem == null
				|| result.Package.Name != mCurrentPackageItem.LatestPackage.PackageName)
			{
				return;
			}
			
			StopUpdatingPackageUI(mCurrentPackageItem); // Will update package items available versions if `updatedPackageListItem` is the current package item.
			
			// Let any listening plugins know that the package has been installed, send the full path and the relative path so users can choose what they want to use
			PackageManagerEvents.OnPackageManagerInstallComplete.Throw(PackageMan.InstallDir, result.Source.InstallSubdirectory);
		}

		/// <summary>
		/// Reassigns InstalledPackage on the list items for the package and its direct
		/// dependencies, matched by scoped name, using only dependencies present in both the source
		/// cache and the list. Because GetInstalledPackage can return the bundled copy, an item can
		/// show the bundled version again after an uninstall. A null dependency list is treated as
		/// empty.
		/// </summary>
		private void UpdateInstalledPackageDisplay(PackageSource source, PackageInfo package)
		{
			if (package == null)
			{
				return;
			}
			
			List<string> dependencyNames = package.Dependencies?.Select(dep => dep.Name.ScopedName).ToList() ?? new List<string>();

			// Get the packages that are dependencies, update their state:
			// a) Installed (new install)
			// b) Uninstalled (removed install)
			// c) On bundled version
			foreach (var dependency in PackageMan.GetCachedPackagesFromSource(source).Packages.Where(p => dependencyNames.Contains(p.PackageName.ScopedName)).ToList())
			{
				PackageListItem depPackageItem = mPackagesListbox.SourceList.FirstOrDefault(item => item.LatestPackage.PackageName.ScopedName == dependency.PackageName.ScopedName);
				
				if(depPackageItem != null)
				{
					InstalledPackage installedPackage = GetInstalledPackage(source, dependency);
					depPackageItem.InstalledPackage = installedPackage;
				}
			}
			
			PackageListItem item = mPackagesListbox.SourceList.FirstOrDefault(item => item.LatestPackage.PackageName.ScopedName == package.PackageName.ScopedName);
			
			if (item != null)
			{
				InstalledPackage installedPackage = GetInstalledPackage(source, package);
				item.InstalledPackage = installedPackage;
			}
			
			// Refresh list, so we refresh the versions and state of the package selected
			mPackagesListbox.RequestUpdateGadgets();
		}

		/// <summary>
		/// Rebuilt from PackageMan.PackageSources on each call, with each label's Tag holding its
		/// source; used at start-up and after the sources change.
		/// </summary>
		private void PopulateSourcesCombo()
		{
			Log.WriteLine(eLog.DEBUG_PLUS, $"PackageManagerUI: populating sources...");
			
			mSourceCombo.RemoveAllItems();

			foreach (PackageSource source in PackageMan.PackageSources)
			{
				Label l = new Label(source.Name);
				l.Tag = source;
				mSourceCombo.AddItem(l);
			}
		}

		/// <summary>
		/// Any changed key containing the install-path name triggers a reselect, which rebuilds the
		/// list items against the new path and clears the package selection.
		/// </summary>
		private void OnPrefsChange(List<string> _changed)
		{
			if (_changed.Any(_s => _s.Contains("machine.PackageMan.packagesInstallPath"))
				&& mCurrentSource != null)
			{
				// The install path has changed, reselect the source to deselect all the package items
				SelectSource(mCurrentSource);
			}
		}

		/// <summary>
		/// Rebuilds the combo after the sources change and keeps the previous selection when a
		/// source with the same Id is still present, since the combo now holds the objects now in
		/// PackageSources. If none matches, the first source is selected.
		/// </summary>
		private void OnPackageSourcesUpdated()
		{
			int targetIndex = -1;
			PopulateSourcesCombo();
			
			if (mCurrentSource != null)
			{
				targetIndex = mSourceCombo.SelectionListBox.Items.FindIndex(BelongsToTargetSource);

				// Local function called synchronously by FindIndex, so it sees the current
				// mCurrentSource.
				bool BelongsToTargetSource(GUIBase _g) => (_g.Tag as PackageSource)?.Id == mCurrentSource.Id;
			}

			if (targetIndex >= 0)
			{
				mSourceCombo.SelectionListBox.SelectListItem(targetIndex);
			}
			else
			{
				mSourceCombo.SelectionListBox.SelectFirstItem();
			}
		}

		/// <summary>
		/// Runs for a refresh of any source, re-merging the current source's cache each time.
		/// </summary>
		private void OnAvailablePackagesUpdated()
		{
			if (mCurrentSource == null)
			{
				return;
			}

			UpdatePackagesInSource(mCurrentSource);
		}

		/// <summary>
		/// A refresh while the version popup is open is deferred to the popup's next active-state
		/// change through DoOnce; each event that arrives while it is open adds another one-shot
		/// refresh. Source and item are read when the refresh runs, not when it is scheduled.
		/// </summary>
		private void OnAvailablePackageVersionsUpdated()
		{
			if (mCurrentPackageItem == null)
			{
				return;
			}

			// If the popup list is visible, we can't refresh it without killing usability
			if (mPkgVersionCombo.ListVisible)
			{
				mPkgVersionCombo.PopupWindow.OnActiveStateChange.DoOnce(_ =>
				{
					// Retrieve new cache
					IReadOnlyList<SemVersion> versions = PackageMan.GetCachedPackageVersionsFromSource(mCurrentSource, mCurrentPackageItem.LatestPackage);
				
					mPackagesListbox.RequestUpdateGadgets();
					PopulateAvailableVersions(mCurrentPackageItem, versions);
				});
			}
			else
			{
				// Retrieve new cache
				IReadOnlyList<SemVersion> versions = PackageMan.GetCachedPackageVersionsFromSource(mCurrentSource, mCurrentPackageItem.LatestPackage);
				
				mPackagesListbox.RequestUpdateGadgets();
				PopulateAvailableVersions(mCurrentPackageItem, versions);
			}
		}

		/// <summary>
		/// The loading spinner sits inside the package list cell, while the updating spinner below
		/// covers the window's client panel.
		/// </summary>
		private void ShowLoadingSpinner(bool _show)
		{
			if (_show)
			{
				mPackageListCell.AddGadget(mLoadingSpinner);
			}
			else
			{
				mLoadingSpinner.RemoveFromParent();
			}
		}

		private void ShowUpdatingSpinner(bool _show)
		{
			if (_show)
			{
				m_window.ClientPanel.AddGadget(mUpdatingSpinner);
			}
			else
			{
				mUpdatingSpinner.RemoveFromParent();
			}
		}

		/// <summary>
		/// Clears the list, the package selection and the details, then fills the list from the
		/// cache. On a miss the list is left empty with a loading spinner; the spinner is hidden on
		/// the next OnPackagesUpdated, while the persistent OnAvailablePackagesUpdated handler
		/// fills the list.
		/// </summary>
		private void SelectSource(PackageSource psource)
		{
			if (m_disposed)
			{
				return;
			}
			
			mPackagesListbox.SourceList = null; // Remove items, so nothing shows up while we grab the cached response
			mCurrentPackageItem = null;
			mPkgDetailsPanel.RequestDisabled = true;
			mCurrentSource = psource;
			
			Log.WriteLine(eLog.DEBUG_PLUS, $"PackageManagerUI: changing source to {psource.Name}");
			
			AvailablePackagesCache.Result success = PackageMan.GetCachedPackagesFromSource(psource);
			
			if (success.WasHit)
			{
				Log.WriteLine(eLog.DEBUG_PLUS, $"PackageManagerUI: found cached packages for {psource.Name}");
				
				ShowLoadingSpinner(false);

				mPackagesListbox.SourceList = success.Packages
					.Select(latestPackage =>
					{
						InstalledPackage installedPackage = GetInstalledPackage(psource, latestPackage);
						
						return new PackageListItem(psource, latestPackage, installedPackage);
					})
					.ToList();
			}
			else
			{
				Log.WriteLine(eLog.DEBUG_PLUS, $"PackageManagerUI: waiting for cached packages from source {psource.Name}");
				
				// An empty list rather than null, so the later merge in UpdatePackagesInSource
				// adds every package as a new item.
				mPackagesListbox.SourceList = new List<PackageListItem>();
				ShowLoadingSpinner(true);
				
				// Fires once on the next packages update from any source.
				PackageMan.OnPackagesUpdated.DoOnce(() =>
				{
					Log.WriteLine(eLog.DEBUG_PLUS, $"PackageManagerUI: cached packages returned for source {psource.Name}");
					ShowLoadingSpinner(false);
				});
			}
		}

		/// <summary>
		/// Merges the cached listing into the existing list in place, so surviving item objects,
		/// including mCurrentPackageItem, keep their identity and installed state. With list [a, b,
		/// c] and cache [b, c, d], a is removed, b and c get the new LatestPackage, and d is
		/// appended, giving [b, c, d]. A null list is built fresh instead.
		/// </summary>
		private void UpdatePackagesInSource(PackageSource source)
		{
			AvailablePackagesCache.Result cachedResult = PackageMan.GetCachedPackagesFromSource(source);

			if (mPackagesListbox.SourceList == null)
			{
				mPackagesListbox.SourceList = cachedResult.Packages
					.Select(latestPackage =>
					{
						InstalledPackage installedPackage = GetInstalledPackage(source, latestPackage);
						
						return new PackageListItem(source, latestPackage, installedPackage);
					})
					.ToList();
				
				return;
			}

			// Find packages that aren't the new updated packages and remove them
			for (int i = mPackagesListbox.SourceList.Count - 1; i >= 0; --i)
			{
				PackageListItem oldPackage = mPackagesListbox.SourceList[i];

				if (!cachedResult.Packages.Any(newPackage => newPackage.PackageName.ScopedName == oldPackage.LatestPackage.PackageName.ScopedName))
				{
					mPackagesListbox.SourceList.RemoveAt(i);
				}
			}

			// Check for changed packages and update or add them
			foreach (PackageInfo package in cachedResult.Packages)
			{
				PackageListItem item = mPackagesListbox.SourceList.FirstOrDefault(item => item.LatestPackage.PackageName.ScopedName == package.PackageName.ScopedName);

				if (item != null)
				{
					item.LatestPackage = package;
				}
				else
				{
					InstalledPackage installedPackage = GetInstalledPackage(source, package);
					
					mPackagesListbox.SourceList.Add(new PackageListItem(source, package, installedPackage));
				}
			}

			mPackagesListbox.RequestRefresh();
		}

		/// <summary>
		/// Returns whichever of the source install and the bundled copy has higher version
		/// precedence, and bundled on a tie. Bundled 1.2.0 against installed 1.3.0 compares below
		/// zero, so the source install wins; both at 1.2.0 compare equal, so bundled wins. If one
		/// is missing the other is returned, and null if both are.
		/// </summary>
		private InstalledPackage GetInstalledPackage(PackageSource source, PackageInfo package)
		{
			// Get the most recently installed package
			InstalledPackage installInPackageSource = PackageMan.GetInstalledPackage(source, package.PackageName);
			InstalledPackage installInBundledFolder = PackageMan.BundledPackages.FirstOrDefault(p => p.PackageName == package.PackageName);

			if (installInPackageSource == null)
			{
				return installInBundledFolder;
			}
			
			if (installInBundledFolder == null)
			{
				return installInPackageSource;
			}
			
			if (installInBundledFolder.Version.ComparePrecedenceTo(installInPackageSource.Version) < 0)
			{
				return installInPackageSource;
			}
							
			return installInBundledFolder;
		}
		
		/// <summary>
		/// Reads mCurrentPackageItem without a null check; its only caller runs with a package
		/// selected.
		/// </summary>
		private bool CurrentPackageEqualsUpdateRequest(PackageUpdateRequest packageUpdateRequest)
		{
			return packageUpdateRequest.Source == mCurrentSource
				&& packageUpdateRequest.Name == mCurrentPackageItem.LatestPackage.PackageName;
		}
		
		// Highly unoptimal but it's fine
		private void UpdatePackageHeader(PackageListItem listItem)
		{
			// Update the header for a package
			Grid mHeaderGrid = m_window.FindGadget<Grid>("package_header_grid");

			// Row 0 is replaced by fresh layout contents each time, so the lookups below find the
			// new gadget instances. The icon comes from mCurrentPackageItem and the name from
			// listItem, which are the same item when called from OnPackageSelected.
			mHeaderGrid.RemoveRow(0);
			mHeaderGrid.InsertRow(0, new GridLayout());
			LayoutManager.AddLayout(mHeaderGrid, LayoutManager.RetrieveLayoutID("package_header_contents"));
			
			Image mImgPackage = mHeaderGrid.FindGadget<Image>("package_icon");
			ImageRef icon = PackageMan.GetPackageIcon(mCurrentPackageItem.LatestPackage);
			// An icon is drawn into an empty-styled image; without one the default icon style is
			// used.
			if (icon != null)
			{
				mImgPackage.StyleName = "pman_pkg_empty_icon";
				mImgPackage.SetFrame(icon);
			}
			else
			{
				mImgPackage.StyleName = "pman_pkg_default_icon";
			}
			mHeaderGrid.FindGadget<Label>("package_name").Caption = listItem.LatestPackage.DisplayName;

			mHeaderGrid.FindGadget<Label>("package_source").Caption = mCurrentSource.Name;
		}
		
		// Highly unoptimal but it's fine
		private void UpdatePluginHeader(PackageListItem listItem)
		{
			// Update the header for a package
			Grid mHeaderGrid = m_window.FindGadget<Grid>("package_header_grid");

			// Same rebuild as the package header, using the plugin layout, which adds version and
			// status labels.
			mHeaderGrid.RemoveRow(0);
			mHeaderGrid.InsertRow(0, new GridLayout());
			LayoutManager.AddLayout(mHeaderGrid, LayoutManager.RetrieveLayoutID("plugin_header_contents"));
			
			Image mImgPackage = mHeaderGrid.FindGadget<Image>("package_icon");
			ImageRef icon = PackageMan.GetPackageIcon(mCurrentPackageItem.LatestPackage);
			if (icon != null)
			{
				mImgPackage.StyleName = "pman_pkg_empty_icon";
				mImgPackage.SetFrame(icon);
			}
			else
			{
				mImgPackage.StyleName = "pman_pkg_default_icon";
			}
			mHeaderGrid.FindGadget<Label>("package_name").Caption = listItem.LatestPackage.DisplayName;
			Label mPackageVersion = mHeaderGrid.FindGadget<Label>("package_version");
			// Starts with the latest version and is replaced by the installed one when installed:
			// latest 2.0.0 with 1.4.0 installed shows 1.4.0.
			mPackageVersion.Caption = $"{listItem.LatestPackage.Version}";
			
			Label mPluginStatus = mHeaderGrid.FindGadget<Label>("package_status");
			if (listItem.InstalledPackage != null)
			{
				mPackageVersion.Caption = $"{listItem.InstalledPackage.Version}";
				bool bundleIsLoaded = false;
				// A bundle that cannot be found from the package name counts as not loaded, so the
				// header shows as disabled.
				if (PluginPackageInstaller.TryGetBundleFromPackageName(listItem.InstalledPackage.PackageName, out var bundleItem))
				{
					bundleIsLoaded = PluginManager.LoadedBundles.Contains(bundleItem);
				}

				if (bundleIsLoaded)
				{
					OnBundleEnabled();
				}
				else
				{
					OnBundleDisabled();
				}

				mPluginStatus.LocalisationCaption = bundleIsLoaded ? "Plugin_Enabled" : "Plugin_Disabled";
			}
			else
			{
				// Not installed: only the status label is disabled; the rest keeps the state the
				// fresh layout gives it.
				mPluginStatus.RequestDisabled = true;
			}
			
			// The previous plugin header's listener is removed before this one is added, so only
			// the item now shown is compared.
			PackageMan.OnUninstallPackage.Remove(mPluginUninstallHandler);
			// Captures listItem, so it compares against that item's InstalledPackage as it is when
			// the event fires.
			mPluginUninstallHandler = (source, package) =>
			{
				if (package == listItem.InstalledPackage)
				{
					OnBundleUninstalled();
				}
			};
			PackageMan.OnUninstallPackage.DoEveryTime(mPluginUninstallHandler);
		}
		
		/// <summary>
		/// Enabled, disabled and uninstalled states toggle the header gadgets and the description
		/// together; the disabled state greys them, and uninstalling restores them and hides the
		/// status label.
		/// </summary>
		private void OnBundleEnabled()
		{
			GUIBase packageHeader = m_window.FindGadget<Grid>("package_header_grid");

			packageHeader.FindGadget<Image>("package_icon").Deactivated = false;
			packageHeader.FindGadget<Label>("package_name").Deactivated = false;
			packageHeader.FindGadget<Label>("package_version").Deactivated = false;
			m_window.FindGadget<Label>("package_description").Deactivated = false;

			Label mPluginStatus = packageHeader.FindGadget<Label>("package_status");
			mPluginStatus.StyleName = "plugin_enabled_label";
			mPluginStatus.LocalisationCaption = "Plugin_Enabled";
			mPluginStatus.RequestDisabled = false;
		}
		
		private void OnBundleDisabled()
		{
			GUIBase packageHeader = m_window.FindGadget<Grid>("package_header_grid");

			packageHeader.FindGadget<Image>("package_icon").Deactivated = true;
			packageHeader.FindGadget<Label>("package_name").Deactivated = true;
			packageHeader.FindGadget<Label>("package_version").Deactivated = true;
			m_window.FindGadget<Label>("package_description").Deactivated = true;

			Label mPluginStatus = packageHeader.FindGadget<Label>("package_status");
			mPluginStatus.StyleName = "label";
			mPluginStatus.LocalisationCaption = "Plugin_Disabled";
			mPluginStatus.RequestDisabled = false;
		}
		
		private void OnBundleUninstalled()
		{
			GUIBase packageHeader = m_window.FindGadget<Grid>("package_header_grid");

			packageHeader.FindGadget<Image>("package_icon").Deactivated = false;
			packageHeader.FindGadget<Label>("package_name").Deactivated = false;
			packageHeader.FindGadget<Label>("package_version").Deactivated = false;
			m_window.FindGadget<Label>("package_description").Deactivated = false;
			packageHeader.FindGadget<Label>("package_status").RequestDisabled = true;

		}

		/// <summary>
		/// Asks whether to look for an older version valid for this IDE, passing the failed version
		/// and display name to the message. On yes, a background task shows the updating UI,
		/// searches newest to oldest and queues the first valid version; if none is found, the
		/// error and the UI reset are marshalled back to the main thread.
		/// </summary>
		private void OnPackageNotValidWithIde(PackageSource packageSource, PackageListItem selectedPackageItem)
		{
			PackageInfo packageToSearchFor = selectedPackageItem.LatestPackage;

			MessageDialog.ShowYesNoDialog("GMPM_Package_Not_Valid_With_IDE_Body", () =>
			{
				Task.Run(async () =>
				{
					WindowManager.DoLaterOnMainThread(ShowUpdatingPackageUI);

					PackageInfo packageToInstall = await SearchForPackageValidWithIde(packageSource, packageToSearchFor);

					if (packageToInstall != null)
					{
						PackageMan.QueuePackageUpdate(new PackageUpdateRequest(packageSource, packageToInstall.PackageName, packageToInstall.Version));
					}
					else
					{
						// Display here, so that the UI returns to what it was before
						WindowManager.DoLaterOnMainThread(() =>
						{
							MessageDialog.ShowError("GMPM_Could_Not_Find_Valid_Package", null, packageToSearchFor.DisplayName);
							StopUpdatingPackageUI(null);
						});
					}
				});
			}
			, null
			, "" // No Category
			, null
			,((object)packageToSearchFor.Version).ToString(), packageToSearchFor.DisplayName);
		}

		/// <summary>
		/// Fetches the source's version list, orders it newest first and requests package info for
		/// one version at a time until ValidIDEVersionRange passes. With versions 2.0.0, 1.1.0 and
		/// 1.0.0 where 2.0.0 is invalid, it requests 2.0.0, then 1.1.0, and returns 1.1.0 if that
		/// one is valid. Returns null when no version passes.
		/// </summary>
		private static async Task<PackageInfo> SearchForPackageValidWithIde(PackageSource packageSource, PackageInfo packageToSearchFor)
		{
			var url = packageSource.URL;
			string packageName = packageToSearchFor.PackageName.ScopedName;
			var username = packageSource.Username;
			var password = packageSource.Password;
			
			var listOfPackageVersions = await PackageMan.GetPackageVersionsFromSource(packageSource, packageToSearchFor);

			var orderedListOfPackageVersions = listOfPackageVersions.OrderDescending(SemVersion.SortOrderComparer);
			foreach (SemVersion version in orderedListOfPackageVersions)
			{
				string versionAsString = version.ToString();
				PackageInfo packageInfo = await PackageMan.PackageHandler.GetPackageInfo(url, packageName, versionAsString, username, password);
				if (packageInfo != null && packageInfo.ValidIDEVersionRange())
				{
					return packageInfo;
				}
			}

			return null;
		}

		/// <summary>
		/// Rebuilds the version combo for an item. Row 0 of the version grid, which shows the
		/// installed version, switches between ContentSize when installed and PixelSize otherwise,
		/// and the Update label follows the same choice. Returns without changes for a null item or
		/// a destroyed combo.
		/// </summary>
		private void PopulateAvailableVersions(PackageListItem item, IReadOnlyList<SemVersion> versions)
		{
			if (item == null || mPkgVersionCombo.Destroyed)
			{
				return;
			}
			
			GridLayout[] rows = mVersionGrid.GridRowLayout;
			
			// Show the installed version if the package is already installed (uninstall button based on the package - see OnPackageVersionSelected)
			if (item.InstalledPackage != null)
			{
				rows[0] = new GridLayout(0, eGridLayoutMode.ContentSize);
				
				// The "(Bundled)" marker is added when the effective install's path is a bundled
				// copy's path.
				bool isBundledPackage = PackageMan.BundledPackages.Any(bundled => bundled.Path == item.InstalledPackage.Path);
				string str = $"{item.InstalledPackage.Version}";
				if (isBundledPackage)
				{
					str += " (Bundled)";
				}
				
				mPkgInstalledVersion.Text = str;
				mPkgUpdateBtn.LocalisedLabel = "PackageMan_Update";
			}
			else
			{
				rows[0] = new GridLayout(0, eGridLayoutMode.PixelSize);
				mPkgUpdateBtn.LocalisedLabel = "PackageMan_Install";
			}

			mVersionGrid.GridRowLayout = rows;
			mPkgVersionCombo.RemoveAllItems(false);

			InstalledPackage installedBundle = PackageMan.BundledPackages.FirstOrDefault(bundled => bundled.PackageName == item.LatestPackage.PackageName);
			
			// Make the installed version the first selection in the list
			List<SemVersion> versionsFinal;
			if (installedBundle == null)
			{
				versionsFinal = new List<SemVersion>(versions);
			}
			else
			{
				versionsFinal = new List<SemVersion>();
				versionsFinal.Add(installedBundle.Version);
				foreach (SemVersion version in versions)
				{
					if (version != installedBundle.Version)
					{
						versionsFinal.Add(version);
					}
				}
			}
			
			// Populate each package version into the combo box
			bool hasSelectedPackageVersionInList = false;
			// Lists versions newest first and stops after the bundled entry, so older versions are
			// left out. With versions 1.0, 1.1, 1.2, 1.3 and bundled 1.1, the combo shows 1.3, 1.2
			// and "1.1 (Bundled)".
			foreach (SemVersion version in versionsFinal.OrderDescending(SemVersion.SortOrderComparer))
			{
				bool isBundled = installedBundle?.Version == version;
				Label versionLabel = new Label(version + (isBundled ? " (Bundled)" : ""));
				versionLabel.Tag = version;
				mPkgVersionCombo.AddItem(versionLabel);

				if (version == item.LatestPackage.Version)
				{
					hasSelectedPackageVersionInList = true;
				}
				
				// Once we have listed the bundled item, we know it's the top version in use and there are no other versions newer than this
				if (isBundled)
				{
					break;
				}
			}

			// If the selected package version doesn't match any the available ones, add it via the last choice
			if (!hasSelectedPackageVersionInList)
			{
				// When the latest version is not listed, it is appended greyed with "(outdated)"
				// and no Tag if it is older than the bundled version; otherwise it is inserted at
				// the top with its Tag. With bundled 1.5 and latest 1.2, the loop stopped at 1.5,
				// so "1.2 (outdated)" is appended.
				bool selectedPackageIsAnOlderVersion = installedBundle != null && SemVersion.ComparePrecedence(item.LatestPackage.Version, installedBundle.Version) < 0;
				// For some reason you can't deactivate an item from a combo that is in it's popup state...
				var label = new Label(item.LatestPackage.Version + (selectedPackageIsAnOlderVersion ? " (outdated)" : ""));
				label.Deactivated = selectedPackageIsAnOlderVersion;
				
				// Add the item in the correct way so we don't immediately trigger the OnItemSelected event
				if(selectedPackageIsAnOlderVersion)
				{
					mPkgVersionCombo.AddItem(label);
				}
				else
				{
					label.Tag = item.LatestPackage.Version;
					mPkgVersionCombo.SelectionListBox.AddListItem(label, 0);
				}
			}

			// The top entry, either the highest listed version or the inserted latest one, becomes
			// the selection.
			mPkgVersionCombo.SelectionListBox.SelectFirstItem();
		}

		/// <summary>
		/// Builds the window from its layout, keeps references to the gadgets, creates the package
		/// listbox in code, registers the window and its destroy handler, and prepares two spinners
		/// from the same layout that are not parented until shown. Returns without setting m_window
		/// if the layout's first gadget is not a Window.
		/// </summary>
		private void CreateWindow()
		{
			// Create package manager window
			List<IGadget> layout = m_ide.WindowManager.CreateLayout("PackageManagerWindowV2");
			Window window = layout[0] as Window;
			
			if (window == null)
			{
				return;
			}

			// Find references
			mSearchBar = window.FindGadget<SearchBar>("search_bar");
			mSourceCombo = window.FindGadget<ComboBox>("source_combo");
			mBtnEditSources = window.FindGadget<Button>("btn_add_source");
			
			mPackageListCell = window.FindGadget("package_list_cell");
			mPackagesListbox = new PackagesListbox();
			mPackagesListbox.LayoutID = new LayoutID("packages_list_box");
			mPackageListCell.AddChildGadget(mPackagesListbox);
			
			mPkgDetailsPanel = window.FindGadget("package_details_panel");
			mPkgDescription = window.FindGadget<Label>("package_description");
			mVersionGrid = window.FindGadget<Grid>("version_grid");
			mPkgInstalledVersion = window.FindGadget<TextBox>("pkg_version_installed");
			mPkgInstalledVersion.ReadOnly = true;
			mPkgUninstallBtn = window.FindGadget<Button>("btn_uninstall");
			mPkgVersionCombo = window.FindGadget<ComboBox>("package_version_combo");
			mPkgUpdateBtn = window.FindGadget<Button>("btn_addupdate");
			
			// Callbacks
			mBtnEditSources.OnButtonClick.DoEveryTime(OpenEditSourcesDialog);
			
			// Window setup
			m_window = window;
			m_ide.WindowManager.AddWindow(m_window, false, false);
			m_ide.WindowManager.SetFocus(m_window, true, false, false);
			// Clearing the static field here lets the next Initialise build a new window instead
			// of refocusing a destroyed one.
			m_window.OnDestroyed.DoEveryTime(_g =>
			{
				m_window = null;
				PluginManager.ResourceEditorManager.DeactivateModule(GetType(), this);
			});
			
			// Create spinners
			layout = m_ide.WindowManager.CreateLayout("PkgMan_ProgressSpinner");
			mLoadingSpinner = layout[0] as GUIBase;
			
			layout = m_ide.WindowManager.CreateLayout("PkgMan_ProgressSpinner");
			mUpdatingSpinner = layout[0] as GUIBase;
			mUpdatingSpinner.ContentColour = new Colour(0x60000000);
			mUpdatingSpinner.Left = GUIMeasurement.NativePixels(0);
			mUpdatingSpinner.Bottom = GUIMeasurement.NativePixels(0);
			mUpdatingSpinner.FindGadget<Label>("label").LocalisationCaption = "PackageMan_Updating";
		}
		
		private void OpenEditSourcesDialog()
		{
			// Destroying the previous dialog runs its OnDestroyed handler, which nulls the field
			// before the new dialog is assigned.
			mSourcesDialog?.Destroy();
			
			mSourcesDialog = new EditSourcesDialog();
			
			m_ide.WindowManager.AddWindow(mSourcesDialog, false, false);
			m_ide.WindowManager.SetFocus(mSourcesDialog, true, false, false);
			mSourcesDialog.OnDestroyed.DoEveryTime(_g => { mSourcesDialog = null; });
		}
		
		/// <summary>
		/// Destroying the window also deactivates the module through the window's OnDestroyed
		/// handler.
		/// </summary>
		[PluginFunction("close_yy_package_manager", "close_project_layout", "Close the package manager")]
		public void OnProjectClosing()
		{
			m_window?.Destroy();
		}

		/// <summary>
		/// Reads the saved source name, applies the saved geometry only when the "Window" child
		/// loads, and restores the dock state. GetAttribute returns an empty string for a missing
		/// attribute, which SelectSourceByName treats as no match, so the default source is used.
		/// </summary>
		private string LoadProjectLayout(XmlNode _xmlNode)
		{
			string sourceName = (_xmlNode as XmlElement)?.GetAttribute("source");
			
			WindowInfo windowInfo = new WindowInfo("Window");
			XmlNode winInfoNode = windowInfo.LoadLayout(_xmlNode.SelectSingleNode("Window"));
			
			if (winInfoNode != null)
			{
				m_window.Left = windowInfo.left;
				m_window.Top = windowInfo.top;
				m_window.Width = windowInfo.width;
				m_window.Height = windowInfo.height;
			}
			
			m_ide.RestoreDockState(m_window);

			return sourceName;
		}

		/// <summary>
		/// Called when saving project layout so the dock and position of this window is stored
		/// </summary>
		/// <param name="_xmlDoc">This is the xml doc that's being used to save the project layout</param>
		/// <param name="_layoutNode">This is the node that this plugin should use to save its layout data</param>
		private void SaveProjectLayout(XmlDocument _xmlDoc, XmlElement _layoutNode)
		{
			// The source attribute is written only when a source is selected, alongside the window
			// geometry that LoadProjectLayout reads back.
			XmlElement pmNode = _xmlDoc.CreateElement("PackageManager");

			string selectedSource = mCurrentSource?.Name;
			
			if(!string.IsNullOrEmpty(selectedSource))
			{
				pmNode.SetAttribute("source", selectedSource);
			}
			
			WindowInfo windowInfo = new WindowInfo(m_window, "Window");
			windowInfo.SaveLayout(_xmlDoc, pmNode);
			
			_layoutNode.AppendChild(pmNode);
		}
		
		// Implement IDisposable.
		// Do not make this method virtual.
		// A derived class should not be able to override this method.
		public void Dispose()
		{
			Dispose(true);

			// This object will be cleaned up by the Dispose method.
			// Therefore, you should call GC.SupressFinalize to
			// take this object off the finalization queue 
			// and prevent finalization code for this object
			// from executing a second time.
			GC.SuppressFinalize(this);
		}

		/// <summary>
		/// Calls Dispose(false), which does nothing past the guard because all cleanup sits in the
		/// managed branch.
		/// </summary>
		~PackageManagerModule()
		{
			Dispose(false);
		}

		// Implementation of Dispose pattern. 
		private void Dispose(bool _alsoManaged)
		{
			// Removes every PackageMan and preferences handler that Initialise and
			// UpdatePluginHeader register, clears the icon cache and destroys the sources dialog
			// and both spinners; the window itself is left alone.
			if (m_disposed)
			{
				return;
			}

			if (_alsoManaged)
			{
				m_disposed = true;
				
				PackageMan.OnPackageSourcesUpdated.Remove(OnPackageSourcesUpdated);
				PackageMan.OnPackagesUpdated.Remove(OnAvailablePackagesUpdated);
				PackageMan.OnPackageVersionsUpdated.Remove(OnAvailablePackageVersionsUpdated);
				PackageMan.OnPackageBeginUpdate.Remove(OnPackageBeginUpdating);
				PackageMan.OnPackageCompleteUpdate.Remove(OnPackageUpdated);
				PackageMan.OnUninstallPackage.Remove(OnPackageUninstalled);
				PackageMan.OnUninstallPackage.Remove(mPluginUninstallHandler);
				PreferencesManager.OnChange.Remove(OnPrefsChange);
				
				PackageMan.ClearIconCache();
				
				mSourcesDialog?.Destroy();

				mLoadingSpinner?.Destroy();
				mUpdatingSpinner?.Destroy();
			}
		}
	}
}
