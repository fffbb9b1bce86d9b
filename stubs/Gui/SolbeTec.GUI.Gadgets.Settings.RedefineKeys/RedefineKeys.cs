// Stands in for the GUI toolkit's key redefinition page of the preferences (SolbeTec.GUI.Gadgets.Settings.RedefineKeys):
// the hotkeys and the keys bound to them; GoToHotkeyEntry shows the entry of a hotkey.
namespace SolbeTec.GUI.Gadgets.Settings.RedefineKeys
{
    public class RedefineKeys : GUIBase
    {
        /// <summary>The hotkey entry shown (its localised name).</summary>
        public string ShownEntry { get; private set; }

        public void GoToHotkeyEntry(string _localisedEntryName) => ShownEntry = _localisedEntryName;
    }
}
