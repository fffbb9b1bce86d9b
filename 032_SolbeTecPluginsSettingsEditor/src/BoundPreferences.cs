/*
 * Declares delegate signatures: one returns key/Preference pairs for a path string, another saves
 * a value under a preference key.
 */
using System;
using System.Collections.Generic;

namespace SolbeTec.Plugins.SettingsEditor;

public delegate List<KeyValuePair<string, SolbeTec.Core.Utils.Preferences.Preference>> GetSettingsList(string _path);

public delegate void SaveSettingValue(string _pref, Object _value);
