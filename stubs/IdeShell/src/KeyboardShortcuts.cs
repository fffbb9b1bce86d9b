// Stands in for the IDE shell's keyboard shortcuts (SolbeTec.KeyboardShortcuts): plugins register
// shortcuts by hotkey name, hotkey files (from "hotkey" plugins) bind names to keys, and a key
// press runs the shortcuts bound to it.
using System.Text.Json;

namespace SolbeTec.KeyboardShortcuts
{
    /// <summary>
    /// A context that module shortcuts belong to (a module implements it).
    /// </summary>
    public interface IShortcutContext
    {
    }

    public abstract class Shortcut
    {
        public string Name { get; }
        public Action Action { get; }
        /// <summary>
        /// Runs only for an internal developer.
        /// </summary>
        public bool IsDeveloperOnly { get; set; }

        protected Shortcut(string name, Action action)
        {
            Name = name;
            Action = action;
        }
    }

    /// <summary>
    /// A shortcut of a module (its context): it runs for that module.
    /// </summary>
    public class ModuleShortcut : Shortcut
    {
        public IShortcutContext Context { get; }

        public ModuleShortcut(string name, Action action, IShortcutContext context) : base(name, action)
        {
            Context = context;
        }
    }

    /// <summary>
    /// A shortcut that runs whatever has focus.
    /// </summary>
    public class GlobalShortcut : Shortcut
    {
        public GlobalShortcut(string name, Action action) : base(name, action)
        {
        }
    }

    public static class KeyboardShortcutManager
    {
        private static readonly List<Shortcut> s_shortcuts = new();
        private static readonly Dictionary<string, string> s_keysByName = new();

        public static IReadOnlyDictionary<string, string> Hotkeys => s_keysByName;

        /// <summary>The keys of the press being handled (e.g. "Ctrl+Z"), while a gadget handles it; else null.</summary>
        public static string CurrentKeys { get; private set; }

        /// <summary>The hotkey of the name and the keys bound to it (null keys when none are).</summary>
        public static Hotkey GetHotkeyByName(string name) => new Hotkey(name, s_keysByName.GetValueOrDefault(name));

        /// <summary>
        /// Hands a key press to the gadget with the focus (its key handlers may ask Hotkey.IsPressed which hotkeys the
        /// keys are). Returns whether a handler took it.
        /// </summary>
        public static bool PressOnFocus(string keys, Func<bool> deliver)
        {
            var previous = CurrentKeys;
            CurrentKeys = Normalise(keys);
            try
            {
                return deliver();
            }
            finally
            {
                CurrentKeys = previous;
            }
        }

        /// <summary>"ctrl + z" and "Ctrl+Z" alike: the parts trimmed, joined by '+', compared without case.</summary>
        internal static string Normalise(string keys) => keys == null ? null : string.Join("+", keys.Split('+').Select(k => k.Trim()));

        public static void RegisterShortcut(Shortcut shortcut)
        {
            s_shortcuts.Add(shortcut);
        }

        /// <summary>Takes the shortcut off; false when it was not registered.</summary>
        public static bool UnregisterShortcut(Shortcut shortcut) => s_shortcuts.Remove(shortcut);

        /// <summary>
        /// Reads a hotkey file: a JSON object mapping hotkey names to keys, e.g.
        /// {"Run Memory Info": "Ctrl+Alt+M"}. A later file rebinds a name.
        /// </summary>
        public static void LoadHotkeyFile(string path)
        {
            var bindings = JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(path));
            foreach (var (name, keys) in bindings ?? new())
                s_keysByName[name] = keys;
        }

        /// <summary>
        /// Runs the shortcuts whose hotkey is bound to the keys; developer-only ones only for an
        /// internal developer. Returns the number run.
        /// </summary>
        public static int Press(string keys)
        {
            var names = s_keysByName.Where(p => string.Equals(p.Value, keys, StringComparison.OrdinalIgnoreCase)).Select(p => p.Key).ToList();
            var run = 0;
            foreach (var shortcut in s_shortcuts.Where(s => names.Contains(s.Name)).ToList())
            {
                if (shortcut.IsDeveloperOnly && !CorePlugins.CorePlugins.IsInternalDeveloper)
                    continue;
                shortcut.Action();
                run++;
            }
            return run;
        }
    }
}
