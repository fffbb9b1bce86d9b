/*
 * Drives the package manager window. It builds the window from a named layout and lists the
 * packages of one selected package source, so the user can install, update, validate or uninstall
 * a chosen version. Choosing a source runs SelectSource, which fills the list from PackageMan's
 * cache, or shows a loading spinner while a background refresh runs. Choosing a package fills the
 * details panel and the version combo. PackageMan events and preference changes call handlers that
 * keep the list, version combo, buttons and spinners current; Dispose removes those subscriptions.
 * Most handlers read the shared mCurrentSource and mCurrentPackageItem, and a nested dialog edits
 * copies of the sources and applies them in one call.
 */
using CorePlugins.Attributes;
using DependencyResolver;
using Semver;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Xml;
using SolbeTec.Core.Utils;
using SolbeTec.Core.Utils.Preferences;
using SolbeTec.GUI;
using SolbeTec.GUI.Gadgets;
using SolbeTec.GUI.Layout;
using SolbeTec.GUI.Styles;
using SolbeTec.KeyboardShortcuts;
using SolbeTec.Packages;
using SolbeTec.Plugins.PackageManager;
using static SolbeTec.User.UserPrefs;

namespace SolbeTec.Plugins.PackageManagerUI;

/// <summary>
/// Each Initialise call gets its own instance, but only the instance that creates the window stays
/// active. A later instance focuses the static window, passes on its parameters and deactivates
/// itself.
/// </summary>
[Module("Package Manager UI", "")]
public class PackageManagerModule : IProvideIDE, IDisposable, IShortcutContext
{
    private ModulePackage m_ide = null;
    /// <summary>
    /// Static so every instance of the module sees the same open window. CreateWindow sets it and
    /// the window's OnDestroyed handler clears it. Initialise checks it to choose between opening a
    /// new window and refocusing the existing one.
    /// </summary>
    private static Window m_window = null;
    private SearchBar mSearchBar;
    private ComboBox mSourceCombo;
    private Button mBtnEditSources;
    private GUIBase mPkgDetailsPanel;
    private Label mPkgDescription;
    private Grid mVersionGrid;
    private TextBox mPkgInstalledVersion;
    private Button mPkgUninstallBtn;
    private ComboBox mPkgVersionCombo;
    private Button mPkgUpdateBtn;
    private Button mPkgValidateBtn;
    private GUIBase mPackageListCell;
    private PackagesListbox mPackagesListbox;
    /// <summary>
    /// Built from the same spinner layout as mUpdatingSpinner but a separate instance. It is placed
    /// only inside the package list cell while a source's packages are still loading.
    /// </summary>
    private GUIBase mLoadingSpinner;
    /// <summary>
    /// Shown over the whole client panel while installs, updates, validations or uninstalls are
    /// running, independent of the loading spinner.
    /// </summary>
    private GUIBase mUpdatingSpinner;
    /// <summary>
    /// The source whose packages are listed. Only SelectSource assigns it, and the update handlers
    /// compare request and result sources with it by reference.
    /// </summary>
    private PackageSource mCurrentSource;
    /// <summary>
    /// Null whenever no package is selected. In that state the details panel is disabled and
    /// version or update handlers that need it return early.
    /// </summary>
    private PackageListItem mCurrentPackageItem;
    /// <summary>
    /// Remembered by UpdatePluginHeader so that OnPluginHeaderPackageUninstalled can tell whether
    /// an uninstall concerns the plugin currently shown in the header.
    /// </summary>
    private PackageListItem mPluginHeaderItem;
    /// <summary>
    /// At most one sources dialog exists at a time. OpenEditSourcesDialog destroys any previous
    /// one, and the dialog's OnDestroyed handler sets this back to null.
    /// </summary>
    private Window mSourcesDialog;

    public ModulePackage Package => m_ide;

    public static void PluginInitialised()
    {
    }
    public static void Unload()
    {
    }
    /// <summary>
    /// Edits a working list of copies of PackageMan.PackageSources. Each field's input handler
    /// writes straight into the selected copy, and nothing reaches PackageMan until Apply passes
    /// the whole list to UpdateSources. Cancel only destroys the dialog, so every edit, addition
    /// and deletion is discarded.
    /// </summary>
    private class EditSourcesDialog : Window
    {
        private ListBox mSourcesListbox;
        private Button mButtonAdd, mButtonDelete;
        private TextBox mTextName, mTextURL, mTextURLSearchPath, mTextScopes, mTextUsername, mTextPassword, mTextInstallSubdir;
        private CheckBox mForceVisible;
        private Button mButtonApply, mButtonCancel;

        /// <summary>
        /// The copy whose values are shown in the text fields. While it is null every field handler
        /// ignores input, so typing into cleared fields changes nothing.
        /// </summary>
        private PackageSource mSelectedSource;
        /// <summary>
        /// Working copies rather than the live sources, which is what lets Cancel discard edits
        /// without touching PackageMan.
        /// </summary>
        private List<PackageSource> mSources;

