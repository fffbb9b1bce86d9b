/*
 * Builds a local .yymps package from the current project through a desktop tab. CreatePackage
 * checks that the configured certificate file exists, then opens or reuses the tab, where
 * PackageSelector picks the package details and ResourceSelector the resources. OK validates both,
 * asks for a save path, saves the project incrementally and runs a two-job JobQueue whose last job
 * sends an EXPORT command to ProjectTool. OnCreatePackageDone removes the temporary directory,
 * reports success or the error and completes the progress bar. CloseExporter drops the tab and
 * selectors and clears the in-progress flag.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Core.CoreOS.FileAPI;
using SolbeTec.Core.Utils;
using SolbeTec.Core.Utils.Preferences;
using SolbeTec.FileAPI;
using SolbeTec.GUI;
using SolbeTec.GUI.Gadgets;
using SolbeTec.Resources;
using static SolbeTec.Resources.ProjectInfo;
using SolbeTec.Resources.YYPSerialiser;
using SolbeTec.User.Packaging;

namespace SolbeTec.Plugins.LocalPackage
{
    internal class PackageExporter
    {
        public enum ePackageType
        {
            Asset
        }

        #region Data members

        // GUI
        ResourceSelector m_resSelector = null;
        PackageSelector m_packageSelector = null;
        private IWindowInterface m_windowMan = null;
        private string m_pkgDir;
        private string m_tempDir;
        private string m_pkgFile;
        private string m_projectTypeName;
        private const string kCreatePublisherURL = "${marketplaceURI}/registration";

        // The message dialog displayed once the package upload is complete
        private Window m_messageDialog;

        private TabItem m_activeTab;
        /// <summary>
        /// Set while an export runs, so reopening the exporter brings its tab forward instead of
        /// closing it.
        /// </summary>
        private bool m_bPackageCreateInProgress;
        private bool m_bLocalPackage;
        /// <summary>
        /// Chosen in the save dialog; it is the EXPORT destination and the path shown and opened on
        /// success.
        /// </summary>
        private string m_localPackageSavePath;

        /// <summary>
        /// Shared by all exporters; it supplies the random suffix for temporary directory names.
        /// </summary>
        private static Random TempRandom = new Random();
        private const string kIDEPackageVersion = "2.3";

        #endregion
        #region Public methods

        public PackageExporter(IWindowInterface _wi)
        {
            m_windowMan = _wi;
        }

        private void CloseMessageDialog()
        {
            // Protect against multiple requests to close the dialog
            if (m_messageDialog != null)
            {
                // Listeners are removed before closing so the destroyed event does not run them.
                // The null check plus the reset makes repeated calls do nothing.
                m_messageDialog.OnDestroyed.ClearListeners();
                m_messageDialog.Close(eWindowCloseReason.UserAction);
                m_messageDialog = null;
            }
        }

        public void CreatePackage()
        {
            // No project so can't export anything
            if (ProjectManager.Current == null)
            {
                return;
            }

            CloseMessageDialog();
            bool bCertificatePresent = CheckCertificateSettings();
            ShowPackageSelector(bCertificatePresent);
        }

        private bool CheckCertificateSettings()
        {
            string certPath = LocalPackageModule.CertificateSettings.CertSettings.CertificateFile;
            string certPwd = LocalPackageModule.CertificateSettings.CertSettings.CertificatePassword;

            // True only when a certificate path is set and that file exists; the existence check
            // blocks on wait().
            if (!string.IsNullOrEmpty(certPath) && FileSystem.FileExists(certPath).wait() == FileError.OK)
            {
                return true;
            }

            return false;
        }

        private void ShowPackageSelector(bool _bHaveCertificate = false)
        {
            // Always local package at this point:
            string wintitle = "Package_CreateLocalPackage";
            // Names the layout that provides the window gadgets, including "button_ok" and
            // "button_cancel".
            string gui_layout = "CreateLocalPackage";

            // A live tab is reused. If its label differs and no export is running, it is closed
            // and rebuilt below; otherwise it is brought to the front and nothing else changes.
            if (m_activeTab != null && !m_activeTab.Destroyed)
            {
                // Window already open with a different title and no export running
                // so close it and reopen with updated version
                if (m_activeTab.LocalisedLabel != wintitle && !m_bPackageCreateInProgress)
                {
                    m_activeTab.TabControlGadget.CloseTab(m_activeTab);
                }
                else
                {
                    // Window OK but not currently active so activate it
                    // otherwise confusing when activating the exporter menu item
                    TabControl parent = m_activeTab.TabControlGadget;
                    if (parent.ActiveTab != m_activeTab)
                    {
                        parent.ActivateTab(m_activeTab);
                    }
                    return;
                }
            }

            m_activeTab = m_windowMan.OpenLocalisedDesktopTab(wintitle);
            // The tab is left out of saved layouts, and its title cannot be edited.
            m_activeTab.IgnoreLayoutSerialization = true;
            m_activeTab.AllowEditTitle = false;

            // Destroying the tab by any route runs CloseExporter, so the selector state is cleared
            // along with it.
            m_activeTab.OnDestroyed.DoEveryTime((_destroyed) =>
            {
                CloseExporter();
            });

            List<IGadget> newGUI = m_windowMan.CreateLayout(gui_layout);

            // Add to list for XML layout
            GUIBase windowLayout = m_activeTab.TabPanel;
            // The layout's gadgets are attached to the tab panel, which is then searched by name
            // for the buttons.
            foreach (IGadget g in newGUI)
            {
                GUIBase gBase = (GUIBase)g;
                windowLayout.AddChildGadget(gBase);
            }

            Button ok_button = windowLayout.FindGadget<Button>("button_ok");
            Button cancel_button = windowLayout.FindGadget<Button>("button_cancel");
            ok_button.OnButtonClick.DoEveryTime(
                () =>
                {
                    // Resources are validated only when the package passes, because && stops at
                    // the first failure. The save dialog opens only when both pass, and the export
                    // starts only after a path is chosen.
                    if (m_packageSelector.ValidatePackage()
                    && m_resSelector.ValidateResources("Marketplace_Package_ExportNoResources")
                    )
                    {
                        ChoosePackageSaveLocation(() => { SaveAndCreateAssetPackage(); });
                    }
                });
            cancel_button.OnButtonClick.DoEveryTime(() => { CloseExporter(); });

            // The package selector is built first because the resource selector takes it as a
            // constructor argument.
            m_packageSelector = new PackageSelector(
                m_windowMan,
                _bHaveCertificate,
                windowLayout);
            // Each package selection reloads the resource tree from the current project.
            m_packageSelector.OnPackageSelected.DoEveryTime(UpdateSelectedResources);

            m_resSelector = new ResourceSelector(
                windowLayout,
                m_windowMan,
                "Marketplace_Package_ExportNoResources",
                m_packageSelector);

            UpdateSelectedResources();
        }

        private void UpdateSelectedResources()
        {
            // Determine selected project
            GMProject projectTree = ProjectManager.Current;

            // update the resource selector with new resource tree
            m_resSelector.SetSourceProject(projectTree);
        }

        private string MakePackagingDir(string _packageId)
        {
            // Temporary folders are "${temp_directory}/package_<random>", holding a package folder
            // named by the file-name part of the id, such as "MyPack-1.0.0". Only the package path
            // is macro-expanded, and creation blocks until done.
            m_tempDir = FileAPIPath.Combine("${temp_directory}", "package_" + TempRandom.Next().ToString());
            m_pkgDir = FileAPIPath.Combine(m_tempDir, FileAPIPath.GetFileName(_packageId));
            m_pkgDir = MacroExpansion.Expand(m_pkgDir);
            FileSystem.CreateDirectory(m_pkgDir).wait();
            Log.WriteLine(eLog.eFileSystem, "Created package dir:{0}", MacroExpansion.Expand(m_pkgDir));
            return m_pkgDir;
        }

        private void ChoosePackageSaveLocation(Action _onComplete)
        {
            // Cleared first so that a cancelled dialog leaves no path from an earlier export.
            m_localPackageSavePath = null;
            // The suggested name is the package id plus ".yymps"; for example, "MyPack.yymps".
            string defaultFileName = m_packageSelector.SelectedPackageItem.PackageID + LocalPackageModule.kPackageExtension;
            ISaveFileDialog saveFileDialog = FileSystem.SaveFileDialog();
            saveFileDialog.Filters.Add(
                new Tuple<string, string>(
                    Language.GetString("FileFilter_AssetPackage"),
                    "*" + LocalPackageModule.kPackageExtension));
            saveFileDialog.FileName = defaultFileName;

            saveFileDialog.ShowDialog(
                (_result, _userData) =>
                {
                    string path = _result as string;
                    // A cancelled dialog gives no path, so the export is not started.
                    if (string.IsNullOrEmpty(path))
                    {
                        return;
                    }
                    m_localPackageSavePath = path;
                    _onComplete();
                });
        }

        private void SaveAndCreateAssetPackage()
        {
            // Set before the save so that ShowPackageSelector keeps the tab while the export runs.
            m_bPackageCreateInProgress = true;

            IDE.SaveProjectIncremental(
                (_result, _serialiseException) =>
                {
                    // Note: This must be run once the project is saved

                    JobQueue jobQueue = new JobQueue();

                    // Shows the bar at 10% straight away. The queue's own progress then reports 50
                    // after this job and 100 after the export.
                    jobQueue.AddJob("Start Spinner", (_cb) =>
                    {
                        JobProgressCallback(10);
                        _cb(true, null);
                    });

                    jobQueue.AddJob("ProjectTool", (_cb) =>
                    {
                        PublisherPackageItem packageItem = m_packageSelector.SelectedPackageItem;
                        // Creates the folder named from id and version joined by "-", such as
                        // "MyPack-1.0.0", inside m_tempDir, which OnCreatePackageDone deletes.
                        MakePackagingDir(m_packageSelector.SelectedPackageItem.PackageID + "-" + m_packageSelector.SelectedPackageItem.Version);

                        // Builds one command line of KEY="value" settings. The certificate path
                        // and password are added only when SignPackage is set. INCLUDERESOURCES
                        // lists the selected resource names joined by commas, such as
                        // "spr_a,obj_b". The tool's success flag is passed on with no message.
                        SolbeTec.Resources.ProjectTool.Run("EXPORT "
                         + "SOURCE=\"" + ProjectManager.Current.pathToYYP + "\" "
                         + "DESTINATION=\"" + m_localPackageSavePath + "\" "
                         + "PACKAGETYPE=PACKAGE "
                         + "PACKAGEID=\"" + packageItem.PackageID + "\" "
                         + "PACKAGENAME=\"" + packageItem.Name + "\" "
                         + "PACKAGEVERSION=\"" + packageItem.Version + "\""
                         + "\tPUBLISHERNAME=\"" + m_packageSelector.PublisherName + "\" "
                         + "PACKAGEDESCRIPTION=\"" + packageItem.Category + "\""
                         + (m_packageSelector.SignPackage ? (" CERTIFICATEPATH=\"" + LocalPackageModule.CertificateSettings.CertSettings.CertificateFile + "\"") : "")
                         + (m_packageSelector.SignPackage ? (" CERTIFICATEPASSWORD=\"" + LocalPackageModule.CertificateSettings.CertSettings.CertificatePassword + "\"") : "")
                         + " INCLUDERESOURCES=\"" + m_resSelector.SelectedResources.Select(x => x.name).ToList().StringJoin(",") + "\"", (_bOk) => { _cb(_bOk, null); }, false);
                    });

                    // On failure, OnCreatePackageDone receives the error object, and
                    // ShowErrorDialog turns it into text.
                    jobQueue.Run(OnCreatePackageDone, JobProgressCallback);
                });
        }

        private void JobProgressCallback(float _percentComplete)
        {
            // Converts a 0–100 percentage to the bar's 0–1 range; for example, 50 becomes 0.5.
            m_windowMan.UpdateProgressBar("Export", _percentComplete * 0.01f, true);
        }

        private void OnCreatePackageDone(bool _bSuccess, object _data)
        {
            // The temporary directory is removed, and the progress bar completed below, on both
            // success and failure.
            FileSystem.DeleteDirectory(m_tempDir);
            if (_bSuccess)
            {
                Log.WriteLine(eLog.eMarketplace, "Created package file: {0}", m_pkgFile);

                StudioConsole.WriteLine(string.Format("Created package file: {0}", m_pkgFile));
                m_bPackageCreateInProgress = false;

                MessageDialog dialog = MessageDialog.ShowLayout(
                    "PackageSuccessDialog",
                    "Dialog_Success",
                    "Package_Local_SuccessMsg",
                    m_localPackageSavePath);

                // When the layout has an open button, it opens the saved file's location and
                // closes the dialog.
                Button openButton = dialog.FindGadget<Button>("open_button");
                if (openButton != null)
                {
                    openButton.OnButtonClick.DoEveryTime(() =>
                    {
                        FileSystem.OpenLocation(m_localPackageSavePath);
                        dialog.Close(eWindowCloseReason.UserAction);
                    });
                }

                // The selector is null if CloseExporter ran during the export, so analytics are
                // sent only when a package item remains.
                PublisherPackageItem packageItem = m_packageSelector?.SelectedPackageItem;
                if (packageItem != null)
                {
                    string name = packageItem.Name;
                    string package_id = packageItem.PackageID;

                    // Analytics:
                    string[] @params = new string[] {
                        "name", name,
                        "package_id", package_id
                    };

                    IDE.Analytics_Send("local_package", @params);
                }
            }
            else
            {
                m_bPackageCreateInProgress = false;

                Log.WriteLine(eLog.eMarketplace, "FAILED creating package at: {0}", m_pkgDir);
                // _data may be null, a string or an ErrorResult. The ProjectTool job fails with
                // null, so the title key is also shown as the message.
                JobQueue.ShowErrorDialog("Marketplace_Package_CreateError", _data);
            }
            m_windowMan.CompleteProgressBar("Export");
        }

        protected void CloseExporter()
        {            
            if (m_packageSelector != null)
            {
                m_packageSelector.OnClose();
            }

            if (m_resSelector != null)
            {
                m_resSelector.OnClose();
            }

            // Closing is skipped when the tab is already destroyed, as when this runs from the
            // tab's OnDestroyed handler.
            if (m_activeTab != null && !m_activeTab.Destroyed)
            {
                m_activeTab.TabControlGadget.CloseTab(m_activeTab);
            }

            // Clearing the references and the flag lets the next CreatePackage build a fresh tab.
            m_activeTab = null;
            m_packageSelector = null;
            m_resSelector = null;
            m_bPackageCreateInProgress = false;
        }

        #endregion
    }
}
