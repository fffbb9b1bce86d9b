/*
 * Builds a window listing several pending package updates, one row per PkgUpdateItem, each row
 * with a checkbox, version labels and status icons. Clicking the update button queues a PackageMan
 * update for every checked, active row and then locks all checkboxes. Each row then follows
 * PackageMan's begin and complete events, matched by package name: the spinner shows while the
 * package updates, and a tick or cross shows the result. Once no row is still queued or updating,
 * rows that did not succeed are unlocked, and the button is re-enabled if any active row is
 * checked. The event handlers are attached in CreateWindow and detached when the window is
 * destroyed.
 */
using System.Collections.Generic;
using System.Linq;
using static SolbeTec.Plugins.PackageManagerUI.PackageNotifierModule;
using SolbeTec.GUI;
using SolbeTec.GUI.Gadgets;
using SolbeTec.GUI.Layout;
using SolbeTec.GUI.Styles;
using SolbeTec.Plugins.PackageManager;


namespace SolbeTec.Plugins.PackageManagerUI
{
    class MultiUpdateWindow
    {
        /// <summary>
        /// Gadget stays null when the row layout can't be created, so callers must check it before
        /// using any other field of the row.
        /// </summary>
        class PkgItemEntry
        {
            public GUIBase Gadget;

            private PkgUpdateItem updateItem;


            public PackageSource PackageSource => updateItem.packageSource;
            public PackageInfo PackageInfo => updateItem.packageInfo;
            public Semver.SemVersion UpdateVersion => updateItem.updateVersion;

            public CheckBox Checkbox;
            public Image SpinnerIcon;
            public Image ResultIcon;
            public Label NameLabel;
            public Label ScopeLabel;
            public Label CurrentVersionLabel;
            public Label UpdateVersionLabel;
            public Label PackageLabel;

            public eStatus Status;


            public PkgItemEntry(PkgUpdateItem item)
            {
                // When the layout yields no GUIBase, the constructor stops here and every field,
                // updateItem included, keeps its default value.
                if (LayoutManager.CreateLayout("PMan_MultiUpdate_Item2").FirstOrDefault() is not GUIBase layout)
                    return;

                Gadget = layout;

                updateItem = item;
                Checkbox = layout.FindGadget<CheckBox>("checkbox", true);
                SpinnerIcon = layout.FindGadget<Image>("spinner_icon", true);
                ResultIcon = layout.FindGadget<Image>("result_icon", true);
                NameLabel = layout.FindGadget<Label>("label_name", true);
                ScopeLabel = layout.FindGadget<Label>("label_scope", true);
                CurrentVersionLabel = layout.FindGadget<Label>("label_current_version", true);
                UpdateVersionLabel = layout.FindGadget<Label>("label_available_version", true);
                PackageLabel = layout.FindGadget<Label>("label_package", true);

                // Spinner and result icon start hidden; the begin and complete handlers show them.
                SpinnerIcon.RequestDisabled = true;
                ResultIcon.RequestDisabled = true;
                ResultIcon.HandleMouseEvents = true;

                NameLabel.Caption = PackageInfo.DisplayName;
                ScopeLabel.Caption = PackageInfo.PackageName.Scope;
                CurrentVersionLabel.Caption = PackageInfo.Version.ToString();
                UpdateVersionLabel.Caption = UpdateVersion.ToString();
                PackageLabel.Caption = PackageSource.Name;
            }
        }

        
        private Window mWindow;
        private StackPanel mItemStack;
        private Button mButtonUpdate;

        /// <summary>
        /// Holds only rows whose layout was created, in the order of the list given to
        /// CreateWindow; lookups by package name take the first match.
        /// </summary>
        private List<PkgItemEntry> mItems;


