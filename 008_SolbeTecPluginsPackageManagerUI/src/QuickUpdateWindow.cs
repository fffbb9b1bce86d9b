/*
 * Shows a single-package update window that moves between three panels: available, updating and
 * done. The update button queues a PackageMan update when the window is idle or the last try
 * failed, and otherwise closes the window. mStatus records where the update stands, and
 * PackageMan's begin and complete events, matched by package name, drive the label, panel and
 * button changes. Handlers are attached in CreateWindow and removed when the window is destroyed.
 */
using System.Linq;
using Semver;
using SolbeTec.GUI;
using SolbeTec.GUI.Gadgets;
using SolbeTec.GUI.Layout;
using SolbeTec.GUI.Styles;
using SolbeTec.Plugins.PackageManager;

namespace SolbeTec.Plugins.PackageManagerUI
{
    class QuickUpdateWindow
    {
        private Window mWindow;

        private PackageSource mPackageSource;
        private PackageInfo mUpdatePackage;
        private SemVersion mTargetVersion;

        private GUIBase mAvailablePanel;
        private Label mLabelVersion;
        private GUIBase mUpdatingPanel;
        private Label mUpdatingLabel;
        private GUIBase mCompletePanel;
        private Label mResultLabel;
        private Image mResultIcon;
        private Button mUpdateButton;

        private eStatus mStatus;


        /// <summary>
        /// Returns null if the layout can't be created; otherwise it stores the source, package and
        /// target version that QueueUpdate will request, shows only the available panel and hooks
        /// up the button and PackageMan events.
        /// </summary>
        public Window CreateWindow(PackageSource packageSource, PackageInfo _package, SemVersion _updateVersion)
        {
            if (LayoutManager.CreateLayout("PackageMan_QuickUpdateWin").FirstOrDefault() is not Window window)
                return null;

            this.mPackageSource = packageSource;
            this.mUpdatePackage = _package;
            this.mTargetVersion = _updateVersion;

            mWindow = window;
            mWindow.Tag = this;
            mAvailablePanel = window.FindGadget("panel_available", true);
            mLabelVersion = window.FindGadget<Label>("label_version", true);
            mUpdatingPanel = window.FindGadget("panel_updating", true);
            mUpdatingLabel = window.FindGadget<Label>("label_updating", true);
            mCompletePanel = window.FindGadget("panel_done", true);
            mResultIcon = window.FindGadget<Image>("result_icon", true);
            mResultLabel = window.FindGadget<Label>("label_result", true);
            mUpdateButton = window.FindGadget<Button>("btn_update", true);

            mUpdatingPanel.RequestDisabled = true;
            mCompletePanel.RequestDisabled = true;

            mLabelVersion.Caption = _updateVersion.ToString();

            // The package's display name is passed as the localisation argument for the window's
            // text.
            mWindow.LocaliseArgs = new string[]{ _package.DisplayName };

            mUpdateButton.OnButtonClick.DoEveryTime(() =>
            {
                // Idle means nothing is queued yet, and UpdateFailed means the button reads try
                // again; after a success the same button reads close, so a click closes the
                // window.
                if (mStatus == eStatus.Idle || mStatus == eStatus.UpdateFailed)
                {
                    QueueUpdate();
                }
                else
                {
                    mWindow.Close(eWindowCloseReason.Code);
                }
            });

            PackageMan.OnPackageCompleteUpdate.DoEveryTime(OnPackageUpdateCompleted);
            PackageMan.OnUpdatePackagesBegin.DoEveryTime(OnPackageUpdateBegin);

            mWindow.OnDestroyed.DoEveryTime(_g =>
            {
                PackageMan.OnPackageCompleteUpdate.Remove(OnPackageUpdateCompleted);
                PackageMan.OnUpdatePackagesBegin.Remove(OnPackageUpdateBegin);
            });

            return (mWindow);
        }


        private bool OnPackageUpdateBegin(PackageName packageName, Semver.SemVersion packageVersion)
        {
            // Only the package name is checked, not mStatus, so a begin event for this package
            // changes the label whether or not this window queued the update.
            if (packageName != mUpdatePackage.PackageName)
                return (true);

            mUpdatingLabel.LocalisationCaption = "PackageMan_Updating";
            mStatus = eStatus.Updating;

            return (true);
        }


        private void OnPackageUpdateCompleted(UpdatePackagesResult result)
        {
            // Results are ignored unless this window is waiting on an update, so a later update of
            // the same package can't overwrite a window that has already finished.
            if (mStatus != eStatus.UpdateQueued && mStatus != eStatus.Updating)
                return;

            if (result.Request.Name != mUpdatePackage.PackageName)
                return;

            // Gadget changes are wrapped in a PostLayoutEvent and passed to WindowManager so they
            // run on the main thread, either now or deferred.
            WindowManager.DoNowIfOnMainThreadOrDefer(new PostLayoutEvent(() =>
            {
                mUpdatingPanel.RequestDisabled = true;
                mCompletePanel.RequestDisabled = false;
                // QueueUpdate deactivated the button; it comes back labelled either close or try
                // again.
                mUpdateButton.Deactivated = false;

                if (result.Success)
                {
                    mStatus = eStatus.UpdateSuccess;
                    mUpdateButton.LocalisedLabel = "Window_Close";
                    mResultLabel.LocalisationCaption = "PackageMan_UpdateSuccessful";
                    mResultIcon.StyleName = "pman_icon_tick";
                }
                else
                {
                    mStatus = eStatus.UpdateFailed;
                    mUpdateButton.LocalisedLabel = "PackageMan_TryAgain";
                    mResultLabel.LocalisationCaption = "PackageMan_UpdateFailed";
                    mResultIcon.StyleName = "pman_icon_cross";
                }
            }));
        }


        private void QueueUpdate()
        {
            mAvailablePanel.RequestDisabled = true;
            // The done panel is hidden as well because a retry after a failure starts from the
            // done view.
            mCompletePanel.RequestDisabled = true;
            mUpdatingPanel.RequestDisabled = false;
            // The button stays inactive until the completion handler turns it back on.
            mUpdateButton.Deactivated = true;

            mUpdatingLabel.LocalisationCaption = "PackageMan_UpdateQueued";
            mStatus = eStatus.UpdateQueued;
            PackageMan.QueuePackageUpdate(new PackageUpdateRequest(mPackageSource, mUpdatePackage.PackageName, mTargetVersion));
        }
    }
}
