/*
 * Wraps the package tab's gadgets to collect package type, id, display name, a three-part version,
 * publisher name and whether to sign. The constructor finds gadgets by name and sets defaults, and
 * changes in the type combo update PackageType and raise OnPackageTypeChanged. ValidatePackage
 * checks the text fields, shows a warning dialog on failure and builds m_selectedPackage.
 * SelectedPackageItem re-reads the version boxes on every read, so later edits are picked up.
 */
using System;
using System.Collections.Generic;
using Core.CoreOS.FileAPI;
using Core.CoreOS;
using SolbeTec.Core.Utils;
using SolbeTec.FileAPI;
using SolbeTec.GUI;
using SolbeTec.GUI.Gadgets;
using SolbeTec.User.Packaging;
using SolbeTec.Resources;

namespace SolbeTec.Plugins.LocalPackage
{
    class PackageSelector
    {
        /// <summary>
        /// Set from the combo's item index cast to the enum, which relies on the list being filled
        /// in enum order.
        /// </summary>
        public PackageExporter.ePackageType PackageType { get; private set; }

        public delegate void PackageTypeChanged(PackageExporter.ePackageType _type);
        public WeakEventStruct<PackageTypeChanged> OnPackageTypeChanged = new WeakEventStruct<PackageTypeChanged>();

        public delegate void PackageSelected();
        public WeakEventStruct<PackageSelected> OnPackageSelected = new WeakEventStruct<PackageSelected>();

        IWindowInterface m_windowMan;

        ComboBox m_packageIdCombo;
        ComboBox m_packageTypeCombo;
        GUIBase m_categoryInfo;
        Label m_categoryLabel;
        Label m_packageInfoLabel;
        ComboBox m_publisherAccountCombo;

        TextBox m_packageIdTextbox;
        TextBox m_packageDisplayNameBox;

        /// <summary>
        /// The constructor writes to all three without null checks, so gadgets version_box_1 to
        /// version_box_3 must exist.
        /// </summary>
        NumericTextBox[] m_versionBoxes = new NumericTextBox[3];
        TextBox m_publisherNameBox;
        CheckBox m_signPackageCheckbox;

        List<PublisherPackageItem> m_packages;
        PublisherPackageItem m_selectedPackage;
        /// <summary>
        /// Null until ValidatePackage succeeds. Each read overwrites Version from the boxes: "2",
        /// "1", "0" gives "2.1.0".
        /// </summary>
        public PublisherPackageItem SelectedPackageItem
        {
            get
            {
                if (m_selectedPackage != null)
                {
                    string version = m_versionBoxes[0].Text + "." + m_versionBoxes[1].Text + "." + m_versionBoxes[2].Text;
                    m_selectedPackage.Version = version;
                }
                return m_selectedPackage;
            }
        }

        /// <summary>
        /// False when the panel has no sign checkbox.
        /// </summary>
        public bool SignPackage { get { return m_signPackageCheckbox != null && m_signPackageCheckbox.Checked; } }

        public string PublisherName
        {
            get
            {
                if (m_publisherNameBox != null)
                    return m_publisherNameBox.Text;

                return string.Empty;
            }
        }

        /// <summary>
        /// At most one warning dialog is open; it is cleared when that dialog is destroyed.
        /// </summary>
        Window m_msgBox;

        List<PublisherAccountItem> m_publisherList;
        PublisherAccountItem m_selectedPublisher;

        bool m_bLocalPackage;

