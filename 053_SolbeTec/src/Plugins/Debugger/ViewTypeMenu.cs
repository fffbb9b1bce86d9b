/*
 * Keeps a per-variable choice of how a numeric debugger value is viewed, as a real, a
 * data-structure kind or an instance, and shows a context menu to change it. Choices are stored by
 * the variable's full name; a name with no entry reads as Real, and choosing Real removes the
 * entry. Each time the menu opens, entry check marks and enabled states are recomputed from the
 * current choice, the variable's integer value and DS index, and the structure counts last
 * reported by DebuggerManager. Subclasses override ShowMenu and report choices through the same
 * select callback.
 */
using System;
using System.Collections.Generic;
using SolbeTec.Core.Utils;
using SolbeTec.GMDebug;
using SolbeTec.GMDebug.Debugger;
using Types = SolbeTec.GMDebug.Debugger.Types;
using SolbeTec.GUI;
using SolbeTec.GUI.Gadgets;

namespace SolbeTec.Plugins.Debugger
{
	public class ViewTypeMenu
	{
		protected ContextMenu	m_menu;

		protected GUIBase		m_owner;
		protected VarModel		m_varModel;
		protected Action<string> m_selectCallback;

		public StructureCounts	StructureCounts { get; set; }

		private Dictionary<string,  VarModel.eViewType> m_viewTypeMap = new Dictionary<string, VarModel.eViewType>();
		
		/// <summary>
		/// OnActiveStateChange casts each index i to eViewType and uses entry i for it, so this
		/// order is tied to the enum's numeric values.
		/// </summary>
		private static readonly KeyValuePair<string, VarModel.eViewType>[] EntryIds =
		{
			new KeyValuePair<string, VarModel.eViewType>("view_real", VarModel.eViewType.Real),
			new KeyValuePair<string, VarModel.eViewType>("view_dslist", VarModel.eViewType.DS_List),
			new KeyValuePair<string, VarModel.eViewType>("view_dsmap", VarModel.eViewType.DS_Map),
			new KeyValuePair<string, VarModel.eViewType>("view_dsstack", VarModel.eViewType.DS_Stack),
			new KeyValuePair<string, VarModel.eViewType>("view_dsqueue", VarModel.eViewType.DS_Queue),
			new KeyValuePair<string, VarModel.eViewType>("view_dspriority", VarModel.eViewType.DS_Priority),
			new KeyValuePair<string, VarModel.eViewType>("view_dsgrid", VarModel.eViewType.DS_Grid),
			new KeyValuePair<string, VarModel.eViewType>("view_instance", VarModel.eViewType.Instance),
		};

		private MenuEntry[]		m_menuEntries = new MenuEntry[8];

		/// <summary>
		/// Constructor
		/// </summary>
		public ViewTypeMenu(GUIBase _owner, bool _bCreateMenu = true)
		{
			m_owner = _owner;
			
			// Passing false skips building the menu here, leaving m_menu unset until InitMenu is
			// called.
			if (_bCreateMenu)
			{
				var gadgets = DebuggerModule.Ide.WindowManager.CreateLayout("Debugger_ViewTypeMenu");
				
				InitMenu(gadgets[0] as ContextMenu);
			}

			// Keeps the latest counts, which decide which data-structure entries are enabled.
			DebuggerManager.OnStructureCountsUpdated.DoEveryTime(_dsCounts =>
			{
				StructureCounts = _dsCounts;
			});
		}

		public virtual void Destroy()
		{
			m_menu?.Destroy();
		}

		protected void InitMenu(ContextMenu _menu)
		{
			m_menu = _menu;

			for (int i = 0; i < m_menuEntries.Length; i++)
			{
				var entryID = EntryIds[i];
				m_menuEntries[i] = m_menu.RetrieveEntry(entryID.Key);
				
				// viewType is declared inside the loop body, so each click handler captures its
				// own value.
				var viewType = entryID.Value;
				var entry = m_menuEntries[i];
				
				entry.Tag = viewType;
				entry.OnButtonClick.DoEveryTime(() =>
				{
					MenuEntryClick(viewType);
				});
			}
			
			m_menu.OnActiveStateChange.DoEveryTime(OnActiveStateChange);
		}

		/// <summary>
		/// can this item have its view type changed?
		/// </summary>
		/// <param name="_model"></param>
		/// <returns></returns>
		protected bool ViewTypeEditable(VarModel _model)
		{
			// Only Real, Int32 and Int64 variables without a fixed view type can change view.
			if (_model.FixedViewType != VarModel.eViewType.None)
				return false;
			
			if (_model.VarType != eVariableKind.Real && _model.VarType != eVariableKind.Int32 && _model.VarType != eVariableKind.Int64)
			{
				return false;
			}
			
			return true;
		}

