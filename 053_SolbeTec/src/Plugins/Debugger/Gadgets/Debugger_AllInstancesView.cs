/*
 * Shows the debugger's all-instances variable list in a data grid. The constructor subscribes to
 * instance updates and to layout creation, then adds its layout and calls LayoutCreated. The
 * layout callback finds the grid, wires it through DataGridHelper with a VariableContextMenu and
 * an AllInstances VarContext, and fills it from DebuggerManager's current list. Later updates
 * replace the grid's rows, Reset passes null, and Destroy unsubscribes and destroys the menu.
 */
using SolbeTec.Core.Utils;
using SolbeTec.GMDebug.Debugger;
using SolbeTec.GUI;
using SolbeTec.GUI.Gadgets.DataGrid;
using SolbeTec.GUI.Layout;
using System.Collections.Generic;
using System.Xml;
using SolbeTec.GMDebug;
using SolbeTec.Plugins.Debugger.Utils;

namespace SolbeTec.Plugins.Debugger.Gadgets
{
	internal class Debugger_AllInstancesView : GUIBase, IDebugView
	{
		private DataGrid m_dataGrid;
		private ViewTypeMenu m_viewTypeMenu;
		/// <summary>
		/// One context object per view; DataGridHelper refills its parent list before each edit or
		/// watch request from this grid.
		/// </summary>
		private VarContext m_context = new VarContext(VarContext.eType.AllInstances);
		
		/// <summary>
		/// Constructor.
		/// </summary>
		public Debugger_AllInstancesView()
		{
			DebuggerManager.OnAllInstancesUpdated.DoEveryTime(AllInstancesUpdated);
			OnLayoutCreated.DoEveryTime(Callback_LayoutCreated);
			
			AddLayout(LayoutManager.RetrieveLayout(LayoutManager.RetrieveLayoutID(nameof(Debugger_AllInstancesView))), null);
			LayoutCreated();
		}
		
		public void Reset()
		{
			AllInstancesUpdated(null);
		}

		private void Callback_LayoutCreated()
		{
			// If the layout has no gadget named data_grid, the missing layout is reported and
			// setup stops, leaving m_viewTypeMenu null; Destroy's null-conditional call allows for
			// that.
			m_dataGrid = FindGadget<DataGrid>("data_grid", true);
			if (m_dataGrid == null)
			{
				NorraVio.MissingLayout(nameof(Debugger_AllInstancesView), "Callback_LayoutCreated");
				return;
			}
			
			
			m_viewTypeMenu = new VariableContextMenu(this);
			DataGridHelper.SetupVarModelGrid(m_dataGrid, m_viewTypeMenu, m_context);
			AllInstancesUpdated(DebuggerManager.GetAllInstances());
		}
		
		private void AllInstancesUpdated(List<VarModel> _vars)
		{
			// Replaces the grid's whole set of root rows with the given list.
			m_dataGrid.RootObjects = _vars;
		}

		/// <inheritdoc />
		public override void Destroy()
		{
			// Unsubscribes so later instance updates do not reach a destroyed view.
			DebuggerManager.OnAllInstancesUpdated.Remove(AllInstancesUpdated);
			m_viewTypeMenu?.Destroy();
			
			base.Destroy();
		}
		
		#region Layout methods
		public void Load(XmlElement _node)
		{
			LayoutManager.BasicLoad<Debugger_AllInstancesView>(this, _node);
		}

		public void AddLayout(XmlElement _node, LayoutInstanceID _instance)
		{
			LayoutManager.BasicAddLayout<Debugger_AllInstancesView>(this, _node, _instance);
		}
		
		public XmlElement Save(XmlElement _parentNode, XmlDocument _parentDocument)
		{
			return LayoutManager.BasicSave(this, _parentNode, _parentDocument);
		}
		#endregion
		
		#region Generated Callbacks
		#endregion
	}
}
