/*
 * An ILayoutMediator that does nothing: Add and InitializeGadgets ignore their arguments and
 * return at once.
 */
using SolbeTec.Core.Utils.Preferences;

namespace SolbeTec.GUI.Gadgets.Settings.OperaGxSync
{
    public sealed class NullLayoutMediator : ILayoutMediator
    {
        public void Add(GUIBase gui, Preference pref)
        {
        }

        public void InitializeGadgets()
        {
        }
    }
}
