using SolbeTec.Core.Utils.Preferences;
using SolbeTec.GUI.Gadgets.Settings;

namespace SolbeTec.GUI.Commands
{
    /// <summary>
    /// The Preferences dialog's layout mediator (no file declares it; its one caller, the dialog, hands it every gadget
    /// of the pages it builds): nothing in the tree says what it coordinates among them, so, like the platform pages'
    /// NullLayoutMediator, it coordinates nothing.
    /// </summary>
    public sealed class DnsGadgetsMediator : ILayoutMediator
    {
        public static readonly DnsGadgetsMediator instance = new DnsGadgetsMediator();

        public void Add(GUIBase gui, Preference pref)
        {
        }

        public void InitializeGadgets()
        {
        }
    }
}
