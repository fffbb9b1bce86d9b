/*
 * Shows the debugger's global variables in a data grid and replaces the grid's root objects
 * whenever the debugger manager reports globals. On layout creation, the grid is set up once with
 * a global variable context and a view-type menu, then filled with the current globals. Destroy
 * unsubscribes from the globals event and destroys the menu.
 */
using System.Collections.Generic;
using System.Xml;
using SolbeTec.Core.Utils;
using SolbeTec.GUI.Gadgets.DataGrid;
using SolbeTec.GUI.Layout;

namespace SolbeTec.Plugins.Debugger.Gadgets
{
	using Debugger = SolbeTec.GMDebug.Debugger;

	internal class Debugger_GlobalsView : SolbeTec.GUI.GUIBase, SolbeTec.GUI.IGadget, IDebugView
	{
		#region Fields
		private DataGrid m_dataGrid;
		/// <summary>
		/// This global-type context is handed to the grid setup in Callback_LayoutCreated.
		/// </summary>
		private Debugger.VarContext m_context = new(Debugger.VarContext.eType.Global);
		private ViewTypeMenu m_viewTypeMenu;
		#endregion

		#region Construction
		public Debugger_GlobalsView()
		{
			GMDebug.DebuggerManager.OnGlobalsUpdated.DoEveryTime(GlobalsUpdated);
			OnLayoutCreated.DoEveryTime(Callback_LayoutCreated);

			AddLayout(LayoutManager.RetrieveLayout(LayoutManager.RetrieveLayoutID("Debugger_GlobalsView")), null);

			LayoutCreated();
		}

		public void Reset()
		{
			// Passing null sets the grid's root objects to null.
			GlobalsUpdated(null);
		}
		#endregion

		#region Implementation
		private void Callback_LayoutCreated()
		{
			m_dataGrid = FindGadget<DataGrid>("data_grid");
			if (m_dataGrid == null)
			{
				NorraVio.MissingLayout("Debugger_GlobalsView", "Callback_LayoutCreated");
				return;
			}

			m_viewTypeMenu = new VariableContextMenu(this);

			Utils.DataGridHelper.SetupVarModelGrid(m_dataGrid, m_viewTypeMenu, m_context);

			GlobalsUpdated(GMDebug.DebuggerManager.GetGlobals());
		}

		private void GlobalsUpdated(List<Debugger.VarModel> _vars)
		{
			// The whole list is swapped in each time, not merged with the previous one.
			m_dataGrid.RootObjects = _vars;
		}
		#endregion

		#region Overrides
		public override void Destroy()
		{
			GMDebug.DebuggerManager.OnGlobalsUpdated.Remove(GlobalsUpdated);
			// The menu exists only if the layout contained "data_grid", so it may still be null
			// here.
			m_viewTypeMenu?.Destroy();
			base.Destroy();
		}
		#endregion

		#region Saving
		public void Load(XmlElement _node)
		{
			LayoutManager.BasicLoad<Debugger_GlobalsView>(this, _node);
		}

		public void AddLayout(XmlElement _node, LayoutInstanceID _instance)
		{
			LayoutManager.BasicAddLayout<Debugger_GlobalsView>(this, _node, _instance, true);
		}

		public XmlElement Save(XmlElement _parentNode, XmlDocument _parentDocument)
		{
			return LayoutManager.BasicSave(this, _parentNode, _parentDocument);
		}
		#endregion
	}
}
