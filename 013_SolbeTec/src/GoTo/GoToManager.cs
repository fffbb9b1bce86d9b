using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using SolbeTec.Core.Utils.Preferences;

namespace SolbeTec.GoTo
{
    /// <summary>
    /// The Go To window's drivers and settings (no file declares the class; written from its callers): every class of
    /// the loaded assemblies (the IDE's and the plugins') that implements IGoToDriver is a driver, made once.
    /// </summary>
    public static class GoToManager
    {
        /// <summary>A query shorter than this finds only recently used entries.</summary>
        public const int MIN_QUERY_LENGTH = 2;

        public class GoToPreferences
        {
            /// <summary>The most results the window lists.</summary>
            public int MaxItemCount { get; set; } = 50;
            public bool EnableStyling { get; set; } = true;
            public bool PrefSearchGameOptions { get; set; } = true;
        }

        public static GoToPreferences Preferences { get; } = new GoToPreferences();

        /// <summary>The style of the matched part of a result's name.</summary>
        public static SolbeTec.GUI.Styles.GUIStyle HighlightStyle { get; } = new SolbeTec.GUI.Styles.GUIStyle();

        private static readonly Dictionary<Type, IGoToDriver> ms_drivers = new Dictionary<Type, IGoToDriver>();
        private static readonly HashSet<Assembly> ms_scanned = new HashSet<Assembly>();

        /// <summary>The drivers of the loaded assemblies (a plugin loaded since the last call adds its own).</summary>
        public static IEnumerable<IGoToDriver> GetDrivers()
        {
            foreach (var assembly in AppDomain.CurrentDomain.GetAssemblies())
            {
                if (!ms_scanned.Add(assembly))
                    continue;
                Type[] types;
                try { types = assembly.GetTypes(); }
                catch (ReflectionTypeLoadException e) { types = e.Types.Where(t => t != null).ToArray(); }
                foreach (var type in types)
                {
                    if (type.IsAbstract || !typeof(IGoToDriver).IsAssignableFrom(type) || ms_drivers.ContainsKey(type) || type.GetConstructor(Type.EmptyTypes) == null)
                        continue;
                    ms_drivers[type] = (IGoToDriver)Activator.CreateInstance(type);
                }
            }
            return ms_drivers.Values.ToList();
        }

        /// <summary>Whether the user may see the preference (its feature flag, if it has one, is on).</summary>
        public static bool UserCanAccessPreference(Prefs _attributes)
        {
            return _attributes == null || string.IsNullOrEmpty(_attributes.FeatureFlag) || IDE.IsFeatureEnabled(_attributes.FeatureFlag);
        }
    }
}
