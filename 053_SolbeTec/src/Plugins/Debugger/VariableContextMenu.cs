/*
 * Context menu for variable rows that adds an Add Watch entry beside the view-type entry. ShowMenu
 * stores the model and callback, enables each entry only when it applies, and returns false
 * without opening when neither applies. Add Watch reports add_watch through the callback given to
 * the latest ShowMenu call.
 */
using SolbeTec.Core.Utils;
using SolbeTec.GMDebug.Debugger;
using SolbeTec.GUI;
using SolbeTec.GUI.Gadgets;
using SolbeTec.GUI.Layout;
using System;

namespace SolbeTec.Plugins.Debugger
{
	public partial class VariableContextMenu : ViewTypeMenu
	{
		private ContextMenu m_contextMenu;
		private MenuEntry m_viewEntry;
		private MenuEntry m_addWatchEntry;

		/// <inheritdoc />
		public override void Destroy()
		{
			base.Destroy();
			m_contextMenu?.Destroy();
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

			bool bHasViewTypeEntries = ViewTypeEditable(_model);
			bool bHasVarContextEntries = _bCanAddWatch;

			if (!bHasViewTypeEntries && !bHasVarContextEntries)
				return false;
			
			m_viewEntry.Active = bHasViewTypeEntries;
			m_addWatchEntry.Active = bHasVarContextEntries;
			
			m_contextMenu.ActivateMenuAtMousePos(m_owner);
			return true;
		}

		#region Generated Callbacks
		private void 
			_AS_ContextMenu_AddWatch()
		{
			MenuEntryClick("add_watch");
		}
		#endregion
	}
}
