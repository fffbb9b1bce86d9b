/*
 * Shows packages as a filterable, sorted list box in which each row is a reusable grid gadget.
 * SortFilterItems narrows the incoming items by whitespace-separated search terms and then orders
 * them. CreateItemGadget and InitItemGadget build a row gadget and fill it from one
 * PackageListItem. When initialised, each row reads plugin, bundle and version state from
 * PackageMan and PluginPackageInstaller. A row turns checkbox toggles into adds and removes on the
 * plugin selector's load collection, and its context menu toggles update notifications and
 * automatic updates for its package. One static flag, shared by every row, limits the restart
 * prompt to a single showing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CorePlugins;
using SolbeTec.Core.Utils;
using SolbeTec.GUI;
using SolbeTec.GUI.Gadgets;
using SolbeTec.GUI.Gadgets.Inspector;
using SolbeTec.GUI.Layout;
using SolbeTec.Plugins.Loading;
using SolbeTec.Plugins.PackageManager;
using SolbeTec.Plugins.PluginSelector;

namespace SolbeTec.Plugins.PackageManagerUI;

class PackagesListbox : DataListBox<PackageListItem>
{
    /// <summary>
    /// Static, so it is shared by every row of every list box; once the prompt has been shown in
    /// the process, it is not shown again.
    /// </summary>
    private static bool hasShownRestartPrompt = false;
    
    private string mSearchText;

    /// <summary>
    /// Setting the same text again does nothing. A different value, null included, is stored and
    /// requests a refresh that reruns SortFilterItems.
    /// </summary>
    public string SearchText
    {
        get => mSearchText;
        set
        {
            if (value == mSearchText)
            {
                return;
            }
            
            mSearchText = value;
            RequestRefresh();
        }
    }

    /// <summary>
    /// Row height is 64 logical pixels scaled by the DPI factor and truncated, so a factor of 1.5
    /// gives 96.
    /// </summary>
    protected override int RowHeight()
    {
        return (int)(64 * DPIPixelToScreenConversion);
    }

    /// <summary>
    /// Each term narrows the sequence further, so an item must match every term. A term
    /// "is:installed" (case-insensitive) keeps only items with an installed package. Any other
    /// term, including a colon term such as "foo:bar", is matched as a plain substring by
    /// IsTermPresent. For "is:installed audio", the result is the installed items whose name, short
    /// description or a keyword contains "audio". The filters are deferred LINQ and run only when
    /// the caller enumerates the result.
    /// </summary>
    protected override IEnumerable<PackageListItem> SortFilterItems(IEnumerable<PackageListItem> _in)
    {
        IEnumerable<PackageListItem> filteredItems = _in;
        if (!string.IsNullOrEmpty(SearchText))
        {
            var searchTerms = SearchText.Split()
                .Where(s => !string.IsNullOrEmpty(s))
                .ToList();
            foreach (var term in searchTerms)
            {
                // Only the first two colon-separated parts are read, so "is:installed:x" still
                // counts as the installed filter.
                string[] filters = term.Split(':', StringSplitOptions.RemoveEmptyEntries);
                bool hasFilterTerm = false;
                if (filters.Length > 1)
                {
                    string filterName = filters[0].ToLower(), filterValue = filters[1].ToLower();
                    if (filterName == "is" && filterValue == "installed")
                    {
                        hasFilterTerm = true;
                        filteredItems = filteredItems.Where(_item => _item.InstalledPackage != null);
                    }
                }

                if (!hasFilterTerm && !string.IsNullOrEmpty(term))
                {
                    filteredItems = filteredItems.Where(_item => IsTermPresent(_item, term));
                }
            }
        }

        // sort by name, then scoped name, to ensure deterministic order
        filteredItems = filteredItems.OrderBy(_item => _item.LatestPackage.DisplayName)
            .ThenBy(_item => _item.LatestPackage.PackageName.ScopedName);

        return filteredItems;
    }

    /// <summary>
    /// Matches case-insensitively against the latest version's display name, its short description
    /// and its keywords. A missing description or keyword list counts as no match instead of
    /// throwing.
    /// </summary>
    private static bool IsTermPresent(PackageListItem item, string term)
    {
        return item.LatestPackage.DisplayName.Contains(term, StringComparison.OrdinalIgnoreCase) 
               || item.LatestPackage.GmPackageConfig?.ShortDescription?.Contains(term, StringComparison.OrdinalIgnoreCase) == true
               || item.LatestPackage.Keywords?.Any(keyword => keyword.Contains(term, StringComparison.OrdinalIgnoreCase)) == true;
    }

    protected override GUIBase CreateItemGadget()
    {
        return new PackageItemGadget();
    }

    /// <summary>
    /// A null item leaves the gadget as it was. Only PackageItemGadget instances are filled; any
    /// other gadget type is ignored.
    /// </summary>
    protected override void InitItemGadget(GUIBase _gadget, PackageListItem _item, bool _itemNewThisTime)
    {
        if (_item == null)
        {
            return;
        }

        if (_gadget is PackageItemGadget itemGadget)
        {
            itemGadget.Init(_item);
        }
    }

    public PackagesListbox() : base(false)
    {
        DeselectOnClick = false;
    }

    /// <summary>
    /// A row gadget that can be reused for different items, so Init resets its captions and states
    /// from the item passed each time, and its event handlers read the field that holds the current
    /// item.
    /// </summary>
    private class PackageItemGadget : Grid
    {
        private PackageListItem mItem;
        private CheckBox mCheckbox;
        private Image mIcon;
        private Label mNameLabel, mDescLabel, mLatestVersion, mInstalledVersion;
        
        private ContextMenu mContextMenu;
        private bool mSubscribedToPackageEvents;

        /// <summary>
        /// Rebuilt from the installed bundle on every read. It is null when the item has no
        /// installed package or no bundle is found for its name, and that null makes
        /// OnCheckboxUpdated do nothing.
        /// </summary>
        private PluginToLoad mPluginLoadItem {
            get {
                if (mItem.InstalledPackage == null)
                {
                    return null;
                }
                if (!PluginPackageInstaller.TryGetBundleFromPackageName(mItem.InstalledPackage.PackageName,
                        out GmBundle bundle))
                {
                    return null;
                }
                return PluginToLoad.FromBundle(bundle); 
            }
        } 
        /// <summary>
        /// Loads the content layout and then the menu layout into this grid, looking up the named
        /// children after each. Either menu entry may be missing from the layout, so its click
        /// handler is attached only when the entry is found.
        /// </summary>
        public PackageItemGadget()
        {
            StyleName = "pman_pkgitem_grid";
            LayoutManager.AddLayout(this, LayoutManager.RetrieveLayoutID("PkgMan_PackageListItem_Content"));

            mCheckbox = FindGadget<CheckBox>("checkbox");
            mIcon = FindGadget<Image>("icon");
            mNameLabel = FindGadget<Label>("name");
            mDescLabel = FindGadget<Label>("description");
            mLatestVersion = FindGadget<Label>("version_latest");
            mInstalledVersion = FindGadget<Label>("version_installed");
            
            mCheckbox.OnUpdated.DoEveryTime(OnCheckboxUpdated);
            
            LayoutManager.AddLayout(this, LayoutManager.RetrieveLayoutID("PkgMan_PackageListItem_Menu"));
            mContextMenu = FindGadget<ContextMenu>("package_item_menu");
            ContextMenu = mContextMenu;
            
            MenuEntry toggleNotifications = mContextMenu.FindGadget<MenuEntry>("toggle_notifications");
            if (toggleNotifications != null)
            {
                toggleNotifications.OnButtonClick.DoEveryTime(OnNotificationsButtonToggled);
            }

            MenuEntry toggleAutoUpdates = mContextMenu.FindGadget<MenuEntry>("toggle_auto_updates");
            if (toggleAutoUpdates != null)
            {
                toggleAutoUpdates.OnButtonClick.DoEveryTime(OnAutoUpdatesButtonToggled);
            }
        }

        /// <summary>
        /// Must run before any menu toggle or event handler fires, since those dereference the
        /// stored item.
        /// </summary>
        public void Init(PackageListItem _item)
        {
            mItem = _item;

            mNameLabel.Caption = _item.LatestPackage.DisplayName;
            mDescLabel.Caption = _item.LatestPackage.GmPackageConfig?.ShortDescription ?? string.Empty;
            string latestVersion = _item.LatestPackage.Version?.ToString() ?? "Latest version not available";
            mLatestVersion.Caption = latestVersion;
            mLatestVersion.ToolTipLocalisationCaption = "PackageMan_LatestVersionArg";
            mLatestVersion.ToolTipLocalisationArguments = new []{latestVersion};

            // The column layout array is edited in place and assigned back afterwards. Column 0
            // becomes 30 in fixed mode for an installed plugin. It is replaced by 0 in Fill mode
            // if that plugin's bundle is missing while the core plugins error queue has entries.
            // Non-plugins also get 0 in Fill mode.
            GridLayout[] layout = GridColumnLayout;
            if (PluginPackageInstaller.IsPackageAPlugin(_item.LatestPackage.PackageName))
            {
                // A plugin that is not installed cannot be toggled, so its checkbox is disabled.
                if (_item.InstalledPackage == null)
                {
                    EnableItemLabels(true);
                    mCheckbox.RequestDisabled = true;
                }
                else
                {
                    layout[0] = new GridLayout(30f, eGridLayoutMode.eGridLayoutMode_FixedLength);
                    if (!PluginPackageInstaller.TryGetBundleFromPackageName(
                            _item.LatestPackage.PackageName, out var bundle))
                    {
                        // A missing bundle is logged as an error only when the error queue is
                        // empty. When the queue has entries, the checkbox state is not touched and
                        // only the column is collapsed.
                        if (CorePlugins.CorePlugins.ErrorQueue.Any())
                        {
                            EnableItemLabels(true);
                            layout[0] = new GridLayout(0f, eGridLayoutMode.eGridLayoutMode_Fill);
                        }
                        else
                        {
                            Log.WriteLine(eLog.eLog_Error, "Unable to find bundle in " + _item.LatestPackage.PackageName);
                            EnableItemLabels(true);
                            mCheckbox.RequestDisabled = true;
                        }
                    }
                    else
                    {
                        // The checkbox reflects whether the plugin is currently in the plugin
                        // selector's load collection.
                        bool pluginIsActive = PluginSelectorModule.PluginsToLoad.Contains(mPluginLoadItem);
                        mCheckbox.RequestDisabled = false;
                        mCheckbox.SetChecked(pluginIsActive);
                    }
                }
            }
            else
            {
                EnableItemLabels(true);
                layout[0] = new GridLayout(0f, eGridLayoutMode.eGridLayoutMode_Fill);
            }
            GridColumnLayout = layout;

            // Shows the user-installed version when there is one, otherwise the version of a
            // bundled package with the same name. With neither, the installed-version label is
            // disabled.
            InstalledPackage installedBundleVersion = PackageMan.BundledPackages.FirstOrDefault(
                bundled => bundled.PackageName == _item.LatestPackage.PackageName);
            InstalledPackage packageToUse = _item.InstalledPackage ?? installedBundleVersion;
            if (packageToUse != null)
            {
                mInstalledVersion.RequestDisabled = false;
                string installedVersion = packageToUse.Version.ToString();
                mInstalledVersion.Caption = installedVersion;
                mInstalledVersion.ToolTipLocalisationCaption = "PackageMan_InstalledVersionArg";
                mInstalledVersion.ToolTipLocalisationArguments = new []{packageToUse.Version.ToString()};
            }
            else
            {
                mInstalledVersion.RequestDisabled = true;
            }

            // With an icon reference, the image takes the empty style and shows that frame;
            // without one, it falls back to the default icon style.
            var iconRef = PackageMan.GetPackageIcon(_item.LatestPackage);
            if (iconRef != null)
            {
                mIcon.StyleName = "pman_pkg_empty_icon";
                mIcon.SetFrame(iconRef);
            }
            else
            {
                mIcon.StyleName = "pman_pkg_default_icon";
            }

            SetUpdateNotificationLabel(_item);
            SetAutoUpdateLabel(_item);
            // Every later Init returns here before subscribing, so a reused row never adds a
            // second pair of handlers.
            if (mSubscribedToPackageEvents)
            {
                return;
            }
            mSubscribedToPackageEvents = true;
            // Subscribed once per row; the handlers read the item the row currently shows.
            PackageMan.OnPackageCompleteUpdate.DoEveryTime(delegate(UpdatePackagesResult result)
            {
                // The update event may arrive off the main thread, so the gadget changes are
                // deferred to it. Failed updates and updates of other packages are ignored.
                WindowManager.DoNowIfOnMainThreadOrDefer(delegate()
                {
                    if (!result.Success)
                    {
                        return;
                    }
                    if (result.Package.Name != mItem.LatestPackage.PackageName)
                    {
                        return;
                    }
                    EnableItemLabels(true);
                    mCheckbox.RequestDisabled = false;
                });
            });
            
            PackageMan.OnUninstallPackage.DoEveryTime(delegate(PackageSource source, PackageInfo package)
            {
                // Reference comparison: it only matches the exact InstalledPackage instance this
                // row currently shows.
                if (package == mItem.InstalledPackage)
                {
                    EnableItemLabels(true);
                    mCheckbox.RequestDisabled = true;
                }
            });
        }

        /// <summary>
        /// The label names the action the entry will take: disable when notifications are on,
        /// enable when they are off.
        /// </summary>
        private void SetUpdateNotificationLabel(PackageListItem _item)
        {
            MenuEntry toggleNotifications = mContextMenu?.FindGadget<MenuEntry>("toggle_notifications");
            if (toggleNotifications == null)
            {
                return;
            }

            bool enabled = PackageNotifierModule.AreNotificationsEnabledForPackage(_item.LatestPackage);
            toggleNotifications.LocalisedLabel = enabled ? "PackageMan_DisableUpdateNotifications" : "PackageMan_EnableUpdateNotifications";
        }
        
        private void SetAutoUpdateLabel(PackageListItem _item)
        {
            MenuEntry toggleAutoUpdates = mContextMenu?.FindGadget<MenuEntry>("toggle_auto_updates");
            if (toggleAutoUpdates == null)
            {
                return;
            }

            // Without a user-specified update provider, automatic updates count as off and the
            // entry offers to enable them.
            bool enabled = false;
            if (PackageMan.UserSpecifiedPackageUpdateProvider != null)
            {
                enabled = PackageMan.UserSpecifiedPackageUpdateProvider.AreAutomaticUpdatesEnabled(_item.PackageSource,
                    _item.LatestPackage.PackageName);
            }
            
            toggleAutoUpdates.LocalisedLabel = enabled ? "PackageMan_DisableAutomaticUpdates" : "PackageMan_EnableAutomaticUpdates";
        }

        /// <summary>
        /// Rows that are not installed plugins do nothing. The first toggle in the process shows
        /// the restart prompt before changing the load collection; later toggles only change the
        /// collection.
        /// </summary>
        private void OnCheckboxUpdated(bool state)
        {
            if (mPluginLoadItem == null)
            {
                return;
            }

            if (!PackagesListbox.hasShownRestartPrompt)
            {
                ShowRestartPrompt();
            }
            
            if (state)
            {
                PluginSelectorModule.AddItemToLoadCollection(mPluginLoadItem);
            }
            else
            {
                PluginSelectorModule.RemoveItemFromLoadCollection(mPluginLoadItem);
            }
        }

        private void ShowRestartPrompt()
        {
            PackagesListbox.hasShownRestartPrompt = true;
            // The flag is set before the dialog opens, and the dialog's result callback does
            // nothing.
            ConfirmDialog.ShowDialog("MessageDialog", _ => { }, "Plugin_RestartPrompt");
        }

        /// <summary>
        /// Flips the package's notification setting based on its current state, then refreshes the
        /// menu label to match.
        /// </summary>
        private void OnNotificationsButtonToggled()
        {
            PackageName packageName = mItem.LatestPackage.PackageName;
            if (PackageNotifierModule.AreNotificationsEnabledForPackage(mItem.LatestPackage))
            {
                PackageNotifierModule.DisableNotificationsForPackage(packageName);
            }
            else
            {
                PackageNotifierModule.EnableNotificationsForPackage(packageName);   
            }
            SetUpdateNotificationLabel(mItem);
        }
        
        /// <summary>
        /// With no update provider, the toggle does nothing and the label stays as it was.
        /// Otherwise the setting for this source and package is flipped and the label refreshed.
        /// </summary>
        private void OnAutoUpdatesButtonToggled()
        {
            if (PackageMan.UserSpecifiedPackageUpdateProvider == null)
            {
                return;
            }
            
            if (PackageMan.UserSpecifiedPackageUpdateProvider.AreAutomaticUpdatesEnabled(mItem.PackageSource, mItem.LatestPackage.PackageName))
            {
                PackageMan.UserSpecifiedPackageUpdateProvider.DisableAutomaticUpdates(mItem.PackageSource, mItem.LatestPackage.PackageName);
            }
            else
            {
                PackageMan.UserSpecifiedPackageUpdateProvider.EnableAutomaticUpdates(mItem.PackageSource, mItem.LatestPackage.PackageName);   
            }
            SetAutoUpdateLabel(mItem);
        }
        
        /// <summary>
        /// Passing true clears Deactivated on the name, description, both version labels and the
        /// icon, and false sets it on all of them; every call in this class passes true.
        /// </summary>
        private void EnableItemLabels(bool state)
        {
            mNameLabel.Deactivated = !state;
            mDescLabel.Deactivated = !state;
            mLatestVersion.Deactivated = !state;
            mInstalledVersion.Deactivated = !state;
            mIcon.Deactivated = !state;
        }
    }
}