        public EditSourcesDialog() : base(eWindowFlags.CLOSE_BOX)
        {
            StyleName = "pman_sources_window";

            // Builds the dialog layout, keeps only its "root_panel" gadget and re-parents it into
            // this window. All other gadgets are then looked up under that panel.
            GUIBase root = ((LayoutManager.CreateLayout("PkgMan_SourcesDialog")[0]) as Window).FindGadget("root_panel");
            AddChildGadget(root, true);
            Width = GUIMeasurement.DpiPixels(800);
            Height = GUIMeasurement.DpiPixels(700);

            mSourcesListbox = root.FindGadget<ListBox>("sources_listbox");

            mButtonAdd = root.FindGadget<Button>("button_add");
            mButtonDelete = root.FindGadget<Button>("button_delete");

            mTextName = root.FindGadget<TextBox>("name");
            // The name and the install subdirectory both reject characters that are invalid in
            // file names.
            mTextName.InvalidChars = new string(FileAPIPath.GetInvalidFileNameChars());
            mTextURL = root.FindGadget<TextBox>("url");
            mTextURLSearchPath = root.FindGadget<TextBox>("urlSearchPath");
            mTextScopes = root.FindGadget<TextBox>("scopes");
            mTextUsername = root.FindGadget<TextBox>("username");
            mTextPassword = root.FindGadget<TextBox>("password");
            var showPassword = FindGadget<CheckBox>("show_password");
            // The password is obscured unless "show_password" is ticked. This is set once here and
            // again on every change of the checkbox.
            mTextPassword.ObscureText = !showPassword.Checked;
            showPassword.OnUpdated.DoEveryTime(value =>
            {
                mTextPassword.ObscureText = !showPassword.Checked;
            });
            mTextInstallSubdir = root.FindGadget<TextBox>("install_subdir");
            mTextInstallSubdir.InvalidChars = new string(FileAPIPath.GetInvalidFileNameChars());
            mForceVisible = root.FindGadget<CheckBox>("force_visible");

            mButtonApply = root.FindGadget<Button>("btn_apply");
            mButtonCancel = root.FindGadget<Button>("btn_cancel");


            // A rename is applied only when no source in the working list already has that name,
            // ignoring case. The check includes the selected source itself. For example, retyping
            // "Main" as "main" matches the existing "Main" and is dropped. Empty input is dropped
            // too. The list label is not touched here.
            mTextName.OnInputComplete.DoEveryTime(_str => {
                if (mSelectedSource != null && !string.IsNullOrEmpty(_str))
                {
                    PackageSource existingSource = mSources.FirstOrDefault(_s => _s.Name.Equals(_str, StringComparison.OrdinalIgnoreCase));
                    if (existingSource == null)
                    {
                        mSelectedSource.Name = _str;
                    }
                }
            });

            // An empty URL is ignored and the previous URL is kept. The search path, scopes,
            // username and password handlers below accept empty strings.
            mTextURL.OnInputComplete.DoEveryTime(_str => {
                if (mSelectedSource != null && !string.IsNullOrEmpty(_str))
                {
                    mSelectedSource.URL = _str;
                }
            });

            mTextURLSearchPath.OnInputComplete.DoEveryTime(_str => {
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

            // As with the URL, an empty install subdirectory is ignored rather than stored.
            mTextInstallSubdir.OnInputComplete.DoEveryTime(_str =>
            {
                if (mSelectedSource != null && !string.IsNullOrEmpty(_str))
                {
                    mSelectedSource.InstallSubdirectory = _str;
                }
            });

            mForceVisible.OnUpdated.DoEveryTime(_checked=> {
                if (mSelectedSource != null)
                {
                    mSelectedSource.ForceAllPackagesVisible = _checked;
                }
            });

            // Copy() each source so that edits made in the dialog stay off the live sources until
            // Apply.
            mSources = PackageMan.PackageSources.Select(_ps => _ps.Copy()).ToList();

            // Each list label carries its source in Tag. The selection and delete handlers read
            // the source back from the Tag rather than by index.
            foreach(PackageSource source in mSources)
            {
                Label itemLabel = new Label(source.Name);
                itemLabel.Tag = source;
                mSourcesListbox.AddListItem(itemLabel);
            }

            // A selection whose gadget carries no PackageSource tag, including a null gadget,
            // clears and deactivates the fields through SelectSource(null).
            mSourcesListbox.OnGadgetSelected.DoEveryTime((_g, index) => {
                PackageSource selectedSource = _g?.Tag as PackageSource;
                SelectSource(selectedSource);
            });
            mButtonAdd.OnButtonClick.DoEveryTime(AddNewSource);
            // Delete ignores default sources. It then selects the item just above the removed one.
            // Deleting index 2 selects index 1, while deleting index 0 gives -1. In that case the
            // fields are cleared and nothing is selected, even if other sources remain.
            mButtonDelete.OnButtonClick.DoEveryTime(()=> {
                var gadget = mSourcesListbox.GadgetSelections.FirstOrDefault();
                PackageSource selectedSource = gadget?.Tag as PackageSource;
                if (selectedSource == null || selectedSource.IsDefault) return;
                int index = mSourcesListbox.Items.IndexOf(gadget) - 1;
                mSourcesListbox.RemoveListItem(gadget);
                mSources.Remove(selectedSource);
                if (index >= 0 && index < mSourcesListbox.Items.Count)
                {
                    mSourcesListbox.SelectListItem(index);
                }
                else
                {
                    SelectSource(null);
                }
            });

            mButtonCancel.OnButtonClick.DoEveryTime(()=>Destroy());

            mButtonApply.OnButtonClick.DoEveryTime(ApplyChanges);

            // The first source is selected at start; with no sources the fields start cleared and
            // deactivated.
            if (mSourcesListbox.Items.Any())
            {
                mSourcesListbox.SelectFirstItem();
            }
            else
            {
                SelectSource(null);
            }
        }

        /// <summary>
        /// Copies every field of the source into the editors. Default sources cannot be deleted,
        /// and their name and install subdirectory are read-only, though their other fields stay
        /// editable.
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
                // Only the name, URL, scopes and password boxes are activated or deactivated with
                // the selection; the search path, username and install subdirectory boxes are left
                // active.
                mTextName.Deactivated = mTextURL.Deactivated = mTextScopes.Deactivated = mTextPassword.Deactivated = false;
                mButtonDelete.Deactivated = source.IsDefault;
                mTextName.ReadOnly = source.IsDefault;
                mTextInstallSubdir.ReadOnly = source.IsDefault;
            }
            else
            {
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
        /// Adds a source with a unique name and the remote URL and search path taken from machine
        /// preferences, then selects it so its fields can be edited at once.
        /// </summary>
        private void AddNewSource()
        {
            string newName = "PackageSource";
            string name = newName;
            int nameSuffix = 0;

            // Tries "PackageSource", then "PackageSource1", "PackageSource2" and so on, ignoring
            // case. If "PackageSource" and "packagesource1" exist, both are skipped and
            // "PackageSource2" is used.
            while (mSources.Find(_s => _s.Name.Equals(name, StringComparison.OrdinalIgnoreCase)) != null)
            {
                name = newName + (++nameSuffix);
            }

            string remote = PreferencesManager.Get<string>("machine.PackageMan.packagesRemote", false);
            string searchPath = PreferencesManager.Get<string>("machine.PackageMan.packagesRemoteSearchPath", false);
            PackageSource source = new PackageSource(name, remote, "", "Release");
            source.URLSearchPath = searchPath;

            mSources.Add(source);

            Label itemLabel = new Label(source.Name);
            itemLabel.Tag = source;
            mSourcesListbox.AddListItem(itemLabel);
            // The list selection is set by tag and SelectSource is also called directly, so the
            // text fields show the new source whatever the list's selection event does.
            mSourcesListbox.SelectByTag(new[] { source });
            SelectSource(source);
        }

        /// <summary>
        /// Hands the whole edited list over in one call, so additions, deletions and field edits
        /// are applied together, then closes the dialog.
        /// </summary>
        private void ApplyChanges()
        {
            PackageMan.UpdateSources(mSources);

            // shut the dialog.
            Close(eWindowCloseReason.Code);
        }
    }

    /// <summary>
    /// Handles three cases. With no parameters or no package handler, it deactivates at once. With
    /// a window already open, it forwards a source name and a package name to that window and
    /// deactivates. Otherwise it creates the window, restores or reads the initial source and
    /// package, and subscribes every handler.
    /// </summary>
    public void Initialise(ModulePackage _ide)
    {
        m_ide = _ide;
        object[] prms = _ide.Params;

        // Without parameters or a package handler no window is created and this module instance is
        // deactivated immediately.
        if (prms == null || PackageMan.PackageHandler == null)
        {
            PluginManager.ResourceEditorManager.DeactivateModule(GetType(), this); // Close the PackageManagerModule
            return;
        }

        if (m_window != null)
        {
            // Already open. Focus, return.
            _ide.WindowManager.SetFocus(m_window);

            // if we have a parameter, Set one of the combo boxes

            if (prms.Count() >= 1)
            {
                // The first parameter names a source by its combo caption. The index counts items
                // up to the first caption that matches. Every combo item is cast to Label during
                // the loop.
                if ((prms[0] is string source) && !string.IsNullOrWhiteSpace(source))
                {
                    int index = 0;

                    var sourceCombo = m_window.FindGadget<ComboBox>("source_combo", true);
                    // Reads the caption of the current selection so the same source is not
                    // selected again, which would reload its package list.
                    var selectedSource = sourceCombo.SelectionListBox.Items[sourceCombo.GetSelectedItemIndex()];
                    string selsource = (selectedSource as Label)?.Caption;

                    if (source !=  selsource) // only if we click on a different source
                    {
                        foreach (Label caption in (sourceCombo.SelectionListBox.Items))
                        {
                            if (source == caption.Caption)
                            {
                                break;
                            }
                            index += 1;
                        }

                        sourceCombo.SelectionListBox.SelectListItem(index);
                    }
                }
            }

            // if we have a 2nd parameter, Set one of the package
            if (prms.Count() >= 2)
            {
                if ((prms[1] is string package) && !string.IsNullOrWhiteSpace(package))
                {
                    // Runs on the main thread and rebinds this instance's fields to gadgets of the
                    // existing window. The package lookup is deferred once more, so a source
                    // change made above has a pass to be processed before the list is searched.
                    WindowManager.DoLaterOnMainThread(() =>{
                        mSearchBar = m_window.FindGadget<SearchBar>("search_bar", true);
                        mPackageListCell = m_window.FindGadget("package_list_cell");
                        mPackagesListbox = (mPackageListCell).FindGadget<PackagesListbox>("packages_list_box");
                        WindowManager.DoLaterOnMainThread(() =>
                        {
                            // Matches by display name; if no item matches, FirstOrDefault yields
                            // null and that is what is passed to SelectItem.
                            var pkgitem = mPackagesListbox.SourceList.FirstOrDefault(item => item.LatestPackage.DisplayName == package);
                            mPackagesListbox.SelectItem(pkgitem);
                        });

                    });
                }
            }
            // This instance only forwarded its parameters. It deactivates itself, and the instance
            // that created the window keeps handling it.
            PluginManager.ResourceEditorManager.DeactivateModule(GetType(), this); // Close the PackageManagerModule
            return;
        }

        CreateWindow();

        // Registers the window so project layout saving calls SaveProjectLayout under the
        // "open_package_manager" key.
        ProjectLayout.RegisterForSave(m_window, this, SaveProjectLayout, "open_package_manager");
        // The first parameter is either a saved layout node, giving geometry and a source name, or
        // a source name string followed by an optional package display name.
        XmlNode node = prms.FirstOrDefault() as XmlNode;
        string prmSource = null;
        string prmPackage = null;
        if (node != null)
        {
            prmSource = LoadProjectLayout(node);
        }
        else
        {
            prmSource = prms.Count() > 0 ? prms[0] as string : null;
            prmPackage = prms.Count() > 1 ? prms[1] as string : null;
        }

        // The details panel stays disabled until OnPackageSelected receives a non-null package.
        mPkgDetailsPanel.RequestDisabled = true;

        PopulateSourcesCombo();

        // Shows whatever is cached for the chosen source at once and refreshes that source's cache
        // on a worker thread. The refreshed list arrives through OnAvailablePackagesUpdated.
        mSourceCombo.OnSelectionChange.DoEveryTime((_g) => {
            PackageSource psource = _g.Tag as PackageSource;

            if (psource != null)
            {
                SelectSource(psource);
                Task.Run(() => PackageMan.UpdateAvailablePackagesCacheFromSource(psource));
            }
        });

        mSearchBar.OnSearchTextUpdated.DoEveryTime((_searchText) => {
            mPackagesListbox.SearchText = _searchText;
        });

        // Only the first selected package drives the details panel; an empty selection passes
        // null, which clears it.
        mPackagesListbox.OnSelectionChanged += (List<PackageListItem> packages) =>
        {
            OnPackageSelected(packages.FirstOrDefault());
        };

        // Every PackageMan and preference subscription made here is removed again in Dispose.
        PackageMan.OnPackagesUpdated.DoEveryTime(OnAvailablePackagesUpdated);
        PackageMan.OnPackageVersionsUpdated.DoEveryTime(OnAvailablePackageVersionsUpdated);
        PackageMan.OnPackageBeginUpdate.DoEveryTime(OnPackageBeginUpdating);
        PackageMan.OnPackageCompleteUpdate.DoEveryTime(OnPackageUpdated);

        mPkgVersionCombo.OnSelectionChange.DoEveryTime(_g =>
        {
            if (_g?.Tag is SemVersion version && mCurrentPackageItem != null)
            {
                OnPackageVersionSelected(version);
            }
        });

        mPkgValidateBtn.OnButtonClick.DoEveryTime(OnPackageValidateButtonClicked);

        mPkgUpdateBtn.OnButtonClick.DoEveryTime(OnPackageUpdateButtonClicked);
        mPkgUninstallBtn.OnButtonClick.DoEveryTime(OnPackageUninstallButtonClicked);

        PackageMan.OnUninstallPackage.DoEveryTime(OnPackageUninstalled);
        PackageMan.OnUninstallQueued.DoEveryTime(OnUninstallQueued);
        PackageMan.OnUninstallComplete.DoEveryTime(OnUninstallComplete);
        PackageMan.OnUninstallOperationsComplete.DoEveryTime(OnUninstallOperationsComplete);
        // A second handler on OnUninstallPackage. It is subscribed after OnPackageUninstalled, and
        // only restores the plugin header when the uninstalled package is the one it shows.
        PackageMan.OnUninstallPackage.DoEveryTime(OnPluginHeaderPackageUninstalled);

        PackageMan.OnPackageSourcesUpdated.DoEveryTime(OnPackageSourcesUpdated);

        // Preference change events
        PreferencesManager.OnChange.DoEveryTime(OnPrefsChange);

        // Runs after the combo's selection handler is attached, so the chosen source goes through
        // SelectSource and starts a background cache refresh.
        TrySelectInitialPackageSourceByName(prmSource);

        if (!string.IsNullOrWhiteSpace(prmPackage))
        {
            // The package lookup runs two main-thread passes later, giving the list a chance to
            // fill for the source chosen above. It only finds the package if the list holds an
            // item with that display name by then.
            WindowManager.DoLaterOnMainThread(() => {
                WindowManager.DoLaterOnMainThread(() => {
                    PackageListItem packageitem = mPackagesListbox.SourceList.FirstOrDefault(item => item.LatestPackage.DisplayName == prmPackage);
                    mPackagesListbox.SelectItem(packageitem);
                });
            });
        }

        // If PackageMan is already updating when the window opens, the spinner is shown at once.
        // OnPackageUpdated hides it when no update is left.
        if (PackageMan.IsUpdating)
        {
            ShowUpdatingSpinner(true);
        }
    }

    /// <summary>
    /// Tries three sources in turn: the name passed in or restored from the layout, the
    /// "machine.PackageMan.DefaultSource" preference, and finally the first combo item.
    /// </summary>
    private void TrySelectInitialPackageSourceByName(string name)
    {
        // Try to set source to last-saved source, if there is one
        if (SelectSourceByName( name))
        {
            return;
        }

        // Fall back to source from preferences if given
        var source = PreferencesManager.GetSetting<string>("machine.PackageMan.DefaultSource");
        if (SelectSourceByName(source))
        {
            return;
        }

        // Fall back to first source in the list
        mSourceCombo.SelectionListBox.SelectFirstItem();
    }

    /// <summary>
    /// Compares captions exactly and case-sensitively, selecting the first match. A null or empty
    /// name returns false without looking.
    /// </summary>
    private bool SelectSourceByName(string name)
    {
        // _name_ could be the caption of an existing source
        if (string.IsNullOrEmpty(name))
        {
            return false;
        }

        for (var i = 0; i < mSourceCombo.SelectionListBox.Items.Count; ++i)
        {
            var item = mSourceCombo.SelectionListBox.Items[i];
            if (item is Label label && name == label.Caption)
            {
                mSourceCombo.SelectionListBox.SelectListItem(i);
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// A null selection clears the current item and disables the panel. Otherwise it draws the
    /// plugin or package header and the description, then fills the version combo from cached
    /// versions. A background refresh of that package's versions is then started;
    /// OnAvailablePackageVersionsUpdated repopulates the combo when PackageMan reports new
    /// versions.
    /// </summary>
    private void OnPackageSelected(PackageListItem selectedPackageItem)
    {
        if (selectedPackageItem == null)
        {
            mCurrentPackageItem = null;
            mPkgDetailsPanel.RequestDisabled = true;
            return;
        }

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

        // For example, a package with scope "acme" and description "Tools" is shown as "scope:
        // acme", a blank line, then "Tools".
        mPkgDescription.Caption = "scope: " + selectedPackageItem.LatestPackage.PackageName.Scope + "\n\n" + selectedPackageItem.LatestPackage.Description;

        var cachedVersions = PackageMan.GetCachedPackageVersionsFromSource(mCurrentSource, selectedPackageItem.LatestPackage);
        PopulateAvailableVersions(selectedPackageItem, cachedVersions);

        // The refresh captures the selected item and current source now, so a later selection does
        // not change which package is refreshed.
        Task.Run(() => PackageMan.UpdateAvailableVersionsCacheFromSource(mCurrentSource, selectedPackageItem.LatestPackage));
    }

    /// <summary>
    /// Sets the button labels and states for the version chosen in the combo. isBundledVersion is
    /// true when the installed copy lives at the bundled package's path.
    /// </summary>
    private void OnPackageVersionSelected(SemVersion selectedVersion)
    {
        var installedPackage = mCurrentPackageItem.InstalledPackage;
        var bundledPackage = PackageMan.BundledPackages.FirstOrDefault(bundled => bundled.PackageName == mCurrentPackageItem.LatestPackage.PackageName);
        var isBundledVersion = (installedPackage?.Path == bundledPackage?.Path);

        // Choosing the bundled version hides uninstall and widens validate to the full row. Update
        // then shows "in use" (deactivated) when the installed copy is the bundled one, or "use
        // bundled" otherwise.
        if (selectedVersion == bundledPackage?.Version)
        {
            // no actions on versions not available from the connected source
            mPkgUninstallBtn.RequestDisabled = true;
            mPkgValidateBtn.Width = GUIMeasurement.Percentage(100);

            if(isBundledVersion)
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
            // Uninstall is enabled only when an installed copy exists and it is not the bundled
            // one. The validate button shrinks to share the row.
            bool isNotBundled = (installedPackage != null && installedPackage.Path != bundledPackage?.Path);
            mPkgUninstallBtn.LocalisedLabel = "PackageMan_Uninstall";
            mPkgUninstallBtn.RequestDisabled = false;
            mPkgUninstallBtn.Deactivated = !isNotBundled;

            mPkgValidateBtn.Width = GUIMeasurement.Percentage(48);
            mPkgUpdateBtn.LocalisedLabel = installedPackage == null ? "PackageMan_Install" : "PackageMan_Update";
            // no actions on currently installed version
            mPkgUpdateBtn.Deactivated = installedPackage?.Version == selectedVersion;
        }

        // Applied last, so an in-progress or queued request for this source and package
        // deactivates the update button whatever version is chosen.
        if (PackageMan.UpdatingPackageRequest != null && CurrentPackageEqualsUpdateRequest(PackageMan.UpdatingPackageRequest))
        {
            // action on currently updating version
            mPkgUpdateBtn.Deactivated = true;
            mPkgUpdateBtn.LocalisedLabel = "PackageMan_Updating";
        }
        else if (PackageMan.GetPackageUpdateRequests().Any(CurrentPackageEqualsUpdateRequest))
        {
            // action on a currently queued version
            mPkgUpdateBtn.Deactivated = true;
            mPkgUpdateBtn.LocalisedLabel = "PackageMan_UpdateQueued";
        }
    }

    // handle the button click events for the valid packages
    private void OnPackageValidateButtonClicked()
    {
        // Runs ValidatePackage on a worker thread. On success the UI is restored and a message
        // shown. On failure a yes/no dialog offers to reinstall the version selected in the combo:
        // yes queues an update and leaves the UI in its updating state, no restores it.
        if (mCurrentPackageItem.InstalledPackage == null) return;

        ShowUpdatingPackageUI();

        Task.Run(() =>
        {
            // mCurrentPackageItem is read when the task runs, so a selection change in between
            // decides which installed package is validated.
            var validity = PackageMan.ValidatePackage(mCurrentPackageItem.InstalledPackage);
            if (validity)
            {
                WindowManager.DoLaterOnMainThread(() =>
                {
                    ShowUpdatingSpinner(false);
                    StopUpdatingPackageUI(mCurrentPackageItem);
                    MessageDialog.ShowSuccess("PackageMan_Title", "PackageMan_ValidatedPackage_Message",
                        new string[] { mCurrentPackageItem.InstalledPackage.PackageName.UnscopedName }, true);
                });
            }
            else
            {
                WindowManager.DoLaterOnMainThread(
                    () =>
                    {
                        MessageDialog.ShowYesNoDialog(
                            "PackageMan_InvalidPackage",
                            () => // Yes
                            {
                                // On Yes the version, package and source are read when the dialog
                                // is answered, not when validation started.
                                var selectedVersionGadget = mPkgVersionCombo.SelectionListBox.GadgetSelections
                                    .FirstOrDefault();
                                var selectedVersion = selectedVersionGadget?.Tag as SemVersion;

                                var selpackage = mCurrentPackageItem;
                                var selSource = mCurrentSource;
                                if (selectedVersion == null || selpackage == null)
                                {
                                    ShowUpdatingSpinner(false);
                                    StopUpdatingPackageUI(mCurrentPackageItem);
                                    return;
                                }
                                // The UI stays deactivated and the spinner shown until
                                // OnPackageUpdated reports the queued request's result.
                                PackageMan.QueuePackageUpdate(new PackageUpdateRequest(selSource,
                                    selpackage.LatestPackage.PackageName, selectedVersion));
                            },
                            () => // No
                            {
                                ShowUpdatingSpinner(false);
                                StopUpdatingPackageUI(mCurrentPackageItem);
                            });
                    });
            }
        });
    }

    // handle the button click events for the package to update or install a new version
    private void OnPackageUpdateButtonClicked()
    {
        // Reads the version from the combo's selected item Tag. Items without a SemVersion Tag,
        // such as an outdated entry, give null and the click does nothing further.
        var selectedVersionGadget = mPkgVersionCombo.SelectionListBox.GadgetSelections.FirstOrDefault();
        var selectedVersion = selectedVersionGadget?.Tag as SemVersion;

        // Selecting the bundled version is treated as an uninstall of the installed copy. For
        // example, with 1.2.0 bundled and 1.2.0 chosen, OnPackageUninstallButtonClicked runs
        // instead of a download being queued.
        if (PackageMan.BundledPackages.Any(bundled => bundled.Version == selectedVersion && bundled.PackageName == mCurrentPackageItem.LatestPackage.PackageName))
        {
            OnPackageUninstallButtonClicked();
            return;
        }

        // The connection is checked before any UI change, so an offline click leaves the buttons
        // as they were.
        if (!HttpUtil.CheckForInternetConnection())
        {
            MessageDialog.ShowError("PackageInstall_NoInternet");
            return;
        }

        var selpackage = mCurrentPackageItem;
        var selSource = mCurrentSource;

        if (selectedVersion == null || selpackage == null)
        {
            return;
        }

        ShowUpdatingPackageUI();

        //Show console for updating
        Command.execute("open_output_panel");

        // The request names the package, source and version. PackageMan reports its progress
        // through OnPackageBeginUpdating and OnPackageUpdated.
        PackageMan.QueuePackageUpdate(
            new PackageUpdateRequest(selSource, selpackage.LatestPackage.PackageName, selectedVersion));
    }

    // handle the package update responses for the packages
    private void OnPackageBeginUpdating(PackageUpdateRequest packageUpdateRequest)
    {
        // Only relabels the update button when the request is for the shown source, compared by
        // reference, and for the shown package. All other requests are ignored.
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

    private void OnUninstallQueued()
    {
        // The spinner change is routed so it happens on the main thread whichever thread raises
        // the event.
        WindowManager.DoNowIfOnMainThreadOrDefer(() =>
        {
            ShowUpdatingSpinner(true);
        });
    }

    private void OnUninstallComplete(UninstallResult result)
    {
        // The spinner is hidden only once PackageMan is no longer busy, so a run of queued
        // uninstalls keeps it visible until the last one ends.
        if (!PackageMan.IsBusy)
        {
            ShowUpdatingSpinner(false);
        }

        // Failures are reported only when they carry a message; a failure without one is silent
        // here.
        if (!result.Success && !string.IsNullOrEmpty(result.ErrorMsg))
        {
            MessageDialog.ShowError("PackageMan_UninstallExceptionArg", null, new string[] { result.ErrorMsg });
        }
    }

    private void OnUninstallOperationsComplete()
    {
        mPackagesListbox.RequestUpdateGadgets();
    }

    /// <summary>
    /// After an uninstall it refreshes the installed state of the package and its direct
    /// dependencies in the list. It then rebuilds the shared version combo from cached versions for
    /// that package's list item.
    /// </summary>
    private void OnPackageUninstalled(PackageSource source, PackageInfo package)
    {
        UpdateInstalledPackageDisplay(source, package);

        PackageListItem packageItem = mPackagesListbox.SourceList.FirstOrDefault(item => item.LatestPackage.PackageName.ScopedName == package.PackageName.ScopedName);
        if (packageItem != null)
        {
            var cachedVersions = PackageMan.GetCachedPackageVersionsFromSource(source, package);
            PopulateAvailableVersions(packageItem, cachedVersions);
        }
    }

    /// <summary>
    /// Uninstalls the selected installed package unless installed packages depend on it. When no
    /// dependency graph can be built from the cached packages, or the package is not found in it,
    /// the uninstall is queued at once without a dialog and the reason is logged.
    /// </summary>
    private void OnPackageUninstallButtonClicked()
    {
        if (mCurrentPackageItem.InstalledPackage == null)
        {
            return;
        }

        InstalledPackage selectedPackage = mCurrentPackageItem.InstalledPackage;

        if (selectedPackage == null)
        {
            return;
        }

        // The graph is built from the cache fetched with false as its second argument. The
        // dependents check below uses the cache fetched with true.
        var cachedPackage = PackageMan.GetCachedPackagesFromSource(mCurrentSource, false);
        var cachedPackages = cachedPackage.Packages;
        var dependencyGraph = DependencyResolving.TryBuildDependencyGraphFromPackages(cachedPackages);

        if (dependencyGraph == null)
        {
            Log.WriteLine(eLog.Info, $"Could not create a valid dependency graph from packages installed in the {mCurrentSource.Name} source");
            Uninstalling.QueueUninstall(mCurrentSource, selectedPackage);
            return;
        }

        ConnectedNode selectedPackageNode = dependencyGraph.FindNode(selectedPackage.PackageName.ScopedName, selectedPackage.Version);
        if (selectedPackageNode == null)
        {
            Log.WriteLine(eLog.Info, $"Could not find package {selectedPackage.DisplayName} in the dependency graph");
            Uninstalling.QueueUninstall(mCurrentSource, selectedPackage);
            return;
        }

        // Only dependents that are installed block the uninstall. If B and C depend on A but only
        // B is installed, the error names B alone. If neither is installed, the code falls through
        // to the dialog uninstall.
        if (selectedPackageNode.Dependents.Count > 0)
        {
            var cachedPackagesInSourceWithPackageManMetadata = PackageMan.GetCachedPackagesFromSource(mCurrentSource, true);
            var availablePackages = cachedPackagesInSourceWithPackageManMetadata.Packages;
            List<InstalledPackage> installedPackages = availablePackages
                .Select((pkg) => GetInstalledPackage(mCurrentSource, pkg))
                .Where((installedPackage) => installedPackage != null)
                .ToList();

            // Dependent nodes are matched by parsing their node name as a PackageName and
            // comparing it with installed names, which include bundled copies through
            // GetInstalledPackage.
            string[] dependants = selectedPackageNode.Dependents
                .Where((installed) => installedPackages.Any(_package => _package.PackageName == PackageName.Parse(installed.Name)))
                .Select((node) => PackageName.Parse(node.Name))
                .Select((name) => Formatting.GetDisplayNameOfPackageMatchingName(mCurrentSource, name))
                .ToArray();

            string list = Formatting.ConcatenatePackageNames(dependants);

            if (dependants.Length != 0)
            {
                // The error takes the package's display name and the joined dependent names as
                // arguments, and the uninstall is not queued.
                MessageDialog.ShowError("PackageMan_UninstallDependencyFailure", actionCallback: null, args: new string[] {selectedPackage.DisplayName, list});
                return;
            }
        }
        Uninstalling.QueueUninstallWithDialog(mCurrentSource, selectedPackage);
    }

    // Display package as Updating / Reset to normal and refresh
    private void ShowUpdatingPackageUI()
    {
        // Puts the details panel into its busy state: every action button is deactivated, update
        // reads "queued", and the spinner is shown. StopUpdatingPackageUI reverses the button
        // part.
        mPkgValidateBtn.Deactivated = true;
        mPkgUninstallBtn.Deactivated = true;
        mPkgUpdateBtn.Deactivated = true;
        mPkgUpdateBtn.LocalisedLabel = "PackageMan_UpdateQueued";
        ShowUpdatingSpinner(true);
    }

    /// <summary>
    /// Re-enables the action buttons and refreshes the list gadgets. The version combo is rebuilt
    /// only when the given item is the current one. Passing null, as the not-valid-with-IDE path
    /// does, just re-enables the buttons.
    /// </summary>
    private void StopUpdatingPackageUI( PackageListItem updatedPackageListItem)
    {
        mPkgUpdateBtn.Deactivated = false;
        mPkgValidateBtn.Deactivated = false;
        mPkgUninstallBtn.Deactivated = false;
        mPackagesListbox.RequestUpdateGadgets();

        if (updatedPackageListItem == mCurrentPackageItem)
        {
            var cachedVersions = PackageMan.GetCachedPackageVersionsFromSource(mCurrentSource, mCurrentPackageItem.LatestPackage);
            PopulateAvailableVersions(mCurrentPackageItem, cachedVersions);
        }
    }

    // handle the package update events
    private void OnPackageUpdated(UpdatePackagesResult result)
    {
        // The spinner is hidden only once no update is left running, even when the result belongs
        // to another source.
        if (!PackageMan.IsUpdating)
        {
            ShowUpdatingSpinner(false);
        }

        // Results for sources other than the shown one change nothing else here.
        if (result.Source != mCurrentSource)
        {
            return;
        }

        if(!result.Success)
        {
            // An IDE-version mismatch of the selected package gets a dedicated prompt offering to search
            // for a compatible version. Other failures go to the generic failure handler.
            if (result.InstallResult.FailReason == PackageInstallFailReason.PackageNotValidWithIDE && mCurrentPackageItem != null && result.Request.Name == mCurrentPackageItem.LatestPackage.PackageName)
            {
                // Validation of ValidFor IDE version failed. Give the user a chance to select a different version.
                OnPackageNotValidWithIde(result.Source, mCurrentPackageItem);
            }
            else
            {
                PackageMan.ProcessGMPMResultFailure(result.InstallResult);
            }

            // The buttons are restored after any failure for the shown source, whichever package
            // it was for.
            if (mCurrentPackageItem != null)
            {
                StopUpdatingPackageUI( mCurrentPackageItem);
            }

            return;
        }

        // A successful result without package info leaves the buttons in their busy state.
        if (result.Package == null)
        {
            return;
        }

        var installedPackage = result.Package.InstalledPackage;
        // Refreshes the installed state shown for the package and its direct dependencies before
        // any dialog appears.
        UpdateInstalledPackageDisplay(result.Source, installedPackage);

        if(installedPackage == null)
        {
            // We have deleted the selected package, so we need to refresh the source selection to repopulate all the packages
            SelectSource(mCurrentSource);
        }

        // The success message is shown with the install directory as its argument.
        MessageDialog.ShowSuccess("GMPM_Success_Title", "GMPM_Success", new string[] { PackageMan.InstallDir }, true);

        // Only a config that explicitly requires a restart triggers the prompt; OK shuts the IDE
        // down with the shown flags.
        if (installedPackage?.GmPackageConfig?.RequiresRestart is true)
        {

            ConfirmDialog.ShowDialog("OKCancelDialog",
                async _result =>
                {
                    if (_result == ConfirmDialog.eResult.OK)
                    {
                        IDE.Shutdown(true, false, true);
                    }
                },"PackageMan_PromptRestart", "Dialog_Confirm"
            );

        }

        // Only the shown package's result restores the buttons and raises the install-complete
        // event with the install directory and the source's install subdirectory.
        if (mCurrentPackageItem != null && result.Package.Name == mCurrentPackageItem.LatestPackage.PackageName)
        {
            StopUpdatingPackageUI( mCurrentPackageItem);
            PackageManagerEvents.OnPackageManagerInstallComplete.Throw(PackageMan.InstallDir, result.Source.InstallSubdirectory);
        }
    }

    // handle the package display and install details and status
    private void UpdateInstalledPackageDisplay(PackageSource source, PackageInfo package)
    {
        if (package == null)
        {
            return;
        }

        // Get this packages dependencies and update each packages "InstalledPackage" data.
        List<string> dependencyNames = package.Dependencies?.Select(dep => dep.Name.ScopedName).ToList() ?? new List<string>();

        List<PackageInfo> dependencies = PackageMan.GetCachedPackagesFromSource(source, true).Packages
                .Where(p => dependencyNames.Contains(p.PackageName.ScopedName)).ToList();

        foreach (PackageInfo dependency in dependencies)
        {
            PackageListItem dependencyListItem = mPackagesListbox.SourceList.FirstOrDefault(item => item.LatestPackage.PackageName.ScopedName == dependency.PackageName.ScopedName);
            if (dependencyListItem != null)
            {
                var newDependencyInstalledPackage = GetInstalledPackage(source, dependency);
                dependencyListItem.InstalledPackage = newDependencyInstalledPackage;
            }
        }

        // Now update the selected package
        var listItem = mPackagesListbox.SourceList.FirstOrDefault(item => item.LatestPackage.PackageName.ScopedName == package.PackageName.ScopedName);
        if (listItem != null)
        {
            var newInstalled = GetInstalledPackage(source, package);
            listItem.InstalledPackage = newInstalled;
        }

        // A single gadget refresh covers both the dependency items and the package item updated
        // above.
        mPackagesListbox.RequestUpdateGadgets();
    }

    private void PopulateSourcesCombo()
    {
        Log.WriteLine(eLog.Info, "PackageManagerUI: populating sources...");

        // Clears the combo, then adds one label per PackageMan source with the source object in
        // its Tag, in PackageSources order.
        mSourceCombo.RemoveAllItems(true);
        foreach (PackageSource source in PackageMan.PackageSources)
        {
            Label item = new Label(source.Name);
            item.Tag = source;
            mSourceCombo.AddItem(item);
        }
    }

    private void OnPrefsChange(List<string> _changed)
    {
        // Matches by substring, so any changed key that contains
        // "machine.PackageMan.packagesInstallPath" triggers a reload.
        if (_changed.Any(_s => _s.Contains("machine.PackageMan.packagesInstallPath")))
        {
            // Re-select source to load packages from updated install path
            if (mCurrentSource != null)
            {
                // Re-selecting the same source rebuilds the list, recomputing each item's
                // installed package from the new install path.
                SelectSource(mCurrentSource);
            }
        }
    }

    /// <summary>
    /// Rebuilds the source combo after the sources change. The previous source is found again by
    /// Id, not by reference, because the combo now holds the objects from PackageSources. If no
    /// item has that Id, for example because the source was deleted, the first item is selected.
    /// </summary>
    private void OnPackageSourcesUpdated()
    {
        int newSourceIndex = -1;
        PopulateSourcesCombo();

        // select current source
        if (mCurrentSource != null)
        {
            newSourceIndex = mSourceCombo.SelectionListBox.Items.FindIndex(_g => (_g.Tag as PackageSource)?.Id == mCurrentSource.Id);
        }

        if (newSourceIndex >= 0)
        {
            mSourceCombo.SelectionListBox.SelectListItem(newSourceIndex);
        }
        else
        {
            // fallback on the first source in the list
            mSourceCombo.SelectionListBox.SelectFirstItem();
        }
    }

    /// <summary>
    /// The list is rebuilt for the shown source whichever source's packages were updated.
    /// </summary>
    private void OnAvailablePackagesUpdated()
    {
        if (mCurrentSource == null) return;

        UpdatePackagesInSource(mCurrentSource);
    }

    private void OnAvailablePackageVersionsUpdated()
    {
        if (mCurrentPackageItem == null) return;

        // While the version dropdown is open, the rebuild waits until its popup next changes
        // active state. Each event arriving in that time adds one more deferred rebuild.
        if (mPkgVersionCombo.ListVisible)
        {
            mPkgVersionCombo.PopupWindow.OnActiveStateChange.DoOnce(_ => {
                // after the selector has closed. Set the Version number from the most recent (potentially newly updated) list
                var cachedVersions =
                    PackageMan.GetCachedPackageVersionsFromSource(mCurrentSource,
                        mCurrentPackageItem.LatestPackage);
                mPackagesListbox.RequestUpdateGadgets();
                PopulateAvailableVersions(mCurrentPackageItem, cachedVersions);
            });
            return;
        }

        var versions = PackageMan.GetCachedPackageVersionsFromSource(mCurrentSource, mCurrentPackageItem.LatestPackage);
        mPackagesListbox.RequestUpdateGadgets();
        PopulateAvailableVersions(mCurrentPackageItem, versions);
    }

    private void ShowLoadingSpinner(bool _show)
    {
        if (_show)
        {
            // The loading spinner goes inside the package list cell only, leaving the rest of the
            // window usable.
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
            // Removing the spinner first means repeated show calls never add it to the panel
            // twice.
            mUpdatingSpinner.RemoveFromParent();
            m_window.ClientPanel.AddGadget(mUpdatingSpinner);
        }
        else
        {
            mUpdatingSpinner.RemoveFromParent();
        }
    }

    /// <summary>
    /// Switches the list to a source. The list is cleared, the details panel disabled and the cache
    /// read. On a hit the list is filled at once. On a miss an empty list and the loading spinner
    /// are shown, and the next OnPackagesUpdated both hides the spinner and lets
    /// OnAvailablePackagesUpdated fill the list.
    /// </summary>
    private void SelectSource(PackageSource psource)
    {
        // Preference and source events that arrive after Dispose are ignored, because the gadgets
        // may be gone.
        if (m_disposed)
            return;

        // Clear the current list and deselect all packages
        mPackagesListbox.SourceList = null; // null instead of empty list to prevent display of "no packages" message
        mCurrentPackageItem = null;
        mPkgDetailsPanel.RequestDisabled = true;

        mCurrentSource = psource;
        Log.WriteLine(eLog.Info, "PackageManagerUI: changing source to " + psource.Name);
        var results = PackageMan.GetCachedPackagesFromSource(psource, true);
        if (results.WasHit)
        {
            Log.WriteLine(eLog.Info, "PackageManagerUI: found cached packages for " + psource.Name);
            ShowLoadingSpinner(false);

            // Each item pairs the latest package with its installed or bundled copy. Hidden
            // packages are dropped unless the source forces every package visible.
            var listItems = results.Packages.Select(latestPackage =>
            {
                var installedPackage = GetInstalledPackage(psource, latestPackage);
                return new PackageListItem(psource, latestPackage, installedPackage);
            })
            .Where(x => x.LatestPackage.IsVisible || psource.ForceAllPackagesVisible);

            mPackagesListbox.SourceList = listItems.ToList();
            return;
        }

        Log.WriteLine(eLog.Info, "PackageManagerUI: waiting for cached packages from source " + psource.Name);
        // An empty list rather than null, so UpdatePackagesInSource later takes its merge path and
        // inserts each visible package.
        mPackagesListbox.SourceList = new List<PackageListItem>();
        ShowLoadingSpinner(true);

        // DoOnce: the spinner handler runs for the next packages-updated event only, whichever
        // source that event concerns.
        PackageMan.OnPackagesUpdated.DoOnce(() => {
            Log.WriteLine(eLog.Info, "PackageManagerUI: cached packages returned for source " + psource.Name);
            ShowLoadingSpinner(false);
        });
    }

    /// <summary>
    /// Brings the list in line with the cache for a source. A null list is rebuilt outright.
    /// Otherwise items are merged by scoped name: items gone from the cache are removed, existing
    /// items get the new latest package, and new visible packages are appended. A final refresh
    /// redraws the list.
    /// </summary>
    private void UpdatePackagesInSource(PackageSource source)
    {
        var results = PackageMan.GetCachedPackagesFromSource(source, true);
        if (mPackagesListbox.SourceList == null)
        {
            // We didn't have any packages, so repopulate
            var listItems = results.Packages.Select(latestPackage =>
                {
                    var installedPackage = GetInstalledPackage(source, latestPackage);
                    return new PackageListItem(source, latestPackage, installedPackage);
                })
                .Where(x => x.LatestPackage.IsVisible || source.ForceAllPackagesVisible);

            mPackagesListbox.SourceList = listItems.ToList();
            return;
        }

        //delete the removed versions
        for (int i = mPackagesListbox.SourceList.Count - 1; i >= 0; i--)
        {
            var oldPackage = mPackagesListbox.SourceList[i];

            if (results.Packages.Any(newPackage => newPackage.PackageName.ScopedName == oldPackage.LatestPackage.PackageName.ScopedName) == false)
            {
                mPackagesListbox.SourceList.RemoveAt(i);
                continue;
            }
        }

        //for new or updated packages
        foreach (var package in results.Packages)
        {
            var exists = mPackagesListbox.SourceList.FirstOrDefault(item => item.LatestPackage.PackageName.ScopedName == package.PackageName.ScopedName);
            if (exists != null) //update
            {
                // Updated in place: the item keeps its InstalledPackage, and its visibility is not
                // checked again.
                exists.LatestPackage = package;
            }
            else //insert
            {
                // The installed copy is looked up before the visibility check, so it is computed
                // even for packages that are then not added.
                InstalledPackage installed = GetInstalledPackage(source, package);
                if (package.IsVisible || source.ForceAllPackagesVisible)
                {
                    mPackagesListbox.SourceList.Add(new PackageListItem(source, package, installed));
                }
            }
        }

        mPackagesListbox.RequestRefresh();
    }

    /// <summary>
    /// Returns whichever of the installed and bundled copies has the higher version, or the one
    /// that exists. For installed 2.0.0 and bundled 1.5.0 the installed copy is returned. For 1.5.0
    /// against 1.5.0 the comparison gives 0, so the bundled copy wins the tie.
    /// </summary>
    private InstalledPackage GetInstalledPackage(PackageSource source, PackageInfo package)
    {
        InstalledPackage installed = PackageMan.GetInstalledPackage(source,package.PackageName);
        InstalledPackage bundled = PackageMan.BundledPackages.FirstOrDefault(p => p.PackageName == package.PackageName);

        // Handle the three cases (held in first three if statements)
        if (installed == null)
        {
            return bundled;
        }

        if (bundled == null)
        {
            return installed;
        }

        if (bundled.Version.ComparePrecedenceTo(installed.Version) < 0)
        {
            return installed;
        }

        return bundled;
    }

    private bool CurrentPackageEqualsUpdateRequest(PackageUpdateRequest packageUpdateRequest)
    {
        // The source is compared by reference and the package by name; mCurrentPackageItem is
        // dereferenced here.
        return packageUpdateRequest.Source == mCurrentSource && packageUpdateRequest.Name == mCurrentPackageItem.LatestPackage.PackageName;
    }

    private void OpenEditSourcesDialog()
    {
        // Destroying the old dialog fires its OnDestroyed handler, which clears the field before
        // the new dialog is assigned below.
        mSourcesDialog?.Destroy();

        mSourcesDialog = new EditSourcesDialog();
        m_ide.WindowManager.AddWindow(mSourcesDialog);
        m_ide.WindowManager.SetFocus(mSourcesDialog);
        // The handler clears the field whenever this dialog is destroyed, whether by Cancel, Apply
        // or reopening.
        mSourcesDialog.OnDestroyed.DoEveryTime(_g => mSourcesDialog = null);
    }

    // Create the package manager window
    private void CreateWindow()
    {
        // Looks up the named gadgets from the main layout. The package list box is created in code
        // and given the "packages_list_box" layout ID, which lets the refocus path in Initialise
        // find it again. The window is then added, focused and given its spinners.
        System.Collections.Generic.List<IGadget> windowList = m_ide.WindowManager.CreateLayout("PackageManagerWindowV2");
        Window mainWindow = windowList[0] as Window;

        // Without a Window as the first gadget the method returns, leaving m_window and the gadget
        // fields unset.
        if (mainWindow == null)
        {
            return;
        }

        // top
        mSearchBar = mainWindow.FindGadget<SearchBar>("search_bar", true);

        mSourceCombo = mainWindow.FindGadget<ComboBox>("source_combo", true);

        mBtnEditSources = mainWindow.FindGadget<Button>("btn_add_source", true);

        // left
        mPackageListCell = mainWindow.FindGadget("package_list_cell");
        mPackagesListbox = new PackagesListbox();
        mPackagesListbox.LayoutID = new LayoutID("packages_list_box");
        mPackageListCell.AddChildGadget(mPackagesListbox);

        // right
        mPkgDetailsPanel = mainWindow.FindGadget("package_details_panel");

        //package details
        mPkgDescription = mainWindow.FindGadget<Label>("package_description", true);

        // version details
        mVersionGrid = mainWindow.FindGadget<Grid>("version_grid", true);
        mPkgInstalledVersion = mainWindow.FindGadget<TextBox>("pkg_version_installed", true);
        mPkgInstalledVersion.ReadOnly = true;
        mPkgUninstallBtn = mainWindow.FindGadget<Button>("btn_uninstall", true);

        mPkgVersionCombo = mainWindow.FindGadget<ComboBox>("package_version_combo", true);
        mPkgUpdateBtn = mainWindow.FindGadget<Button>("btn_addupdate", true);
        mPkgValidateBtn = mainWindow.FindGadget<Button>("btn_validate", true);

        // Button events
        mBtnEditSources.OnButtonClick.DoEveryTime(OpenEditSourcesDialog);

        m_window = mainWindow;
        m_ide.WindowManager.AddWindow(m_window);
        m_ide.WindowManager.SetFocus(m_window);

        // Destroying the window clears the static field, so the next Initialise opens a new
        // window, and deactivates this module instance.
        m_window.OnDestroyed.DoEveryTime((_g)=>{m_window = null;PluginManager.ResourceEditorManager.DeactivateModule(GetType(), this);});

        // setup spinners
        windowList = m_ide.WindowManager.CreateLayout("PkgMan_ProgressSpinner");
        mLoadingSpinner = windowList[0] as GUIBase;

        windowList = m_ide.WindowManager.CreateLayout("PkgMan_ProgressSpinner");
        mUpdatingSpinner = windowList[0] as GUIBase;

        // The updating spinner gets its own content colour, a bottom-left anchor and the
        // "PackageMan_Updating" caption; the loading spinner keeps the layout's defaults.
        mUpdatingSpinner.ContentColour = new Core.Utils.Colour(0x60000000);
        mUpdatingSpinner.Left = GUIMeasurement.NativePixels(0);
        mUpdatingSpinner.Bottom = GUIMeasurement.NativePixels(0);
        mUpdatingSpinner.FindGadget<Label>("label", true).LocalisationCaption = "PackageMan_Updating";
    }

    [PluginFunction("close_yy_package_manager", "close_project_layout", "Close the package manager", "function")]
    public void OnProjectClosing()
    {
        // Destroying the window runs its OnDestroyed handler, which also deactivates the module.
        m_window?.Destroy();
    }

    // Project layout save & load support
    private string LoadProjectLayout(XmlNode _xmlNode)
    {
        // Reads the saved source name. The window geometry is applied only when a "Window" child
        // loads; the dock state is restored either way.
        string source = (_xmlNode as XmlElement)?.GetAttribute("source");

        WindowInfo winInfo = new WindowInfo("Window");
        if (winInfo.LoadLayout(_xmlNode.SelectSingleNode("Window")) != null)
        {
            m_window.Left = winInfo.left;
            m_window.Top = winInfo.top;
            m_window.Width = winInfo.width;
            m_window.Height = winInfo.height;
        }
        m_ide.RestoreDockState(m_window);

        return source;
    }

    private void SaveProjectLayout(XmlDocument _xmlDoc, XmlElement _layoutNode)
    {
        // Writes a "PackageManager" element with the window geometry. The source attribute is
        // written only when the shown source has a non-empty name.
        XmlElement rootElem = _xmlDoc.CreateElement("PackageManager");
        string sourceName = mCurrentSource?.Name;
        if (!string.IsNullOrEmpty(sourceName))
        {
            rootElem.SetAttribute("source", sourceName);
        }
        WindowInfo winInfo = new WindowInfo(m_window, "Window");
        winInfo.SaveLayout(_xmlDoc, rootElem);

        _layoutNode.AppendChild(rootElem);
    }

    private void UpdatePackageHeader(PackageListItem listItem)
    {
        // Replaces row 0 of the header grid with a fresh "package_header_contents" layout, so a
        // previous plugin or package header is dropped. The icon is read from mCurrentPackageItem,
        // which OnPackageSelected sets to listItem just before the call.
        Grid headerGrid = m_window.FindGadget<Grid>("package_header_grid");
        headerGrid.RemoveRow(0);
        headerGrid.InsertRow(0, new GridLayout());
        LayoutManager.AddLayout(headerGrid, LayoutManager.RetrieveLayoutID("package_header_contents"));
        Image packageIcon = headerGrid.FindGadget<Image>("package_icon");
        ImageRef imageRef = PackageMan.GetPackageIcon(mCurrentPackageItem.LatestPackage);
        // With an icon the empty-icon style is used and the image drawn into it; without one the
        // default-icon style supplies the picture.
        if (imageRef != null)
        {
            packageIcon.StyleName = "pman_pkg_empty_icon";
            packageIcon.SetFrame(imageRef, 0, null);
        }
        else
        {
            packageIcon.StyleName = "pman_pkg_default_icon";
        }
        headerGrid.FindGadget<Label>("package_name", true).Caption = listItem.LatestPackage.DisplayName;
        headerGrid.FindGadget<Label>("package_source", true).Caption = mCurrentSource.Name;
    }

    #region Plugins

    private void UpdatePluginHeader(PackageListItem listItem)
    {
        // Remembered so that an uninstall of this plugin can restore the header later.
        mPluginHeaderItem = listItem;
        Grid headerGrid = m_window.FindGadget<Grid>("package_header_grid");
        headerGrid.RemoveRow(0);
        headerGrid.InsertRow(0, new GridLayout());
        LayoutManager.AddLayout(headerGrid, LayoutManager.RetrieveLayoutID("plugin_header_contents"));
        Image packageIcon = headerGrid.FindGadget<Image>("package_icon");
        ImageRef imageRef = PackageMan.GetPackageIcon(mCurrentPackageItem.LatestPackage);
        if (imageRef != null)
        {
            packageIcon.StyleName = "pman_pkg_empty_icon";
            packageIcon.SetFrame(imageRef, 0, null);
        }
        else
        {
            packageIcon.StyleName = "pman_pkg_default_icon";
        }
        headerGrid.FindGadget<Label>("package_name", true).Caption = listItem.LatestPackage.DisplayName;
        Label pluginVersion = headerGrid.FindGadget<Label>("package_version", true);
        // Shows the latest version, which is replaced by the installed version when one exists.
        pluginVersion.Caption = listItem.LatestPackage.Version.ToString();

        Label packageStatus = headerGrid.FindGadget<Label>("package_status", true);
        if (listItem.InstalledPackage != null)
        {
            pluginVersion.Caption = listItem.InstalledPackage.Version.ToString();

            bool enabled = false;
            {
                // The plugin counts as enabled only if its name maps to a bundle and that bundle
                // is among the loaded bundles.
                if (PluginPackageInstaller.TryGetBundleFromPackageName(listItem.InstalledPackage.PackageName, out var bundle))
                {
                    enabled = PluginManager.LoadedBundles.Contains(bundle);
                }
            }

            if (enabled)
            {
                OnBundleEnabled();
            }
            else
            {
                OnBundleDisabled();
            }

            packageStatus.LocalisationCaption = enabled ? "Plugin_Enabled" : "Plugin_Disabled";
            return;
        }

        // For a plugin that is not installed the status label is disabled and the other header
        // gadgets keep their defaults.
        packageStatus.RequestDisabled = true;
    }

    private void OnPluginHeaderPackageUninstalled(PackageSource source, PackageInfo package)
    {
        // Compares the uninstalled package with the shown item's InstalledPackage using ==, and
        // only then restores the header.
        if (mPluginHeaderItem != null && package == mPluginHeaderItem.InstalledPackage)
        {
            OnBundleUninstalled();
        }
    }

    private void OnBundleEnabled()
    {
        // Used for an installed, loaded plugin: the header gadgets and description are active and
        // the status shows the enabled style and caption.
        GUIBase headerGrid = m_window.FindGadget<Grid>("package_header_grid");
        headerGrid.FindGadget<Image>("package_icon").Deactivated = false;
        headerGrid.FindGadget<Label>("package_name").Deactivated = false;
        headerGrid.FindGadget<Label>("package_version").Deactivated = false;
        m_window.FindGadget<Label>("package_description").Deactivated = false;
        Label packageStatus = headerGrid.FindGadget<Label>("package_status");
        packageStatus.StyleName = "plugin_enabled_label";
        packageStatus.LocalisationCaption = "Plugin_Enabled";
        packageStatus.RequestDisabled = false;
    }

    private void OnBundleDisabled()
    {
        // Used for an installed plugin that is not loaded: the header gadgets and description are
        // deactivated and the status shows the plain label style.
        GUIBase headerGrid = m_window.FindGadget<Grid>("package_header_grid");
        headerGrid.FindGadget<Image>("package_icon").Deactivated = true;
        headerGrid.FindGadget<Label>("package_name").Deactivated = true;
        headerGrid.FindGadget<Label>("package_version").Deactivated = true;
        m_window.FindGadget<Label>("package_description").Deactivated = true;
        Label packageStatus = headerGrid.FindGadget<Label>("package_status");
        packageStatus.StyleName = "label";
        packageStatus.LocalisationCaption = "Plugin_Disabled";
        packageStatus.RequestDisabled = false;
    }

    private void OnBundleUninstalled()
    {
        // Re-activates the header gadgets after an uninstall and disables the status label,
        // matching the not-installed state of UpdatePluginHeader.
        GUIBase headerGrid = m_window.FindGadget<Grid>("package_header_grid");
        headerGrid.FindGadget<Image>("package_icon").Deactivated = false;
        headerGrid.FindGadget<Label>("package_name").Deactivated = false;
        headerGrid.FindGadget<Label>("package_version").Deactivated = false;
        m_window.FindGadget<Label>("package_description").Deactivated = false;
        headerGrid.FindGadget<Label>("package_status").RequestDisabled = true;
    }

    #endregion

    private void OnPackageNotValidWithIde(PackageSource packageSource, PackageListItem selectedPackageItem)
    {
        // Offers to search for a version that is valid for this IDE. On Yes the search runs on a
        // worker thread. It queues an update for the newest valid version it finds; if none is
        // found it shows an error and re-enables the buttons. The dialog gets the failing version
        // and the display name as arguments.
        var packageToSearchFor = selectedPackageItem.LatestPackage;

        MessageDialog.ShowYesNoDialog("GMPM_Package_Not_Valid_With_IDE_Body",
            () => // Yes
            {
                Task.Run(async () =>
                {
                    // Scheduled on the main thread because the search itself runs on a worker
                    // thread.
                    WindowManager.DoLaterOnMainThread(ShowUpdatingPackageUI);
                    var bestPackage = await SearchForPackageValidWithIde(packageSource, packageToSearchFor);

                    if (bestPackage == null)
                    {
                        WindowManager.DoLaterOnMainThread(() =>
                        {
                            MessageDialog.ShowError("GMPM_Could_Not_Find_Valid_Package",
                                args: new string[] { packageToSearchFor.DisplayName });
                            StopUpdatingPackageUI(null);
                        });
                        return;
                    }

                    PackageMan.QueuePackageUpdate(new PackageUpdateRequest(packageSource, bestPackage.PackageName,
                        bestPackage.Version));
                });

            },
            null,
            "",
            args: new string[] {packageToSearchFor.Version.ToString(),packageToSearchFor.DisplayName});
    }

    /// <summary>
    /// Fetches package info once per version, newest first, using the source URL and credentials.
    /// It returns the first package whose IDE version range is valid. For versions 3.0.0, 2.1.0 and
    /// 2.0.0, with only 3.0.0 invalid, it makes two lookups and returns 2.1.0; null means none
    /// matched.
    /// </summary>
    private static async Task<PackageInfo> SearchForPackageValidWithIde(PackageSource packageSource, PackageInfo packageToSearchFor)
    {
        string url = packageSource.URL;
        string packageName = packageToSearchFor.PackageName.ScopedName;
        string username = packageSource.Username;
        string password = packageSource.Password;

        var sortedVersions = (await PackageMan.GetPackageVersionsFromSource(packageSource, packageToSearchFor)).OrderDescending(SemVersion.SortOrderComparer);
        foreach (var version in sortedVersions)
        {
            string packageVersion = version.ToString();
            PackageInfo package = await PackageMan.PackageHandler.GetPackageInfo(
                url,
                packageName,
                packageVersion,
                username,
                password,
                null,
                null);

            if (package != null && package.ValidIDEVersionRange())
            {
                return package;
            }
        }

        return null;
    }

    /// <summary>
    /// Shows or hides the installed-version row and rebuilds the version combo. The bundled version
    /// always appears, newer versions are listed above it, and older ones are left out. The latest
    /// source version is added when it is not already listed. Nothing happens for a null item or a
    /// destroyed combo.
    /// </summary>
    private void PopulateAvailableVersions(PackageListItem item, IReadOnlyList<SemVersion> versions)
    {
        if (item == null || mPkgVersionCombo.Destroyed)
        {
            return;
        }

        var newRows = mVersionGrid.GridRowLayout;

        if (item.InstalledPackage != null)
        {
            // The installed-version row is auto-sized when there is an installed copy and removed
            // from the grid otherwise.
            newRows[0] = new GridLayout(0.0f, eGridLayoutMode.Auto);
            bool isBundled = PackageMan.BundledPackages.Any(bundled => bundled.Path == item.InstalledPackage.Path);
            var installedCaption = $"{item.InstalledPackage.Version}";
            if(isBundled)
            {
                installedCaption += " (Bundled)";
            }
            mPkgInstalledVersion.Text = installedCaption;
            mPkgUpdateBtn.LocalisedLabel = "PackageMan_Update";
        }
        else
        {
            newRows[0] = new GridLayout(0.0f, eGridLayoutMode.REMOVED);
            mPkgUpdateBtn.LocalisedLabel ="PackageMan_Install";
        }

        mVersionGrid.GridRowLayout = newRows;

        mPkgVersionCombo.RemoveAllItems(false);

        // Ensure the bundled version is at top of list and if also at the top, appears selected
        var bundled = PackageMan.BundledPackages.FirstOrDefault(bundled => bundled.PackageName == item.LatestPackage.PackageName);
        List<SemVersion> versionsincludingsBundle;
        if (bundled == null)
        {
            versionsincludingsBundle = new List<SemVersion>(versions);
        }
        else
        {
            versionsincludingsBundle = new List<SemVersion>();
            versionsincludingsBundle.Add(bundled.Version);
            foreach (var version in versions)
            {
                if (version != bundled.Version)
                {
                    versionsincludingsBundle.Add(version);
                }
            }
        }

        var islatestincludingBundle = false;
        // Listing stops at the bundled version. For source versions 3.0, 2.0 and 1.0 with 2.0
        // bundled, the combo shows "3.0" and "2.0 (Bundled)", and 1.0 is omitted.
        foreach (var version in versionsincludingsBundle.OrderDescending(SemVersion.SortOrderComparer))
        {
            bool isBundledVersion = bundled?.Version == version;
            Label itemLabel = new Label(version + (isBundledVersion?" (Bundled)":""));
            itemLabel.Tag = version;
            mPkgVersionCombo.AddItem(itemLabel);

            if (version == item.LatestPackage.Version)
            {
                islatestincludingBundle = true;
            }

            if (isBundledVersion)
            {
                break;
            }
        }

        // When the latest source version was not listed and is older than the bundled one, it is
        // appended deactivated as "(outdated)" with no Tag. The version handler therefore ignores
        // it. Otherwise it is inserted at the top with its version Tag.
        if (!islatestincludingBundle)
        {
            // The latest package from the source is NOT the one bundled or in latest versions. So dont show in the version dropdown!
            bool isoldreleasefromsource = ((bundled != null) && (0 > SemVersion.ComparePrecedence(item.LatestPackage.Version,bundled.Version)));
            Label itemLabel = new Label(item.LatestPackage.Version?.ToString() + (isoldreleasefromsource ? " (outdated)" : ""));
            itemLabel.Deactivated = isoldreleasefromsource;
            if (isoldreleasefromsource)
            {
                mPkgVersionCombo.AddItem(itemLabel);
            }
            else
            {
                itemLabel.Tag = item.LatestPackage.Version;
                mPkgVersionCombo.SelectionListBox.AddListItem(itemLabel, 0);
            }
        }

        // The first item, the newest listed version, becomes the selection.
        mPkgVersionCombo.SelectionListBox.SelectFirstItem();
    }
    #region IDisposable

    /// <summary>
    /// Set only on the managed path of Dispose; SelectSource checks it to ignore late events.
    /// </summary>
    private bool m_disposed = false;

    public void Dispose()
    {
        Dispose(true);
        GC.SuppressFinalize(this);
    }

    ~PackageManagerModule()
    {
        Dispose(false);
    }

    /// <summary>
    /// The finalizer path does nothing. The managed path runs once and removes every PackageMan and
    /// preference subscription made in Initialise. It then clears the icon cache and destroys the
    /// sources dialog and both spinners. The main window is not destroyed here.
    /// </summary>
    private void Dispose(bool _alsoManaged)
    {
        if (m_disposed)
            return;

        if (_alsoManaged)
        {
            m_disposed = true;

            // remove event handlers
            PackageMan.OnPackageSourcesUpdated.Remove(OnPackageSourcesUpdated);
            PackageMan.OnPackagesUpdated.Remove(OnAvailablePackagesUpdated);
            PackageMan.OnPackageVersionsUpdated.Remove(OnAvailablePackageVersionsUpdated);

            PackageMan.OnPackageBeginUpdate.Remove(OnPackageBeginUpdating);
            PackageMan.OnPackageCompleteUpdate.Remove(OnPackageUpdated);

            PackageMan.OnUninstallPackage.Remove(OnPackageUninstalled);
            PackageMan.OnUninstallPackage.Remove(OnPluginHeaderPackageUninstalled);
            PackageMan.OnUninstallQueued.Remove(OnUninstallQueued);
            PackageMan.OnUninstallComplete.Remove(OnUninstallComplete);
            PackageMan.OnUninstallOperationsComplete.Remove(OnUninstallOperationsComplete);
            PreferencesManager.OnChange.Remove(OnPrefsChange);
            PackageMan.ClearIconCache();

            // destroy the gadgets
            mSourcesDialog?.Destroy();
            mLoadingSpinner?.Destroy();
            mUpdatingSpinner?.Destroy();
        }
    }

    #endregion
}
