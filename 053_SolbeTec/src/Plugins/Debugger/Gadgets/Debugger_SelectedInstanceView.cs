/*
 * Shows the variables of the debugger's selected instance in a data grid and puts that instance's
 * object name and ID into the parent window's caption. The constructor subscribes to selection
 * updates and builds the layout; the layout callback then finds the grid, attaches a variable
 * context menu and fills the grid with the current selection. Reset clears the grid and caption,
 * and Destroy unsubscribes and releases the menu.
 */
using System.Collections.Generic;
using System.Xml;

using SolbeTec.Core.Utils;
using SolbeTec.GMDebug;
using SolbeTec.GMDebug.Debugger;
using SolbeTec.GMDebug.Networking;
using SolbeTec.GUI;
using SolbeTec.GUI.Gadgets;
using SolbeTec.GUI.Gadgets.DataGrid;
using SolbeTec.GUI.Layout;
using SolbeTec.GUI.Styles;
using SolbeTec.Resources;
using SolbeTec.User;
using SolbeTec.Plugins.Debugger.Utils;

namespace SolbeTec.Plugins.Debugger.Gadgets
	{
	internal class Debugger_SelectedInstanceView : GUIBase, IGadget, IDebugView
		{
		#region Private Members

		DataGrid m_dataGrid;
		ViewTypeMenu m_viewTypeMenu;

		VarContext m_context = new VarContext( VarContext.eType.SelectedInstance );

		#endregion
		#region Constructor

		public Debugger_SelectedInstanceView() : base()
			{
			DebuggerManager.OnSelectedInstanceUpdated.DoEveryTime( SelectedInstanceUpdated );
			// Registered before the layout is added so that the layout callback can wire up the
			// grid.
			OnLayoutCreated.DoEveryTime( Callback_LayoutCreated );
			AddLayout( LayoutManager.RetrieveLayout(LayoutManager.RetrieveLayoutID( "Debugger_SelectedInstanceView" )), null );
			// Raising the layout-created event here runs Callback_LayoutCreated, which sets
			// m_dataGrid before any update handler uses it.
			LayoutCreated();
			}

		#endregion

		/// <summary>
		/// Reset.
		/// </summary>
		public void Reset()
			{
			SelectedInstanceUpdated( null );

			if ( m_dataGrid != null )
				{
				// Non-Windows targets show a disabled caption key, while Windows clears it to null
				// so the grid is usable again.
				m_dataGrid.DisabledCaption = TargetManager.Platform != "Windows" ? "Debugger_OnlyAvailableWindows" : null;
				}
			}

		void Callback_LayoutCreated()
			{
			m_dataGrid = FindGadget<DataGrid>( "data_grid" );

			if ( m_dataGrid == null )
				{
				NorraVio.MissingLayout( "Debugger_SelectedInstanceView", "Callback_LayoutCreated" );
				// Returns early, leaving the menu and grid setup undone when the layout has no
				// grid.
				return;
				}

			m_viewTypeMenu = new VariableContextMenu( this );

			DataGridHelper.SetupVarModelGrid( m_dataGrid, m_viewTypeMenu, m_context );

			// Fills the grid with the current selection straight away, so it is not empty until
			// the next selection change.
			SelectedInstanceUpdated( DebuggerManager.GetSelectedInstance() );
			if ( TargetManager.Platform != "Windows" )
				{
				m_dataGrid.DisabledCaption = "Debugger_OnlyAvailableWindows";
				}
			}

		void SelectedInstanceUpdated( List<VarModel> _vars, string _objectName = null, uint _instanceID = 0 )
			{
			m_dataGrid.RootObjects = _vars;

			Window window = GetParentWindow();
			if ( window != null )
				{
				// For example, name "obj_a" with ID 7 gives ": obj_a (7)"; with no name the single
				// argument is an empty string.
				string[] args = !string.IsNullOrEmpty(_objectName) ? new[] { string.Format(": {0} ({1})", _objectName, _instanceID) } : new[] { string.Empty };
				window.LocaliseArgs = args;

				// A docked window also copies the arguments to its source window, so both captions
				// match.
				DockItem dockItem = window as DockItem;
				if ( dockItem != null && dockItem.SourceWindow != null )
					{
					dockItem.SourceWindow.LocaliseArgs = args;
					}
				}
			}

		/// <summary>
		/// Event called on destruction of this gadget.
		/// </summary>
		public override void Destroy()
			{
			// Unsubscribes first so that later selection changes no longer reach this grid after
			// it is destroyed.
			DebuggerManager.OnSelectedInstanceUpdated.Remove( SelectedInstanceUpdated );

			if ( m_viewTypeMenu != null )
				{
				m_viewTypeMenu.Destroy();
				}
			base.Destroy();
			}

		/// <summary>
		/// Load the gadget from the node.
		/// </summary>
		/// <param name="_node">XmlNode to load from.</param>
		public void Load( XmlElement _node )
			{
			LayoutManager.BasicLoad<Debugger_SelectedInstanceView>( this, _node );
			}

		/// <summary>
		/// Add the gadget at the positions and ids specified in the layout
		/// </summary>
		/// <param name="_node">XmlNode to load from.</param>
		public void AddLayout( XmlElement _node, LayoutInstanceID _instance )
			{
			LayoutManager.BasicAddLayout<Debugger_SelectedInstanceView>( this, _node, _instance );
			}

		/// <summary>
		/// Save the gadget Xml node.
		/// </summary>
		/// <param name="_parentNode">The Xml node above this gadget.</param>
		/// <returns>A reference to the Xml node saved.</returns>
		public XmlElement Save( XmlElement _parentNode, XmlDocument _parentDocument )
			{
			return LayoutManager.BasicSave( this, _parentNode, _parentDocument );
			}
		}
	}