		/// <summary>
		/// Show the menu 
		/// </summary>
		/// <param name="_model"></param>
		/// <returns></returns>
		public virtual bool ShowMenu(VarModel _model, bool _bCanAddWatch, Action<string> _selectCallback)
		{
			if (!ViewTypeEditable(_model))
				return false;

			m_selectCallback = _selectCallback;
			m_varModel = _model;
			m_menu.ActivateMenuAtMousePos(m_owner);

			return true;
		}

		/// <summary>
		/// Re-do check logic when we show menu 
		/// </summary>
		/// <param name="_bActive"></param>
		private void OnActiveStateChange(bool _bActive)
		{
			if (!_bActive)
				return;

			// Runs only on activation and relies on m_varModel, which ShowMenu sets before opening
			// the menu.
			var viewType = GetViewType(m_varModel.FullName);
			int id = m_varModel.GetIntValue();

			var realEntry = m_menuEntries[0];
			realEntry.CheckBox.SetChecked(viewType == VarModel.eViewType.Real);
			realEntry.Active = true;
			
			var instanceEntry = m_menuEntries[7];
			instanceEntry.CheckBox.SetChecked(viewType == VarModel.eViewType.Instance);
			// Instance is enabled only when the integer value is at least 100_000.
			instanceEntry.Active = id >= 100_000;
			
			int dsIndex = m_varModel.GetDSIndex();

			// Entries mapping to a data-structure type are enabled only when the DS index is below
			// that type's count, e.g. index 2 with 3 lists enables the list entry, index 3 does
			// not; with no counts yet the count is 0.
			for (int i = 0; i < 8; i++)
			{
				var v = (VarModel.eViewType)i;
				var mappedDSType = v.ToDSType();
				if (mappedDSType != Types.eDSType.eNone)
				{
					var entry = m_menuEntries[i];
					var count = StructureCounts?.GetStructureCount(mappedDSType) ?? 0;
					entry.CheckBox.SetChecked(viewType == v);
					entry.Active = dsIndex < count;
				}
			}
		}

		/// <summary>
		/// handle button click
		/// </summary>
		/// <param name="_viewType"></param>
		private void MenuEntryClick(VarModel.eViewType _viewType)
		{
			string varName = m_varModel.FullName;
			var viewType = GetViewType(varName);
			// Choosing the current view does nothing; Real removes the entry, and any other choice
			// is stored and clears overrides on longer names starting with this one.
			if (_viewType != viewType)
			{
				if (_viewType == VarModel.eViewType.Real)
				{
					m_viewTypeMap.Remove(varName);
				}
				else
				{
					m_viewTypeMap[varName] = _viewType;
					ClearViewTypesForChildren(varName);
				}
				
				m_selectCallback?.Invoke("view_type");
			}
		}

		/// <summary>
		/// Clear any viewtypes that match part of this path 
		/// </summary>
		/// <param name="_varName"></param>
		private void ClearViewTypesForChildren(string _varName)
		{
			List<string> keysToRemove = new List<string>();
			foreach (var key in m_viewTypeMap.Keys)
			{
				// Matches every longer key that begins with this name, e.g. clearing "a" removes
				// "a.x" and also "ab".
				if (key.StartsWith(_varName) && !key.Equals(_varName))
					keysToRemove.Add(key);
			}

			foreach (var key in keysToRemove)
			{
				m_viewTypeMap.Remove(key);
			}
		}

		public void ResetViewType(VarModel _varModel)
		{
			string varName = _varModel.FullName;
			m_viewTypeMap.Remove(varName);
		}

		public VarModel.eViewType GetViewType(VarModel _varModel)
		{
			// A fixed view type wins and Invalid variables read as Real; a stored non-Real choice
			// for a variable that is not Real, Int32 or Int64 is removed and Real returned.
			if (_varModel.FixedViewType != VarModel.eViewType.None)
				return _varModel.FixedViewType;
			
			if (_varModel.VarType == eVariableKind.Invalid)
				return VarModel.eViewType.Real;

			var viewType = GetViewType(_varModel.FullName);

			if (viewType != VarModel.eViewType.Real && _varModel.VarType != eVariableKind.Real && _varModel.VarType != eVariableKind.Int32 && _varModel.VarType != eVariableKind.Int64)
			{
				ResetViewType(_varModel);
				viewType = VarModel.eViewType.Real;
			}
			
			return viewType;
		}

		private VarModel.eViewType GetViewType(string _varName)
		{
			if (m_viewTypeMap.TryGetValue(_varName, out var viewType))
				return viewType;
			
			return VarModel.eViewType.Real;
		}
		
		#region Generated Callbacks
		#endregion
	}
} 
