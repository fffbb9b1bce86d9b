using SolbeTec.GUI.Gadgets;

namespace SolbeTec.Plugins.BreakpointPlugins
{
	public partial class BreakpointManager
	{
		/// <summary>
		/// Wires an entry of the breakpoint item menu (the "BreakpointItemContextMenu" layout) to its action (declared
		/// nowhere; written from its callers).
		/// </summary>
		private void InitMenuEntry(string _name, ButtonClick _onClick)
		{
			MenuEntry entry = m_itemContextMenu?.RetrieveEntry(_name);
			entry?.OnButtonClick.DoEveryTime(_onClick);
		}
	}
}
