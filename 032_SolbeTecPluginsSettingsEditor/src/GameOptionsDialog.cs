using System;
using System.Collections.Generic;
using System.Linq;
using CorePlugins.Attributes;
using SolbeTec.Core.Utils.Preferences;
using SolbeTec.GUI;
using SolbeTec.Resources;

namespace SolbeTec.Plugins.SettingsEditor
{
	/// <summary>
	/// The game options editor (no file declares it; written from its callers, as PreferencesDialog is): open_options_editor
	/// opens a GameOptionsTree on an options resource (the list's first, or the project's options of the name, or those
	/// holding the option) at the option's page and row; its values are the options adapter's preferences.
	/// </summary>
	[Module("Game Options", "Allows editing of the game options")]
	public class GameOptionsDialog : IProvideIDE, IDisposable
	{
		ModulePackage m_ide;
		/// <summary>Static, so only one options editor exists; another open_options_editor replaces it.</summary>
		private static GameOptionsTree m_settingsTree;
		private static GMOptionsAdapter m_adapter;
		private static List<KeyValuePair<string, Preference>> m_prefs;

		/// <summary>While set, refresh_options and refresh_all_options leave the editor's gadgets as they are.</summary>
		public static bool PauseRefreshing { get; set; }

		public ModulePackage Package { get { return m_ide; } }

		/// <summary>
		/// Params: the options resources (a list; or the options' name, as a configuration problem's row passes it), two
		/// unused, then the option's full name to select.
		/// </summary>
		public void Initialise(ModulePackage _ide)
		{
			m_ide = _ide;
			object[] args = _ide.Params ?? new object[0];
			string option = args.Length > 3 ? args[3] as string : null;
			List<GMOptionsBase> all = ProjectInfo.Current?.adapter<GMProjectAdapter>().GetLicensedOptions() ?? new List<GMOptionsBase>();
			GMOptionsBase options = (args.Length > 0 ? args[0] as IEnumerable<ResourceBase> : null)?.FirstOrDefault() as GMOptionsBase
				?? all.FirstOrDefault(o => args.Length > 0 && o.name == args[0] as string)
				?? all.FirstOrDefault(o => !string.IsNullOrEmpty(option) && o.adapter<GMOptionsAdapter>().GetPreferenceList().Any(p => p.name.StartsWith(option)));
			if (options == null)
			{
				PluginManager.ResourceEditorManager.DeactivateModule(GetType(), this);
				return;
			}
			m_settingsTree?.Close();
			CreateWindow(options);
			if (!string.IsNullOrEmpty(option))
			{
				m_settingsTree.ShowSetting(option);
			}
		}

		void CreateWindow(GMOptionsBase _options)
		{
			m_adapter = _options.adapter<GMOptionsAdapter>();
			m_prefs = m_adapter.GetPreferenceList().Select(p => new KeyValuePair<string, Preference>(p.name, p)).ToList();
			GameOptionsTree tree = m_settingsTree = new GameOptionsTree(m_ide, _options, "game_options_layout");
			tree.m_WindowManager.AddWindow(tree.m_window);
			tree.m_WindowManager.SetFocus(tree.m_window);
			tree.OnGetSettings.DoEveryTime(GetOptionsList);
			tree.OnSaveSetting.DoEveryTime(SetOption);
			tree.m_window.OnDestroyed.DoEveryTime((GUIBase _g) =>
			{
				if (m_settingsTree == tree)
				{
					m_settingsTree = null;
				}
				PluginManager.ResourceEditorManager.DeactivateModule(GetType(), this);
			});
			tree.PopulateNavTree(m_prefs);
		}

		/// <summary>The options' preferences under a page's path ("Linux.Images", or "Linux.*" for everything below).</summary>
		private List<KeyValuePair<string, Preference>> GetOptionsList(string _path)
		{
			bool below = _path.EndsWith(".*");
			string name = "game." + (below ? _path.Substring(0, _path.Length - 1) : _path);
			return m_prefs.Where(p => below ? p.Key.StartsWith(name) : p.Key == name).ToList();
		}

		/// <summary>Sets a changed value on the options (through the adapter, as the value type the option takes).</summary>
		private void SetOption(string _name, object _value)
		{
			Preference pref = m_prefs.First(p => p.Key == _name).Value;
			if (_value?.ToString() == pref.value?.ToString())
			{
				return;
			}
			// A value of another type is converted, or made by the option type's constructor from it (e.g. a version's text).
			Type type = pref.Attributes.ReturnType;
			System.Reflection.ConstructorInfo make = type.GetConstructors().FirstOrDefault(c => c.GetParameters().Length > 0 && c.GetParameters()[0].ParameterType.IsInstanceOfType(_value) && c.GetParameters().Skip(1).All(p => p.IsOptional));
			object value = _value == null || type.IsInstanceOfType(_value) ? _value
				: make != null ? make.Invoke(make.GetParameters().Select((p, i) => i == 0 ? _value : p.DefaultValue).ToArray()) : Convert.ChangeType(_value, type);
			pref.Attributes.SetMethod.Invoke(m_adapter, new object[] { value });
			pref.value = pref.Attributes.GetMethod.Invoke(m_adapter, null);
		}

		[PluginFunction("options_editor_close", "close_options_editor", "Close the game options editor", "function", null)]
		public void CloseOptionsEditor()
		{
			m_settingsTree?.m_window.Close(eWindowCloseReason.eWindow_Cancel);
		}

		[PluginFunction("options_editor_refresh", "refresh_options", "Refresh the game options editor on these options", "function", null)]
		public void RefreshOptions(GMOptionsBase _options)
		{
			if (m_settingsTree != null && m_settingsTree.OptionsId == _options)
			{
				RefreshAllOptions();
			}
		}

		[PluginFunction("options_editor_refresh_all", "refresh_all_options", "Refresh the game options editor", "function", null)]
		public void RefreshAllOptions()
		{
			if (m_settingsTree != null && !PauseRefreshing)
			{
				m_prefs = m_adapter.GetPreferenceList().Select(p => new KeyValuePair<string, Preference>(p.name, p)).ToList();
				m_settingsTree.RefreshContent();
			}
		}

		public void Dispose()
		{
		}
	}
}
