/*
 * Opens the IDE preferences as one window that every module instance shares through static fields.
 * A second Initialise does not build a new window; it focuses the existing one and may jump to the
 * setting passed as a parameter. Pages are filled from the cloud, machine and org preference
 * scopes, and edits are written back through PreferencesManager. The window's geometry is kept
 * when it closes and restored the next time it is created. Plugin functions let other code add,
 * delete or refresh nodes, read the help tag and close the dialog.
 */
using System;
using System.Collections.Generic;
using CorePlugins.Attributes;
using SolbeTec.Core.Utils;
using SolbeTec.Core.Utils.Preferences;
using SolbeTec.GUI;
using SolbeTec.Resources;
using SolbeTec.GUI.Commands;
using SolbeTec.GUI.Styles;
using SolbeTec.GUI.Gadgets;
using SolbeTec.GUI.Gadgets.Settings.RedefineKeys;
using SolbeTec.KeyboardShortcuts;
using SolbeTec.Runtime;
using SolbeTec.User;

namespace SolbeTec.Plugins.SettingsEditor
{
	[Module("Preferences", "Allows editing of the IDE preferences")]
	public class PreferencesDialog : IProvideIDE, IDisposable, IShortcutContext
	{
		ModulePackage m_ide;
		/// <summary>
		/// Static, so every instance shares it; Shutdown sets it back to null so the next
		/// Initialise builds a fresh window.
		/// </summary>
		private static SettingsTree m_settingsTree;
		private static UserPrefs.WindowInfo m_windowInfo;

		public ModulePackage Package { get { return m_ide; } }

		#region Private Methods

		/// <summary>
		/// After a title-bar drag ends, this pulls the window back inside its parent. For example,
		/// with a parent width of 1000, a drag width of 300 and x = 850, resetX becomes 700. The
		/// vertical limit uses the window's content height rather than the drag gadget's height.
		/// </summary>
		protected void PreferencesDialog_OnMouseUp(float _mousex, float _mousey, eMouseButtons _buttons)
		{
			if ((_buttons & eMouseButtons.Left) == 0)
			{ // mouse released
				GUIBase dragGadget = m_settingsTree.m_window.WindowTitleBar.DragGadget;
				if (dragGadget != null && m_settingsTree.m_window.WindowTitleBar.IsTopLevelWindow())
				{ // end of drag; check if window is off screen, and pull it back
					rect dragRect = dragGadget.RelativeContentRect;
					float maxX = dragGadget.ParentDimensions.x;
					float maxY = dragGadget.ParentDimensions.y;
					float winSizeY = m_settingsTree.m_window.RelativeContentRect.h;
					float resetX = MathHelper.Clamp(dragRect.x, 0, maxX - dragRect.w);
					float resetY = MathHelper.Clamp(dragRect.y, 0, maxY - winSizeY);
					if (resetX != dragRect.x || resetY != dragRect.y)
					{
						dragGadget.Left = new GUIMeasurement(resetX, eGUIMeasurementMode.Pixels);
						dragGadget.Top = new GUIMeasurement(resetY, eGUIMeasurementMode.Pixels);
						dragGadget.DirtyLayout();
					}
				}
			}
		}
		#endregion

		#region IProvideIDE Members
		/// <summary>
		/// Call after constructor. Used to populate the module.
		/// </summary>
		/// <param name="_ide">Provides access to the IDE</param>
		public void Initialise(ModulePackage _ide)
		{
			m_ide = _ide;

			// Params[0], if present, names a setting to show. For "Redefine Keys", Params[1] holds
			// a localised hotkey entry name.
			string param = null;
			if (_ide.Params != null && _ide.Params.Length > 0)
			{
				param = _ide.Params[0].ToString();
			}

		    if (m_settingsTree == null)
		    {
                CreateWindow();
		    }
		    else
		    {
				_ide.WindowManager.SetFocus(m_settingsTree.m_window);
    		}

			if (!string.IsNullOrEmpty(param))
			{
				m_settingsTree.ShowSetting(param);
			}

			if (param == "Redefine Keys")
			{
				foreach (SettingsTree.SettingsEntry entry in m_settingsTree.m_valueGadgets)
				{
					if (entry.ValueGadget is RedefineKeys rk)
					{
						if(_ide.Params.Length > 1)
						{
							string localisedEntryName = (string)_ide.Params[1];
							// The jump to the hotkey entry is deferred with DoOnce until the
							// window manager's next pre-process step instead of running now. The
							// return stops at the first RedefineKeys gadget found.
							WindowManager.OnPreProcess.DoOnce((TimeSpan _a) =>
							{
								rk.GoToHotkeyEntry(localisedEntryName);
							});
						}
						return;
					}
				}
			}
		}
	    #endregion

