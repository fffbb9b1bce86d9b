/*
 * Provides a settings tree bound to one game options resource. Saving writes the preferences and
 * incrementally saves the project, while the project watcher ignores that resource for the
 * duration. A deprecated options resource has all of its gadgets deactivated. Some preferences are
 * hidden depending on gadget support, the operating system and IDE feature flags.
 */
using System;
using CorePlugins.Attributes;
using SolbeTec.Core.Utils;
using SolbeTec.Core.Utils.Preferences;
using SolbeTec.GUI;
using SolbeTec.Resources;
using SolbeTec.GUI.Styles;
using SolbeTec.GUI.Gadgets;
using SolbeTec.KeyboardShortcuts;
using SolbeTec.Plugins.SettingsEditor;
using SolbeTec.Runtime;
using SolbeTec.User;
using Core.CoreOS.System;

namespace SolbeTec.Plugins.SettingsEditor
{
	class GameOptionsTree : SettingsTree
	{
		public GameOptionsTree(ModulePackage _ide, GMOptionsBase _optionsId, string _layout, string _localiseTitle = null, string[] _localiseArgs = null, bool _argsNeedLocalisation = true)
			: base(_ide, _layout, _localiseTitle, _localiseArgs, _argsNeedLocalisation)
		{
			OptionsId = _optionsId;
		}

		protected override void VirtualSaveSettings(bool _bCloseWindow)
		{
			// The ignore and unignore calls bracket the save, so the watcher does not report this
			// resource while it is being written; both calls are skipped when there is no current
			// project or watcher.
			ProjectInfo.Current?.Watcher?.IgnoreResource(OptionsId);
			SetPreferences();
			IDE.SaveProjectIncremental();

			if (_bCloseWindow)
			{
				m_window.Close(eWindowCloseReason.eWindow_Cancel);
			}

			ProjectInfo.Current?.Watcher?.UnignoreResource(OptionsId);
		}

		protected override void PostProcessGadgets()
		{
			// Deprecated options stay visible but cannot be edited, because every value gadget and
			// every top-level content tree node is deactivated.
			if (OptionsId.IsDeprecated())
			{
				DeactivateAllGadgets();
			}
		}

		protected override bool PrefFeatureIsDisabled(Preference pref)
		{
			if (base.PrefFeatureIsDisabled(pref))
				return true;

			// An option of a kind that neither the tree's own rows nor a settings gadget shows (e.g. the game guid's) is
			// left off its page.
			if (pref.Attributes != null && pref.Attributes.GadgetType != ePrefType.children && !m_gadgetSetupFuncs.ContainsKey(pref.Attributes.GadgetType)
				&& SolbeTec.GUI.Gadgets.Settings.SettingsGadgetFactory.FindGadgetType(pref) == null)
				return true;

			// Options under this prefix appear only on Mac, and only when at least one of the two
			// GX mod feature flags is enabled.
			if (pref.Attributes.full_name.StartsWith("game.OperaGX.Mod."))
			{
				if (Platform.OSType != global::Core.CoreOS.OSType.Mac)
					return true;
				if (!IDE.IsFeatureEnabled("gx_mod_wallpaper") 
				 && !IDE.IsFeatureEnabled("gx_mod_gamestrip"))
					return true;
			}

			return false;
		}

		private void DeactivateAllGadgets()
		{
			foreach (SettingsEntry e in m_valueGadgets)
			{
				e.ValueGadget.Deactivated = true;
			}

			if (m_contentTree != null)
			{
				foreach (TreeViewNode c in m_contentTree.Nodes)
				{
					c.Deactivated = true;
				}
			}
		}
	}
}