        /// <summary>
        /// Returns null if the window layout can't be created, before any state is set or handler
        /// attached; otherwise it returns the window with this object stored in its Tag.
        /// </summary>
        public Window CreateWindow(List<PkgUpdateItem> _packages)
        {
            if (LayoutManager.CreateLayout("PMan_MultiUpdateWin").FirstOrDefault() is not Window window)
                return null;

            mWindow = window;
            mWindow.Tag = this;
            mItemStack = window.FindGadget<StackPanel>("item_stack", true);
            mButtonUpdate = window.FindGadget<Button>("btn_update", true);

            mItems = new List<PkgItemEntry>();
            foreach (PkgUpdateItem item in _packages)
            {
                PkgItemEntry itemEntry = new PkgItemEntry(item);
                if (itemEntry.Gadget == null)
                    continue;

                mItems.Add(itemEntry);
                // Every row starts checked, and the handler below recomputes the button after each
                // checkbox change, deactivating it when no active row is checked.
                itemEntry.Checkbox.SetChecked(true);
                itemEntry.Checkbox.OnUpdated.DoEveryTime(_checked =>
                {
                    var anyChecked = mItems.Any(_item => _item.Checkbox.Checked && !_item.Checkbox.Deactivated);
                    mButtonUpdate.Deactivated = !anyChecked;
                });

                mItemStack.AddChildGadget(itemEntry.Gadget);
            }

            mButtonUpdate.OnButtonClick.DoEveryTime(() =>
            {
                mButtonUpdate.LocalisedLabel = "PackageMan_Updating";
                mButtonUpdate.Deactivated = true;
                foreach (PkgItemEntry itemEntry in mItems)
                {
                    if (itemEntry.Checkbox.Checked && !itemEntry.Checkbox.Deactivated)
                    {
                        PackageUpdateRequest request = new PackageUpdateRequest(itemEntry.PackageSource, itemEntry.PackageInfo.PackageName, itemEntry.UpdateVersion);
                        itemEntry.Status = eStatus.UpdateQueued;
                        itemEntry.ResultIcon.RequestDisabled = true;
                        PackageMan.QueuePackageUpdate(request);
                    }

                    // Every checkbox, checked or not, is locked so the selection can't change
                    // while updates run; only the completion handler unlocks them.
                    itemEntry.Checkbox.Deactivated = true;
                }
            });

            PackageMan.OnPackageCompleteUpdate.DoEveryTime(OnPackageUpdateCompleted);
            PackageMan.OnUpdatePackagesBegin.DoEveryTime(OnPackageUpdateBegin);

            // Detaches the PackageMan handlers so the manager stops calling into this object once
            // its window is gone.
            mWindow.OnDestroyed.DoEveryTime(_g =>
            {
                PackageMan.OnPackageCompleteUpdate.Remove(OnPackageUpdateCompleted);
                PackageMan.OnUpdatePackagesBegin.Remove(OnPackageUpdateBegin);
            });

            return (mWindow);
        }


        private bool OnPackageUpdateBegin(PackageName packageName, Semver.SemVersion packageVersion)
        {
            // mItems is null until CreateWindow has built the rows, hence the null-conditional; a
            // name not in the list leaves the window unchanged.
            var updateItem = mItems?.FirstOrDefault(_item => packageName == _item.PackageInfo.PackageName);
            if (updateItem != null)
            {
                updateItem.SpinnerIcon.RequestDisabled = false;
                updateItem.Status = eStatus.Updating;
            }

            return (true);
        }


        private void OnPackageUpdateCompleted(UpdatePackagesResult result)
        {
            var updateItem = mItems?.FirstOrDefault(_item => result.Request.Name == _item.PackageInfo.PackageName);
            if (updateItem != null)
            {
                // Gadget changes are wrapped in a PostLayoutEvent and passed to WindowManager so
                // they run on the main thread, either now or deferred.
                WindowManager.DoNowIfOnMainThreadOrDefer(new PostLayoutEvent(() =>
                {
                    updateItem.SpinnerIcon.RequestDisabled = true;
                    if (result.Success)
                    {
                        updateItem.ResultIcon.StyleName = "pman_icon_tick";
                        updateItem.UpdateVersionLabel.StyleName = "pman_label_green";
                        updateItem.Status = eStatus.UpdateSuccess;
                    }
                    else
                    {
                        updateItem.ResultIcon.StyleName = "pman_icon_cross";
                        updateItem.Status = eStatus.UpdateFailed;
                    }
                    updateItem.ResultIcon.RequestDisabled = false;

                    // Finished means each row is either Idle or at or past UpdateSuccess in
                    // eStatus. Example: if row A succeeds while row B is still Updating, nothing
                    // is unlocked; once B fails, the block runs, B's checkbox is unlocked, and
                    // because B is still checked the button comes back.
                    var allfinished = mItems.All(_item => _item.Status == eStatus.Idle || _item.Status >= eStatus.UpdateSuccess);
                    if (allfinished)
                    {
                        mButtonUpdate.LocalisedLabel = "PackageMan_MultiUpdateTitle";
                        foreach (PkgItemEntry entry in mItems)
                        {
                            // Successful rows stay locked so they can't be queued again, while
                            // failed rows keep their check, so a second click retries them.
                            if (entry.Status != eStatus.UpdateSuccess)
                                entry.Checkbox.Deactivated = false;
                        }

                        var anyChecked = mItems.Any(_item => _item.Checkbox.Checked && !_item.Checkbox.Deactivated);
                        mButtonUpdate.Deactivated = !anyChecked;
                    }
                }));
            }
        }
    }
}