		void CreateWindow()
		{
			m_settingsTree = new SettingsTree(m_ide, "prefs_tree_layout", null, null, true)
			{
				LayoutMediators = new ILayoutMediator[] { DnsGadgetsMediator.instance }
			};
			m_settingsTree.m_WindowManager.AddWindow(m_settingsTree.m_window);
			m_settingsTree.m_WindowManager.SetFocus(m_settingsTree.m_window);
			StyleManager.Set(m_settingsTree, "prefs_helptags");

			// The navigation tree lists all three scopes in the order cloud, machine, org,
			// including sub-settings.
			PrefSearchOptions pso = PrefSearchOptions.eSearch_IncludeSubsettings;
			List<KeyValuePair<string, Preference>> treePrefs = PreferencesManager.Find("cloud.*", pso);
			treePrefs.AddRange(PreferencesManager.Find("machine.*", pso));
			treePrefs.AddRange(PreferencesManager.Find("org.*", pso));

			m_settingsTree.OnGetSettings.DoEveryTime((string _path) =>
			{
				return GetPreferencesList(_path);
			});

			m_settingsTree.OnSaveSetting.DoEveryTime(SetPreference);

			m_settingsTree.m_window.OnMouseUp.DoEveryTime(PreferencesDialog_OnMouseUp);

			// Stores the geometry in a static field, so it outlives Shutdown and is applied when
			// CreateWindow runs again.
			m_settingsTree.m_window.OnCloseBegin.DoEveryTime(() =>
			{
				m_windowInfo = new UserPrefs.WindowInfo(m_settingsTree.m_window, "PreferencesDialog", false, -1);
			});

			// Destroying the window clears the shared tree and deactivates this module.
			m_settingsTree.m_window.OnDestroyed.DoEveryTime((GUIBase _g) =>
			{
				Shutdown();
			});

			m_settingsTree.PopulateNavTree(treePrefs);

			if (m_windowInfo != null)
			{
				m_settingsTree.m_window.Left = m_windowInfo.left;
				m_settingsTree.m_window.Top = m_windowInfo.top;
				m_settingsTree.m_window.Width = m_windowInfo.width;
				m_settingsTree.m_window.Height = m_windowInfo.height;
				m_ide.RestoreDockState(m_settingsTree.m_window);
			}
		}

	#region PreferenceDialog Functions

		[PluginFunction("preferences_delete_node", "delete_preference_node", "Deletes a node from Preferences", "function", null)]
		public void DeleteNode(string _namespace)
		{
			m_settingsTree.DeleteNode(_namespace);
		}

		[PluginFunction("preference_add_node", "add_preference_node", "Adds a node to Preferences", "function", null)]
		public void AddNode(string _namespace)
		{
			m_settingsTree.AddNode(_namespace);
		}

		[PluginFunction("preference_refresh", "refresh_preference_node", "Refresh current Preferences", "function", null)]
		public void Refresh(string _pref_namespace)
		{
			// Uses the segment between the first and last dot. For example, in
			// "machine.editor.fonts" first = 7 and last = 14, so pref = "editor", which becomes
			// "editor.*". For "machine.a.b.c" the result "a.b" is passed unchanged. A name with
			// fewer than two dots refreshes nothing.
			int first = _pref_namespace.IndexOf(".");
			int last = _pref_namespace.LastIndexOf(".");
			if (first != -1 && last != -1 && first != last)
			{
				string pref = _pref_namespace.Substring(first + 1, last - first - 1);
				if (pref.IndexOf('.') == -1)
				{
					pref = pref + ".*";
				}
				m_settingsTree.RefreshPage(pref, false);
			}
		}

		#endregion // PreferenceDialog Functions

		/// <summary>
		/// Called from within plugin when closing
		/// </summary>
		void Shutdown()
		{
			m_settingsTree = null;
			PluginManager.ResourceEditorManager.DeactivateModule(GetType(), this);
		}

		#region Private Functions

		public List<KeyValuePair<string, Preference>> GetPreferencesList(string _path)
		{

			// A null or empty path yields an empty list rather than searching every scope.
			if (!string.IsNullOrEmpty(_path))
			{

				PrefSearchOptions options = PrefSearchOptions.eSearch_IncludeSubsettings;
				// Unlike the navigation tree search, page lookups also include all groups.
				options |= PrefSearchOptions.eSearch_IncludeAllGroups;

				List<KeyValuePair<string, Preference>> prefsList = PreferencesManager.Find("cloud." + _path, options);
				prefsList.AddRange(PreferencesManager.Find("machine." + _path, options));
				prefsList.AddRange(PreferencesManager.Find("org." + _path, options));

				return prefsList;
			}
			else
			{
				return new List<KeyValuePair<string, Preference>>();
			}
		}

		/// <summary>
		/// Sends each value to the typed overload that matches its exact runtime type, so a boxed
		/// int is not treated as a float. Any other type falls through to the object overload.
		/// </summary>
		private void SetPreference(string _name, object _value)
		{
			if (_value is string)
			{
				PreferencesManager.Set(_name, (string)_value);
			}
			else if (_value is bool)
			{
				PreferencesManager.Set(_name, (bool)_value);
			}
			else if (_value is float)
			{
				PreferencesManager.Set(_name, (float)_value);
			}
			else if (_value is int)
			{
				PreferencesManager.Set(_name, (int)_value);
			}
			else if (_value is Int64)
			{
				PreferencesManager.Set(_name, (Int64)_value);
			}
			else if (_value is Colour)
			{
				PreferencesManager.Set(_name, (Colour)_value);
			}
			else
			{
				PreferencesManager.Set(_name, _value);
			}
		}
		#endregion

		#region IDisposable Support
		/// <summary>
		/// The shown Dispose(bool) only sets this flag.
		/// </summary>
		private bool disposed = false; // To detect redundant calls

		[PluginFunction("get_prefs_helptag", "get_help_tag", "get selected preference help tag", "function", null)]
		public string GetPrefsHelpTag()
		{
			// Returns null when no preferences window is open.
			if (m_settingsTree != null)
			{
				return m_settingsTree.GetHelpTag();
			}
			return null;
		}

		[PluginFunction("close_preferences_dialog", "close_project_layout", "Close preferences dialog", "function", null)]
		public void ClosePreferencesDialog()
		{
			if (m_settingsTree != null && m_settingsTree.m_window != null)
			{
				m_settingsTree.m_window.Close(eWindowCloseReason.eWindow_Cancel);
				PluginManager.ResourceEditorManager.DeactivateModule(this.GetType(), this);
			}
		}

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		protected virtual void Dispose(bool disposing)
		{
			if (!disposed)
			{
				disposed = true;
			}
		}

		~PreferencesDialog()
		{
			Dispose(false);
		}
		#endregion
	}
}
