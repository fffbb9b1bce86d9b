/*
 * Holds the extension editor's two delete-confirmation preferences as attributed properties and
 * keeps them in step with the preferences store. When a change batch names an "Extension Editor"
 * key, every Prefs-attributed property is read again through reflection, and the OnChange
 * listeners are notified once.
 */
using System.Collections.Generic;
using System.Reflection;
using SolbeTec.Core.Utils;
using SolbeTec.Core.Utils.Preferences;
using SolbeTec.GUI.Gadgets;

namespace SolbeTec.Plugins.ExtensionsEditor
{
	public class ExtensionEditorSettings
	{

		public const string ConfirmFileDelete = "cloud.Extension Editor.Confirm Dialogs.FileDeleteConfirm";
		public const string ConfirmProxyDelete = "cloud.Extension Editor.Confirm Dialogs.ProxyFileDeleteConfirm";

		public delegate void SettingsChanged();

		public WeakEventStruct<SettingsChanged> OnChange = new WeakEventStruct<SettingsChanged>();

		#region Variables
		[Prefs(ConfirmFileDelete, "Automatic button choice on file deletion", "ExtensionEditor_ButtonChoiceOnFileDeletion", ePrefType.ConfirmPref, ConfirmDialog.eStandardAcceptancePreference.NotSet)]
		public ConfirmDialog.eStandardAcceptancePreference fileDeleteConfirm { get; set; }
		[Prefs(ConfirmProxyDelete, "Automatic button choice on proxy deletion", "ExtensionEditor_ButtonChoiceOnProxyDeletion", ePrefType.ConfirmPref, ConfirmDialog.eStandardAcceptancePreference.NotSet)]
		public ConfirmDialog.eStandardAcceptancePreference proxyDeleteConfirm { get; set; }
		#endregion

		#region Setup
		public ExtensionEditorSettings()
		{
			fileDeleteConfirm = ConfirmDialog.eStandardAcceptancePreference.NotSet;
			proxyDeleteConfirm = ConfirmDialog.eStandardAcceptancePreference.NotSet;

			// The handler returns after the first key that starts with "Extension Editor". A batch
			// holding several such keys therefore reloads and notifies only once, and a batch
			// without one is ignored.
			PreferencesManager.OnChange.DoEveryTime(delegate (List<string> _changes)
			{
				foreach (string _change in _changes)
				{
					if (_change.StartsWith("Extension Editor"))
					{
						foreach (var property in GetType().GetProperties())
						{
							Prefs att = property.GetCustomAttribute<Prefs>();
							if (att != null)
							{
								// Each value is read by the attribute's full name and applied
								// through the property's setter, so every attributed property is
								// refreshed, not only the one that changed.
								object[] paramaters = { PreferencesManager.GetSetting<object>(att.full_name) };
								property.SetMethod.Invoke(this, paramaters);
							}
						}

						if (OnChange.HasListeners)
						{
							OnChange.Throw();
						}
						return;
					}
				}
			});
		}
		#endregion
	}
}
