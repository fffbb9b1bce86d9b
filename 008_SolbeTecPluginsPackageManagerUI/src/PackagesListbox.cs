/*
 * Shows packages as rows that can be filtered by whitespace-separated search terms and are ordered
 * by display name, each drawn by a nested grid gadget with name, description, version labels,
 * icon, a plugin-load checkbox and a context menu. Setting SearchText requests a refresh,
 * SortFilterItems narrows and orders the items, and CreateItemGadget and InitItemGadget build and
 * fill each row. Rows listen to package-manager update and uninstall events and to two
 * context-menu toggles. Ticking or unticking a row's checkbox adds or removes that plugin from the
 * plugin selector's load collection. A static flag shared by all rows makes the restart prompt
 * appear only once.
 */
namespace SolbeTec.Plugins.PackageManagerUI
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using SolbeTec.GUI;
    using SolbeTec.GUI.Gadgets;
    using SolbeTec.GUI.Layout;
    using SolbeTec.GUI.Styles;
    using SolbeTec.Core.Utils;
    using SolbeTec.Plugins;
    using SolbeTec.Plugins.Loading;
    using SolbeTec.Plugins.PackageManager;
    using SolbeTec.Plugins.PluginSelector;
    using CorePlugins;
    using CorePlugins.ErrorHandling;
    using Log = SolbeTec.Core.Utils.Log;

    class PackagesListbox : DataListBox<PackageListItem>
    {
        /// <summary>
        /// Static, so it is shared by every row gadget: once ShowRestartPrompt sets it, no row's
        /// checkbox change shows the prompt again.
        /// </summary>
        static bool hasShownRestartPrompt;

        string mSearchText;
        public string SearchText
        {
            get => mSearchText;
            set
            {
                // Assigning the same text again does not trigger a refresh.
                if (value != mSearchText)
                {
                    mSearchText = value;
                    RequestRefresh();
                }
            }
        }

        protected override int RowHeight()
        {
            // 64 logical pixels scaled by the DPI factor; a factor of 1.5 gives 96.
            return (int)(64 * DPIPixelToScreenConversion);
        }

        /// <summary>
        /// Each term adds another Where, so the terms combine as AND. For example "is:installed
        /// foo" keeps only installed packages whose name, short description or a keyword contains
        /// "foo". Ordering is applied after filtering, and the result stays a deferred query.
        /// </summary>
        protected override IEnumerable<PackageListItem> SortFilterItems(
            IEnumerable<PackageListItem> _in)
        {
            IEnumerable<PackageListItem> out_ = _in;

            // ignore whitespace search filters
            if (!string.IsNullOrEmpty(SearchText))
            {
                // Split() with no arguments splits on whitespace, and runs of spaces produce empty
                // strings that are dropped here, so a whitespace-only search yields no terms and
                // filters nothing.
                var terms = SearchText
                    .Split()
                    .Where(s => !string.IsNullOrEmpty(s))
                    .ToList();

                foreach (var term in terms)
                {
                    // first try evaluating special operators. An operator is one <name>:<verb> pair
                    // e.g. is:installed
                    string[] tokens = term.Split(':', StringSplitOptions.RemoveEmptyEntries);
                    // "is:installed" gives two tokens. Only the first two are read, so
                    // "is:installed:x" still counts as the operator. ":x" collapses to one token
                    // and is searched as plain text.
                    bool filteredByOperator = false;
                    if (tokens.Length > 1)
                    {
                        // Lowercasing makes operators case-insensitive, so "IS:Installed" also
                        // matches. Any other name:verb pair, such as "by:foo", is not recognised
                        // and is searched as the literal text "by:foo".
                        string name = tokens[0].ToLower();
                        string verb = tokens[1].ToLower();
                        if (name == "is" && verb == "installed")
                        {
                            filteredByOperator = true;
                            out_ = out_.Where(_item => _item.InstalledPackage != null);
                        }
                    }

                    // evaluate plaintext searches.
                    if (!filteredByOperator && !string.IsNullOrEmpty(term))
                    {
                        // The lambda captures the foreach variable, which is a new variable on
                        // each iteration, so each deferred filter keeps its own term when the
                        // query runs later.
                        out_ = out_.Where(_item =>
                            MatchesText(_item, term));
                    }
                }
            }

            // Order by then order by/then by allow deterministic ordering of packages for
            // equal values of the first ordering property
            out_ = out_
                .OrderBy(_item => _item.LatestPackage.DisplayName)
                .ThenBy(_item => _item.LatestPackage.PackageName.ScopedName);

            // Ties on display name are broken by scoped name, so packages with equal display names
            // keep a stable order between refreshes.
            return out_;
        }

        static bool MatchesText(PackageListItem item, string term)
        {
            // Checks run in order and stop at the first match, so description and keywords are
            // only read when the display name does not match.
            return MatchesDisplayName(item, term) || MatchesShortDescription(item, term) || MatchesKeywords(item, term);
        }

        static bool MatchesDisplayName(PackageListItem item, string term)
        {
            return item.LatestPackage.DisplayName.Contains(term, StringComparison.OrdinalIgnoreCase);
        }

        static bool MatchesShortDescription(PackageListItem item, string term)
        {
            // A missing config or description yields null, and "== true" turns that into false
            // rather than a match.
            return item.LatestPackage.GmPackageConfig?.ShortDescription?.Contains(term, StringComparison.OrdinalIgnoreCase) == true;
        }

        static bool MatchesKeywords(PackageListItem item, string term)
        {
            // A package with no keyword list never matches on keywords.
            var keywords = item.LatestPackage.Keywords;
            if (keywords == null)
                return false;

            return keywords.Any((keyword) =>
                keyword.Contains(term, StringComparison.OrdinalIgnoreCase)
            );
        }

        protected override GUIBase CreateItemGadget() =>
            new PackageItemGadget();

        protected override void InitItemGadget(GUIBase _gadget, PackageListItem _item,
            bool _itemNewThisTime)
        {
            // A null item leaves the gadget showing whatever it held before.
            if (_item is null)
                return;

            // Only row gadgets made by CreateItemGadget are filled; any other gadget type is
            // ignored.
            if (_gadget is PackageItemGadget item)
                item.Init(_item);
        }

        public PackagesListbox()
            : base(false)
        {
            DeselectOnClick = false;
        }


        /// <summary>
        /// One list row. The content layout must be added before its gadgets are looked up, and the
        /// menu layout before the context menu is looked up. Init can be called again with a
        /// different item because it overwrites each caption it sets.
        /// </summary>
        class PackageItemGadget : Grid
        {
            PackageListItem mItem;

            CheckBox mCheckbox;
            Image mIcon;

            Label mNameLabel;
            Label mDescLabel;
            Label mLatestVersion;
            Label mInstalledVersion;
            ContextMenu mContextMenu;

            /// <summary>
            /// Recomputed on every access. It is null when nothing is installed or no bundle is
            /// found for the installed package. If the install is deferred, it keeps the bundle's
            /// name and author but takes the version from the installed package.
            /// </summary>
            PluginToLoad mPluginLoadItem => mItem.InstalledPackage is null
                ? null
                : PluginPackageInstaller.TryGetBundleFromPackageName(mItem.InstalledPackage.PackageName, out var bundle)
                    ? PluginManager.IsPluginInstallDeferred(mItem.InstalledPackage.PackageName.ScopedName)
                        ? new PluginToLoad(PluginToLoad.FromBundle(bundle).Name, PluginToLoad.FromBundle(bundle).Author, mItem.InstalledPackage.Version)
                        : PluginToLoad.FromBundle(bundle)
                    : null;

            public PackageItemGadget()
            {
                StyleName = "pman_pkgitem_grid";

                // The name "PkgMan_PackageListItem_Content" must match a registered layout,
                // because every FindGadget call below looks inside it.
                LayoutManager.AddLayout(this, LayoutManager.RetrieveLayoutID("PkgMan_PackageListItem_Content"));

                mCheckbox = FindGadget<CheckBox>("checkbox", ReportMissing: true);
                mIcon = FindGadget<Image>("icon", ReportMissing: true);
                mNameLabel = FindGadget<Label>("name", ReportMissing: true);
                mDescLabel = FindGadget<Label>("description", ReportMissing: true);
                mLatestVersion = FindGadget<Label>("version_latest", ReportMissing: true);
                mInstalledVersion = FindGadget<Label>("version_installed", ReportMissing: true);

                // disabled checkbox still needs to display updated, so can't add change event in layout
                mCheckbox.OnUpdated.DoEveryTime(OnCheckboxUpdated);

                LayoutManager.AddLayout(this, LayoutManager.RetrieveLayoutID("PkgMan_PackageListItem_Menu"));

                mContextMenu = FindGadget<ContextMenu>("package_item_menu", ReportMissing: true);
                ContextMenu = mContextMenu;

                // If a menu entry is missing from the layout, its toggle is simply never wired up.
                var notifierItem = mContextMenu.FindGadget<MenuEntry>("toggle_notifications", true);
                if (notifierItem != null)
                    notifierItem.OnButtonClick.DoEveryTime(OnNotificationsButtonToggled);

                var autoUpdatesItem = mContextMenu.FindGadget<MenuEntry>("toggle_auto_updates", true);
                if (autoUpdatesItem != null)
                    autoUpdatesItem.OnButtonClick.DoEveryTime(OnAutoUpdatesButtonToggled);

                // These are package-manager-wide events, so every row receives every event. The
                // handlers check mItem because an event can arrive before Init has run.
                PackageMan.OnPackageCompleteUpdate.DoEveryTime(OnPackageUpdateCompleted);
                PackageMan.OnUninstallPackage.DoEveryTime(OnPackageUninstalled);
            }

            /// <summary>
            /// Fills the row from the item. The branches decide whether the checkbox is usable and
            /// whether the first column is 30 pixels wide, for an installed plugin with a bundle,
            /// or a zero Star column, for non-plugins or bundle errors while the error queue has
            /// entries.
            /// </summary>
            public void Init(PackageListItem _item)
            {
                mItem = _item;

                mNameLabel.Caption = _item.LatestPackage.DisplayName;
                mDescLabel.Caption = _item.LatestPackage.GmPackageConfig?.ShortDescription ?? string.Empty;

                // A missing latest version shows fallback text, and the same text goes into the
                // tooltip argument.
                string latestString = _item.LatestPackage.Version?.ToString() ?? "Latest version not available";
                mLatestVersion.Caption = latestString;
                mLatestVersion.ToolTipLocalisationCaption = "PackageMan_LatestVersionArg";
                mLatestVersion.ToolTipLocalisationArguments = new[] { latestString };

                // A copy is edited in the branches below and only takes effect when it is assigned
                // back to GridColumnLayout after them.
                var columnLayout = GridColumnLayout;

                bool isPlugin = PluginPackageInstaller.IsPackageAPlugin(_item.LatestPackage.PackageName);
                if (isPlugin)
                {
                    // A plugin that is not installed cannot be toggled, so its checkbox is
                    // disabled.
                    if (_item.InstalledPackage is null)
                    {
                        EnableItemLabels(true);
                        mCheckbox.RequestDisabled = true;
                    }
                    else
                    {
                        columnLayout[0] = new GridLayout(30f, eGridLayoutMode.Pixels);

                        // This looks up the bundle by the latest package's name, while
                        // mPluginLoadItem looks it up by the installed package's name.
                        if (!PluginPackageInstaller.TryGetBundleFromPackageName(_item.LatestPackage.PackageName, out var _))
                        {
                            // When the error queue has entries, the checkbox is left in its
                            // current state and the first column switches to a zero Star layout.
                            // Without queued errors, the missing bundle is logged and the checkbox
                            // is disabled.
                            if (CorePlugins.ErrorQueue.Any())
                            {
                                EnableItemLabels(true);
                                columnLayout[0] = new GridLayout(0f, eGridLayoutMode.Star);
                            }
                            else
                            {
                                Log.WriteLine(eLog.Error, $"Unable to find bundle in {_item.LatestPackage.PackageName}");
                                EnableItemLabels(true);
                                mCheckbox.RequestDisabled = true;
                            }
                        }
                        else
                        {
                            // The box starts ticked when this plugin is already in the selector's
                            // load list.
                            bool doesBundleExist = PluginSelectorModule.PluginsToLoad.Contains(mPluginLoadItem);
                            mCheckbox.RequestDisabled = false;
                            mCheckbox.SetChecked(doesBundleExist);
                        }
                    }
                }
                else
                {
                    EnableItemLabels(true);
                    columnLayout[0] = new GridLayout(0f, eGridLayoutMode.Star);
                }

                // update column width
                GridColumnLayout = columnLayout;

                // If the package is not installed, the installed label falls back to a bundled
                // package with the same name. If there is neither, the label is disabled.
                var bundledPackage = PackageMan.BundledPackages.FirstOrDefault(bundled => bundled.PackageName == _item.LatestPackage.PackageName);
                var installedandbundled = _item.InstalledPackage ?? bundledPackage;

                if (installedandbundled is not null)
                {
                    mInstalledVersion.RequestDisabled = false;
                    string installedString = installedandbundled.Version.ToString();
                    mInstalledVersion.Caption = installedString;
                    mInstalledVersion.ToolTipLocalisationCaption = "PackageMan_InstalledVersionArg";
                    mInstalledVersion.ToolTipLocalisationArguments = new[] { installedandbundled.Version.ToString() };
                }
                else
                {
                    mInstalledVersion.RequestDisabled = true;
                }

                // With an icon, the empty-icon style is used and the icon is drawn as frame 0.
                // Without one, the default icon style is used.
                var iconRef = PackageMan.GetPackageIcon(_item.LatestPackage);
                if (iconRef is not null)
                {
                    mIcon.StyleName = "pman_pkg_empty_icon";
                    mIcon.SetFrame(iconRef, 0, Src: null);
                }
                else
                {
                    mIcon.StyleName = "pman_pkg_default_icon";
                }

                SetUpdateNotificationLabel(_item);
                SetAutoUpdateLabel(_item);
            }

            /// <summary>
            /// The UI change runs on the main thread. Failed updates, updates for other packages,
            /// and rows with no item yet are ignored. The match is on the latest package's name.
            /// </summary>
            void OnPackageUpdateCompleted(UpdatePackagesResult result)
            {
                WindowManager.DoNowIfOnMainThreadOrDefer(() => {
                    if (mItem == null)
                    {
                        return;
                    }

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
            }

            /// <summary>
            /// Reacts only when the uninstalled package equals this row's installed package, and
            /// then disables the checkbox.
            /// </summary>
            void OnPackageUninstalled(PackageSource source, PackageInfo package)
            {
                if (mItem == null)
                    return;

                if (package == mItem.InstalledPackage)
                {
                    EnableItemLabels(true);
                    mCheckbox.RequestDisabled = true;
                }
            }

            /// <summary>
            /// The label names the opposite action: when notifications are on, it offers to disable
            /// them.
            /// </summary>
            void SetUpdateNotificationLabel(PackageListItem _item)
            {
                var menu = mContextMenu?.FindGadget<MenuEntry>("toggle_notifications", true);
                if (menu == null)
                    return;

                var notificationsEnabled = PackageNotifierModule.AreNotificationsEnabledForPackage(_item.LatestPackage);

                menu.LocalisedLabel = notificationsEnabled
                    ? "PackageMan_DisableUpdateNotifications"
                    : "PackageMan_EnableUpdateNotifications";
            }

            void SetAutoUpdateLabel(PackageListItem _item)
            {
                var menu = mContextMenu?.FindGadget<MenuEntry>("toggle_auto_updates", true);
                if (menu == null)
                    return;

                // Without an update provider this stays false, so the menu offers to enable
                // automatic updates.
                var autoUpdateEnabled = false;
                if (PackageMan.UserSpecifiedPackageUpdateProvider != null)
                    autoUpdateEnabled = PackageMan.UserSpecifiedPackageUpdateProvider.AreAutomaticUpdatesEnabled(_item.PackageSource, _item.LatestPackage.PackageName);

                menu.LocalisedLabel = autoUpdateEnabled
                    ? "PackageMan_DisableAutomaticUpdates"
                    : "PackageMan_EnableAutomaticUpdates";
            }

            /// <summary>
            /// Rows with no loadable plugin ignore checkbox changes. The first change in any row
            /// shows the restart prompt before the load collection is updated.
            /// </summary>
            void OnCheckboxUpdated(bool state)
            {
                if (mPluginLoadItem is null)
                    return;

                if (!hasShownRestartPrompt)
                    ShowRestartPrompt();

                if (state)
                    // only toggle local add/remove load items. PluginSelector module has callbacks to add/remove from PluginManager
                    PluginSelectorModule.AddItemToLoadCollection(mPluginLoadItem);
                else
                    PluginSelectorModule.RemoveItemFromLoadCollection(mPluginLoadItem);
            }

            void ShowRestartPrompt()
            {
                // The flag is set before the dialog opens, so a second checkbox change made while
                // the dialog is showing does not open it again. The dialog's callback does
                // nothing.
                hasShownRestartPrompt = true;
                ConfirmDialog.ShowDialog("MessageDialog",
                    (_) => {},
                    "Plugin_RestartPrompt",
                    null, null, true);
            }

            /// <summary>
            /// Flips the per-package notification setting, then refreshes the menu label to offer
            /// the reverse action.
            /// </summary>
            void OnNotificationsButtonToggled()
            {
                var source = mItem.LatestPackage.PackageName;
                if (PackageNotifierModule.AreNotificationsEnabledForPackage(mItem.LatestPackage))
                    PackageNotifierModule.DisableNotificationsForPackage(source);
                else
                    PackageNotifierModule.EnableNotificationsForPackage(source);

                SetUpdateNotificationLabel(mItem);
            }

            /// <summary>
            /// Without an update provider, the click does nothing and the label is left unchanged.
            /// </summary>
            void OnAutoUpdatesButtonToggled()
            {
                if (PackageMan.UserSpecifiedPackageUpdateProvider == null)
                    return;

                var autoUpdateEnabled = PackageMan.UserSpecifiedPackageUpdateProvider.AreAutomaticUpdatesEnabled(mItem.PackageSource, mItem.LatestPackage.PackageName);
                if (autoUpdateEnabled)
                    PackageMan.UserSpecifiedPackageUpdateProvider.DisableAutomaticUpdates(mItem.PackageSource, mItem.LatestPackage.PackageName);
                else
                    PackageMan.UserSpecifiedPackageUpdateProvider.EnableAutomaticUpdates(mItem.PackageSource, mItem.LatestPackage.PackageName);

                SetAutoUpdateLabel(mItem);
            }

            /// <summary>
            /// Every call shown passes true, which clears Deactivated on all five gadgets.
            /// </summary>
            void EnableItemLabels(bool state)
            {
                mNameLabel.Deactivated = !state;
                mDescLabel.Deactivated = !state;
                mLatestVersion.Deactivated = !state;
                mInstalledVersion.Deactivated = !state;
                mIcon.Deactivated = !state;
            }
        }
    }
}
