using SolbeTec.GUI;

namespace SolbeTec.Plugins.Debugger
{
	/// <summary>
	/// The menu's layout half (declared nowhere; written from the class's generated callbacks and fields): the
	/// "Debugger_VariableContextMenu" layout's menu, its "view" entry (opens the view type menu) and its "add_watch"
	/// entry.
	/// </summary>
	public partial class VariableContextMenu
	{
		public VariableContextMenu(GUIBase _owner)
			: base(_owner)
		{
			m_contextMenu = DebuggerModule.Ide.WindowManager.CreateLayout("Debugger_VariableContextMenu")[0] as ContextMenu;
			m_viewEntry = m_contextMenu.RetrieveEntry("view");
			m_viewEntry.OnButtonClick.DoEveryTime(() => m_menu.ActivateMenuAtMousePos(m_owner));
			m_addWatchEntry = m_contextMenu.RetrieveEntry("add_watch");
			m_addWatchEntry.OnButtonClick.DoEveryTime(_AS_ContextMenu_AddWatch);
		}
	}
}
