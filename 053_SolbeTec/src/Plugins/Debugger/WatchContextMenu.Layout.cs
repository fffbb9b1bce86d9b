using SolbeTec.GUI;

namespace SolbeTec.Plugins.Debugger
{
	/// <summary>
	/// The menu's layout half (declared nowhere; written from the class's generated callbacks and fields): the
	/// "Debugger_WatchContextMenu" layout's menu, its "view" entry (opens the view type menu), "delete_watch" and
	/// "clear_watches".
	/// </summary>
	public partial class WatchContextMenu
	{
		public WatchContextMenu(GUIBase _owner)
			: base(_owner)
		{
			m_contextMenu = DebuggerModule.Ide.WindowManager.CreateLayout("Debugger_WatchContextMenu")[0] as ContextMenu;
			m_viewEntry = m_contextMenu.RetrieveEntry("view");
			m_viewEntry.OnButtonClick.DoEveryTime(() => m_menu.ActivateMenuAtMousePos(m_owner));
			m_contextMenu.RetrieveEntry("delete_watch").OnButtonClick.DoEveryTime(_AS_ContextMenu_DeleteWatch);
			m_contextMenu.RetrieveEntry("clear_watches").OnButtonClick.DoEveryTime(_AS_ContextMenu_ClearWatches);
		}
	}
}
