using System;
using SolbeTec.Core.Utils.Preferences;
using SolbeTec.Resources;

namespace SolbeTec.GUI.Gadgets.Settings
{
    /// <summary>A gadget a settings page shows for a preference of its kind: it takes the preference and shows its value.</summary>
    public interface ISettingsGadget
    {
        void Initialise(Preference _pref, GMOptionsBase _optionsResourceID);

        void UpdateValue(Preference _pref);
    }

    /// <summary>Names the preference kind (and value type) a settings gadget class edits.</summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class SettingsGadgetAttribute : Attribute
    {
        public ePrefType PrefType { get; }
        public Type ValueType { get; }

        public SettingsGadgetAttribute(ePrefType _prefType, Type _valueType = null)
        {
            PrefType = _prefType;
            ValueType = _valueType;
        }
    }
}
