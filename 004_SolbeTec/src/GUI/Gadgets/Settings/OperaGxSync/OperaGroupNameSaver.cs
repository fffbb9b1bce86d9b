/*
 * A zero-height settings gadget whose saved value is the selected group's name rather than its Id.
 * GetSettings reads SelectedItemName from the game groups manager or the mod groups manager.
 * Initialise picks between them from the preference name, so GetSettings depends on Initialise
 * having run.
 */
using System;
using SolbeTec.Core.Utils;
using SolbeTec.Core.Utils.Preferences;
using SolbeTec.Resources;

namespace SolbeTec.GUI.Gadgets.Settings.OperaGxSync
{
    [SettingsGadget(ePrefType.sso_groupName)]
    class OperaGroupNameSaver : StackPanel, ISettingsGadget
    {
        private IIdAndNameInforamitonManager groupsInformation;

        private WeakEventStruct<InputValueChanged> m_backing_OnValueChanged = new WeakEventStruct<InputValueChanged>();
        private WeakEventStruct<InputValueChanged> m_backing_OnForceSave = new WeakEventStruct<InputValueChanged>();

        public ref WeakEventStruct<InputValueChanged> OnValueChanged => ref m_backing_OnValueChanged;

        public ref WeakEventStruct<InputValueChanged> OnForceSave => ref m_backing_OnForceSave;

        public object GetSettings()
        {
            return this.groupsInformation.SelectedItemName;
        }

        public void Initialise(Preference _pref, GMOptionsBase _optionsResourceID)
        {
            base.Height = GUIMeasurement.NativePixels(0);

            // Only names with the game prefix use the game manager. Every other name, whether
            // mod-prefixed or not, falls to the mod manager.
            if (_pref.name.StartsWith("game.OperaGX.Game."))
            {
                this.groupsInformation = OperaGxGameGroupsInformationManager.Instance;
            }
            else
            {
                this.groupsInformation = OperaGxModGroupsInformationManager.Instance;
            }
        }

        public void UpdateValue(Preference _pref)
        {
        }
    }
}
