/*
 * Configures data grids that show debugger variables or plain name/value trees. SetupVarModelGrid
 * gives a grid Name and Value columns whose text, children and expandability come from VarModel
 * rows as seen through the ViewTypeMenu's per-variable view type. It also hooks editing, value
 * writes and right-click menu actions to DebuggerManager. Before an edit or watch request,
 * SetContext fills the shared VarContext with the row's ancestors and their view types.
 * SetupDataNodeGrid does the column wiring for DataNode trees, with no editing or menus.
 */
using SolbeTec.GMDebug.Debugger;
using SolbeTec.GUI.Gadgets.DataGrid;
using System.Collections.Generic;
using SolbeTec.Core.Utils;
using SolbeTec.GMDebug;

namespace SolbeTec.Plugins.Debugger.Utils
{
	internal static class DataGridHelper
	{
		public static void SetupVarModelGrid(DataGrid _datagrid, ViewTypeMenu _viewTypeMenu, VarContext _context)
		{
			// Column 0 holds the name and column 1 the value; the edit and click handlers below
			// test these indexes.
			var col1 = new DataGridColumn("Debugger_DataGrid_Name");
			var col2 = new DataGridColumn("Debugger_DataGrid_Value");
			
			col1.SortOrder = eSortOrder.Ascending;
			col2.SortOrder = eSortOrder.Ascending;
			
			col1.AspectGetter = _rowObject =>
			{
				VarModel varModel = _rowObject as VarModel;
				return varModel.DisplayName;
			};
			
			col2.AspectGetter = _rowObject =>
			{
				VarModel varModel = _rowObject as VarModel;
				// The value text depends on the view type chosen for this row, so the same number
				// can show differently after a menu choice.
				var viewType = _viewTypeMenu.GetViewType(varModel);
				return varModel.DisplayValue(viewType);
			};
			
			col2.TextViewGetter = (object _rowObject, ref string _name) =>
			{
				VarModel varModel = _rowObject as VarModel;
				// Only string variables supply a name for the text view; every other kind returns
				// false.
				if (varModel.VarType == eVariableKind.String)
				{
					_name = varModel.DisplayName;
					return true;
				}

				return false;
			};
			
			// Handle edit starting
			_datagrid.OnCellEditStarting.DoEveryTime(_args =>
			{
				// Edits are refused while the target runs; the value column is editable only for
				// editable variables, and the name column only for watch entries.
				VarModel varModel = _args.RowObject as VarModel;
				
				if (DebuggerManager.IsTargetRunning())
				{
					_args.Cancel = true;
					return;
				}
			
				if (_args.ColumnIndex == 1 && !varModel.IsEditable())
				{
					_args.Cancel = true;
					return;
				}

				if (_args.ColumnIndex == 0 && (varModel is WatchEntry) == false)
				{
					_args.Cancel = true;
					return;
				}
			});
			
			// Handle edit finishing
			col2.AspectPutter = (_rowObject, _newValue) =>
			{
				VarModel varModel = _rowObject as VarModel;
				// The cast uses as, so a value that is not a string arrives as null.
				string newValue = _newValue as string;

				// The context must hold this row's parents before EditValue, which takes it
				// alongside the variable.
				SetContext(_datagrid, varModel, _viewTypeMenu, _context);
				
				if (DebuggerManager.EditValue(varModel, newValue, _context))
				{
					// After a successful write the row's stored view type is dropped, so it shows
					// with the default Real view again.
					_viewTypeMenu.ResetViewType(varModel);
				}
			};

			// set up the children getter
			_datagrid.ChildrenGetter = (_rowObject) =>
			{
				VarModel varModel = _rowObject as VarModel;
				var viewType = _viewTypeMenu.GetViewType(varModel);
				return varModel.GetChildren(viewType);
			};
			
			// Set up the name getter
			_datagrid.KeyNameGetter = (_rowObject) =>
			{
				VarModel varModel = _rowObject as VarModel;
				// The full name is the row key, the same string ViewTypeMenu uses to store view
				// types.
				return varModel.FullName;
			};
			
			_datagrid.CanExpandGetter = (_rowObject) =>
			{
				VarModel varModel = _rowObject as VarModel;
				var viewType = _viewTypeMenu.GetViewType(varModel);
				return varModel.HasChildren(viewType);
			};

			_datagrid.OnCellClick.DoEveryTime(_args =>
			{
				if (_args.MouseButtons.HasFlag(eMouseButtons.Left))
				{
					// handle click on watch creation slot 
					var watch = _args.RowObject as WatchEntry;
					// A left click on the name cell of the empty watch slot starts editing there.
					if (watch != null && watch.IsEmptyWatch && _args.ColumnIndex == 0)
					{
						_datagrid.EditCell(_args.ColumnIndex, _args.RowIndex);
					}
				}
				else if (_args.MouseButtons.HasFlag(eMouseButtons.Right))
				{
					var varModel = _args.RowObject as VarModel;
					var watch = varModel as WatchEntry;
					// The empty watch slot gets no context menu.
					if (watch != null && watch.IsEmptyWatch)
						return;
					
					SetContext(_datagrid, varModel, _viewTypeMenu, _context);
					
					// Add Watch is offered only for watchable rows that are not watches and for
					// which AddWatch, called with false after SetContext, returns true.
					bool bCanAddWatch = varModel is WatchEntry == false &&
					                    varModel.IsWatchable() &&
					                    DebuggerManager.AddWatch(varModel, _context, false);
					
					_viewTypeMenu.ShowMenu(varModel, bCanAddWatch, (_result) =>
					{
						if (_result == "view_type")
						{
							// view_type is sent after a view-type change; refreshing the row
							// redraws its value and children.
							_datagrid.RefreshObject(varModel);
						}
						else if (_result == "delete_watch")
						{
							// Delete and clear act only when the clicked row is a watch; the
							// grid's roots are then reloaded from the debugger's watch list.
							if (watch != null)
							{
								DebuggerManager.SetWatch(watch, null);
								_datagrid.RootObjects = DebuggerManager.GetWatches();
							}
						}
						else if (_result == "clear_watches")
						{
							if (watch != null)
							{
								DebuggerManager.ClearWatches();
								_datagrid.RootObjects = DebuggerManager.GetWatches();
							}
						}
						else if (_result == "add_watch")
						{
							AddWatch(_datagrid, varModel, _viewTypeMenu, _context);
						}
					});
				}
			});
			
			_datagrid.SetColumns(new List<DataGridColumn>
			{
				col1,
				col2
			});
		}
		
		
		/// <summary>
		/// Collects the row's ancestors as the grid returns them, skipping any that are not
		/// VarModel, pairs each with its current view type, and replaces the context's parent list.
		/// </summary>
		private static void SetContext(DataGrid _datagrid, VarModel _varModel, ViewTypeMenu _viewTypeMenu, VarContext _context)
		{
			var parents = _datagrid.GetParents(_varModel);
			var parentList = new List<VarContext.ParentInfo>();
			foreach (var parent in parents)
			{
				var varModel = parent as VarModel;
				if (varModel != null)
				{
					parentList.Add(new VarContext.ParentInfo(varModel, _viewTypeMenu.GetViewType(varModel)));
				}
			}
			
			_context.ParentObjects = parentList;
		}

