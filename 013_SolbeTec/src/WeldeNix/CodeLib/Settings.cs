using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Reflection;
using System.Windows.Forms;

namespace WeldeNix.CodeLib
{
    /// <summary>
    /// The program's settings: named string values kept in a "key=value" file beside the program.
    /// A control property bound with Set takes the stored value at once, follows the control while
    /// it changes, and is written to the file by Save.
    /// </summary>
    public class Settings
    {
        private static Settings _default;

        private readonly string fileName;
        private readonly Dictionary<string, string> values = new Dictionary<string, string>();
        private readonly List<Binding> bindings = new List<Binding>();

        private class Binding
        {
            public Control Control;
            public PropertyInfo Property;
            public string Key;
        }

        public Settings(string fileName)
        {
            this.fileName = fileName;
            if (File.Exists(fileName))
            {
                foreach (string line in File.ReadAllLines(fileName))
                {
                    int i = line.IndexOf('=');
                    if (i > 0) values[line.Substring(0, i)] = line.Substring(i + 1);
                }
            }
        }

        public static Settings Default
        {
            get
            {
                if (_default == null) _default = new Settings(WinApp.AppPath + "WeldeNix.settings");
                return _default;
            }
        }

        public string Language
        {
            get { return Get("Language"); }
            set { values["Language"] = value; }
        }

        private string Get(string key)
        {
            string value;
            return values.TryGetValue(key, out value) ? value : null;
        }

        /// <summary>Binds the property of the control to the setting named key.</summary>
        public void Set(Control control, string property, string key)
        {
            Binding b = new Binding { Control = control, Property = control.GetType().GetProperty(property), Key = key };
            bindings.Add(b);
            Apply(b);

            EventInfo changed = control.GetType().GetEvent(property + "Changed");
            if (changed == null && property == "SelectedItem") changed = control.GetType().GetEvent("SelectedIndexChanged");
            if (changed != null)
            {
                changed.AddEventHandler(control, new EventHandler(delegate(object sender, EventArgs e) { Store(b); }));
            }
        }

        /// <summary>Sets the bound properties of the control to their stored values.</summary>
        public void UpdateControl(Control control)
        {
            foreach (Binding b in bindings)
            {
                if (b.Control == control) Apply(b);
            }
        }

        /// <summary>Takes the values of the bound controls and writes all settings to the file.</summary>
        public void Save()
        {
            foreach (Binding b in bindings)
            {
                if (!b.Control.IsDisposed) Store(b);
            }
            List<string> lines = new List<string>();
            foreach (KeyValuePair<string, string> pair in values)
            {
                if (pair.Value != null) lines.Add(pair.Key + "=" + pair.Value);
            }
            File.WriteAllLines(fileName, lines.ToArray());
        }

        private void Apply(Binding b)
        {
            string value = Get(b.Key);
            if (value == null) return;
            Type type = b.Property.PropertyType;
            object v = type == typeof(object) ? value : TypeDescriptor.GetConverter(type).ConvertFromInvariantString(value);
            b.Property.SetValue(b.Control, v, null);
        }

        private void Store(Binding b)
        {
            object v = b.Property.GetValue(b.Control, null);
            values[b.Key] = v == null ? null : TypeDescriptor.GetConverter(v.GetType()).ConvertToInvariantString(v);
        }
    }
}