        /// <summary>
        /// Every lookup but the version boxes tolerates a missing gadget. The category gadgets
        /// start disabled, and the sign checkbox is deactivated when _bHaveCertificate is false.
        /// </summary>
        public PackageSelector(IWindowInterface _windowMan, bool _bHaveCertificate, GUIBase _packageTabPanel)
        {
            m_windowMan = _windowMan;

            GUIBase packageTabPanel = _packageTabPanel;

            //package type selector for MPackage_Local.ywy
            m_packageTypeCombo = packageTabPanel.FindGadget<ComboBox>("package_type_combo");

            // hide this for now
            m_categoryLabel = packageTabPanel.FindGadget<Label>("category_label");
            m_packageInfoLabel = packageTabPanel.FindGadget<Label>("package_info");
            m_categoryInfo = packageTabPanel.FindGadget("category_info");
            if (m_categoryLabel != null) m_categoryLabel.RequestDisabled = true;
            if (m_categoryInfo != null) m_categoryInfo.RequestDisabled = true;

            if (m_packageTypeCombo != null)
            {
                // Items come straight from the enum, so an item's index equals its enum value.
                m_packageTypeCombo.SelectionListBox.AddEnumList(typeof(PackageExporter.ePackageType));
                m_packageTypeCombo.SelectionListBox.SelectFirstItem(true);
                m_packageTypeCombo.OnSelectionChange.DoEveryTime(PackageSelector_OnPackageTypeChanged);
            }

            m_versionBoxes[0] = packageTabPanel.FindGadget<NumericTextBox>("version_box_1");
            m_versionBoxes[1] = packageTabPanel.FindGadget<NumericTextBox>("version_box_2");
            m_versionBoxes[2] = packageTabPanel.FindGadget<NumericTextBox>("version_box_3");

            m_packageIdTextbox = packageTabPanel.FindGadget<TextBox>("package_id_textbox");
            m_packageDisplayNameBox = packageTabPanel.FindGadget<TextBox>("display_name_textbox");

            m_versionBoxes[0].Text = "1";
            m_versionBoxes[1].Text = "0";
            m_versionBoxes[2].Text = "0";

            m_publisherNameBox = packageTabPanel.FindGadget<TextBox>("publisher_name_textbox");
            m_signPackageCheckbox = packageTabPanel.FindGadget<CheckBox>("sign_check");

            if (m_signPackageCheckbox != null && !_bHaveCertificate)
            {
                m_signPackageCheckbox.Deactivated = true;
            }
        }

        /// <summary>
        /// Category gadgets and the info caption are reset on every change; the type and event are
        /// updated only when the changed item is found in the list.
        /// </summary>
        void PackageSelector_OnPackageTypeChanged(GUIBase _g)
        {
            int idx = m_packageTypeCombo.SelectionListBox.GetListItemIndex(_g);

            if (m_categoryLabel != null)
                m_categoryLabel.RequestDisabled = true;

            if (m_categoryInfo != null)
                m_categoryInfo.RequestDisabled = true;

            if (m_packageInfoLabel != null)
                m_packageInfoLabel.LocalisationCaption = "MPackage_NewPackageInfo_Other";

            if (idx >= 0)
            {
                PackageType = (PackageExporter.ePackageType)idx;

                if (OnPackageTypeChanged.HasListeners)
                {
                    OnPackageTypeChanged.Throw(new object[] { PackageType });
                }
            }
        }

        /// <summary>
        /// Each successful call builds a new item, replacing the previous selection; on failure the
        /// previous selection is kept.
        /// </summary>
        public bool ValidatePackage()
        {
            if (!ValidateCreateLocalAsset())
                return false;

            string packageId = m_packageIdTextbox.Text;
            string packageName = m_packageDisplayNameBox.Text;
            string version = m_versionBoxes[0].Text + "." + m_versionBoxes[1].Text + "." + m_versionBoxes[2].Text;

            m_selectedPackage = new PublisherPackageItem(packageId, packageName, version);

            return true;
        }

        /// <summary>
        /// Closes any open dialog before showing a new one. The destroy handler clears the field
        /// only if it still refers to that dialog, so a newer dialog's reference is not lost.
        /// </summary>
        void ShowMessage(string _msg, string[] _args = null)
        {
            if (m_msgBox != null)
            {
                m_msgBox.Close(eWindowCloseReason.Code);
            }

            m_msgBox = MessageDialog.ShowWarning(
                "Dialog_Error",
                _msg, 
                _args, 
                true,
                null, -1);

            m_msgBox.OnDestroyed.DoEveryTime(delegate(GUIBase _g)
            {
                if (_g == m_msgBox)
                {
                    m_msgBox = null;
                }
            });
        }

        /// <summary>
        /// Both fields are trimmed before checking. Validation fails when either is empty or when
        /// the id contains a character invalid in file names; the display name's characters are not
        /// checked.
        /// </summary>
        private bool ValidateCreateLocalAsset()
        {
            // validation for "displayName" field
            string dName = m_packageDisplayNameBox.Text.Trim();
            string pName = m_packageIdTextbox.Text.Trim();

            char[] invalidChars = FileAPIPath.GetInvalidFileNameChars();;

            if (string.IsNullOrEmpty(dName) || string.IsNullOrEmpty(pName) || pName.IndexOfAny(invalidChars) != -1)
            {
                ShowMessage("Package_Local_ValidationError");
                return false;
            }

            return true;
        }

        /// <summary>
        /// Closes any open warning dialog and clears the reference.
        /// </summary>
        public void OnClose()
        {
            if (m_msgBox != null)
            {
                m_msgBox.Close(eWindowCloseReason.Code);
                m_msgBox = null;
            }
        }
    }
}