		private static void AddWatch(DataGrid _datagrid, VarModel _varModel, ViewTypeMenu _viewTypeMenu, VarContext _context)
		{
			SetContext(_datagrid, _varModel, _viewTypeMenu, _context);
			
			// On success, OnWatchesUpdated receives the new watch list and OnViewWatches is
			// raised, each only when it has listeners.
			if (DebuggerManager.AddWatch(_varModel, _context))
			{
				if (DebuggerManager.OnWatchesUpdated.HasListeners)
					DebuggerManager.OnWatchesUpdated.Throw(DebuggerManager.GetWatches());
				
				if (DebuggerManager.OnViewWatches.HasListeners)
					DebuggerManager.OnViewWatches.Throw();
			}
		}

		/// <summary>
		/// Rows here are DataNode objects; names serve both as display text and as row keys.
		/// </summary>
		public static void SetupDataNodeGrid(DataGrid _datagrid)
		{
			var col1 = new DataGridColumn("Debugger_DataGrid_Name");
			var col2 = new DataGridColumn("Debugger_DataGrid_Value");
			
			col1.SortOrder = eSortOrder.Ascending;
			col2.SortOrder = eSortOrder.Ascending;
			
			col1.AspectGetter = _rowObject =>
			{
				DataNode node = _rowObject as DataNode;
				return node.Name;
			};
			
			col2.AspectGetter = _rowObject =>
			{
				DataNode node = _rowObject as DataNode;
				return node.Value;
			};
			
			_datagrid.ChildrenGetter = _rowObject =>
			{
				DataNode node = _rowObject as DataNode;
				return node.Children;
			};
			
			_datagrid.KeyNameGetter = (_rowObject) =>
			{
				DataNode node = _rowObject as DataNode;
				return node.Name;
			};

			_datagrid.CanExpandGetter = _rowObject =>
			{
				DataNode node = _rowObject as DataNode;
				// A node can expand only when Children is non-null and non-empty.
				return node.Children != null && node.Children.Count > 0;
			};

			_datagrid.SetColumns(new List<DataGridColumn>
			{
				col1,
				col2
			});
		}
	}

	/// <summary>
	/// Name/value tree node; Children starts as an empty list, so a new node is not expandable
	/// until children are added.
	/// </summary>
	internal class DataNode
	{
		public string Name;
		public string Value;

		public List<DataNode> Children = new List<DataNode>();
		
		public DataNode(string _name, string _value)
		{
			Name = _name;
			Value = _value;
		}
	}
}
