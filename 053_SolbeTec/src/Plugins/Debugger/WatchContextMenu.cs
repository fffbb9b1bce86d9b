/*
 * Context menu for watch rows with delete and clear-all actions and a view-type entry enabled only
 * for variables whose view can change. Unlike the base ShowMenu it always opens and returns true,
 * and it reports delete_watch or clear_watches through the callback given to the latest ShowMenu
 * call.
 */
using SolbeTec.Core.Utils;
using SolbeTec.GMDebug.Debugger;
using SolbeTec.GUI;
using SolbeTec.GUI.Gadgets;
using SolbeTec.GUI.Layout;
using System;

namespace SolbeTec.Plugins.Debugger
{
	public partial class WatchContextMenu : ViewTypeMenu
	{
		private ContextMenu m_contextMenu;
		private MenuEntry m_viewEntry;

		/// <inheritdoc />
		public override void Destroy()
		{
			m_contextMenu?.Destroy();
			base.Destroy();
		}
		
		/// <summary>
		/// handle button click
		/// </summary>
		/// <param name="_name"></param>
		private void MenuEntryClick(string _name)
		{
			m_selectCallback?.Invoke(_name);
		}

		/// <inheritdoc />
		public override bool ShowMenu(VarModel _model, bool _bCanAddWatch, Action<string> _selectCallback)
		{
			m_selectCallback = _selectCallback;
			m_varModel = _model;
			
			m_viewEntry.Active = ViewTypeEditable(_model);
			
			m_contextMenu.ActivateMenuAtMousePos(m_owner);
			return true;
		}

		#region Generated Callbacks
		private void 
			_AS_ContextMenu_DeleteWatch()
		{
			MenuEntryClick("delete_watch");
		}
		private void 
			_AS_ContextMenu_ClearWatches()
		{
			MenuEntryClick("clear_watches");
		}
		#endregion
	}
}
