using System;

namespace SolbeTec.Core.Utils.Preferences
{
    /// <summary>
    /// One preference as a settings page shows it: its key, its Prefs description, its value, and update, which
    /// keeps a new value (PreferencesManager.Set) for it.
    /// </summary>
    public class Preference
    {
        public string name { get; }
        private Prefs m_attributes;

        /// <summary>Its description; a new one is kept for the key (PreferencesManager.AddPrefsAttributeToPreference).</summary>
        public Prefs Attributes
        {
            get => m_attributes;
            set
            {
                m_attributes = value;
                PreferencesManager.AddPrefsAttributeToPreference(name, value);
            }
        }
        public object value { get; set; }

        public Preference(string _name, Prefs _attributes, object _value)
        {
            name = _name;
            m_attributes = _attributes;
            value = _value;
        }

        /// <summary>Where the preference is kept.</summary>
        public ePrefZone Zone { get; }

        public Preference(string _name, string _group, object _value, ePrefZone _zone, Prefs _attributes)
            : this(_name, _attributes, _value)
        {
            Zone = _zone;
        }

        public void update(object _value)
        {
            value = _value;
            PreferencesManager.Set(name, _value);
        }
    }
}
