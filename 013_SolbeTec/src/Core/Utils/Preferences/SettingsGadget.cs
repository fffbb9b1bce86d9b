using System;
using System.Linq;
using SolbeTec.Core.Utils.Preferences;
using SolbeTec.Resources;

namespace SolbeTec.GUI.Gadgets.Settings
{
    /// <summary>A gadget a settings page shows for a preference of its kind: it takes the preference and shows its value.</summary>
    public interface ISettingsGadget
    {
        void Initialise(Preference _pref, GMOptionsBase _optionsResourceID);

        void UpdateValue(Preference _pref);

        /// <summary>The value the gadget holds (what the page saves for its preference).</summary>
        object GetSettings();

        /// <summary>Raised when the user changes the value (the page's Apply becomes active).</summary>
        ref SolbeTec.Core.Utils.WeakEventStruct<InputValueChanged> OnValueChanged { get; }

        /// <summary>Raised when the value must be saved at once.</summary>
        ref SolbeTec.Core.Utils.WeakEventStruct<InputValueChanged> OnForceSave { get; }
    }

    /// <summary>
    /// The settings gadgets of the loaded assemblies (classes with a SettingsGadget attribute): the one of a preference's
    /// kind (and value type, when the gadget names one) shows the preference on a settings page.
    /// </summary>
    public static class SettingsGadgetFactory
    {
        public static Type FindGadgetType(Preference _pref)
        {
            if (_pref?.Attributes == null)
                return null;
            foreach (var assembly in AppDomain.CurrentDomain.GetAssemblies())
            {
                Type[] types;
                try { types = assembly.GetTypes(); }
                catch (System.Reflection.ReflectionTypeLoadException e) { types = e.Types.Where(t => t != null).ToArray(); }
                foreach (var type in types)
                {
                    if (type.IsAbstract || !typeof(ISettingsGadget).IsAssignableFrom(type))
                        continue;
                    foreach (SettingsGadgetAttribute attribute in type.GetCustomAttributes(typeof(SettingsGadgetAttribute), false))
                        if (attribute.PrefType == _pref.Attributes.GadgetType && (attribute.ValueType == null || attribute.ValueType == _pref.Attributes.ReturnType))
                            return type;
                }
            }
            return null;
        }

        /// <summary>The gadget for the preference, showing its value (null when no gadget is of its kind).</summary>
        public static ISettingsGadget CreateGadget(GMOptionsBase _optionsId, Preference _pref, InputValueChanged _onValueChanged, InputValueChanged _onForceSave)
        {
            var type = FindGadgetType(_pref);
            if (type == null || Activator.CreateInstance(type) is not ISettingsGadget gadget)
                return null;
            // Heard before the gadget is set up: its layout hands on its inputs' changes only when someone listens.
            gadget.OnValueChanged.DoEveryTime(_onValueChanged);
            gadget.OnForceSave.DoEveryTime(_onForceSave);
            gadget.Initialise(_pref, _optionsId);
            return gadget;
        }
    }

    /// <summary>Names the preference kind (and value type) a settings gadget class edits.</summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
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
