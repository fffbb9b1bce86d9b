/*
 * Builds a list of Preference objects for a resource by reflection over the adapter registered for
 * it. GetPreferenceList reads each public property that the adapter's runtime type declares, keeps
 * those marked with Prefs and attaches their type and accessors. GetGameOptions pairs that list
 * with the adapter as one entry.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using SolbeTec.Core.Utils.Preferences;
using SolbeTec.GUI;

namespace SolbeTec.Resources
{
    public class GMOptionsAdapter : IDEResourceAdapter
    {
        public override string iconPath
        {
            get {
                return "IDE_Toolbar/icon_IDE_gamesettings.png";
            }
        }
        public List<KeyValuePair<Object, List<Preference>>> GetGameOptions()
        {
            SortedDictionary<string,KeyValuePair<Object, List<Preference>>> data = new();
            
            GMOptionsAdapter adapter = Resource.adapter<GMOptionsAdapter>();
            List<Preference> prefList = GetPreferenceList();
            data.Add(Resource.name, new KeyValuePair<Object, List<Preference>>(adapter, prefList));
            return data.Values.ToList();
        }

        public List<Preference> GetPreferenceList()
        {
            List<Preference> prefList = new ();
            GMOptionsAdapter adapter = Resource.adapter<GMOptionsAdapter>();
            // DeclaredOnly leaves out inherited properties, so a derived adapter lists only its
            // own options.
            foreach (PropertyInfo p in adapter.GetType().GetProperties(BindingFlags.Public | BindingFlags.DeclaredOnly | BindingFlags.Instance))
            {
                // Every getter runs, marked or not, so a single getter that throws stops the whole
                // list.
                Object val = p.GetMethod.Invoke(adapter,null);
                Prefs mi = null;
                
                if (Attribute.IsDefined(p, typeof(Prefs)))
                {
                    mi = (Prefs)Attribute.GetCustomAttribute(p, typeof(Prefs));
                }
                if (mi != null)
                {
                    // The type and accessors are stored on the attribute object that is handed to
                    // the Preference, which lets the Preference reach the live property.
                    mi.ReturnType = p.PropertyType;
                    mi.GetMethod = p.GetMethod;
                    mi.SetMethod = p.SetMethod;
                    prefList.Add(new Preference(mi.full_name, "", val, ePrefZone.GLOBAL, mi));
                }
            }

            return prefList;
        }

        public GMOptionsAdapter(ResourceBase _res) : base(_res) { }
    }
}
