// Stands in for the IDE shell's hotkey (SolbeTec.KeyboardShortcuts.Hotkey): a named hotkey and the keys bound to it (from
// the hotkey files); IsPressed tells a key handler whether the press it handles is that hotkey.
namespace SolbeTec.KeyboardShortcuts
{
    public class Hotkey
    {
        public string Name { get; }
        public string Keys { get; }

        public Hotkey(string name, string keys)
        {
            Name = name;
            Keys = keys;
        }

        /// <summary>What a menu or tool tip shows: the keys.</summary>
        public string Caption => Keys ?? string.Empty;

        public static bool IsPressed(string name)
        {
            var current = KeyboardShortcutManager.CurrentKeys;
            return current != null && KeyboardShortcutManager.Hotkeys.TryGetValue(name, out var keys)
                && string.Equals(KeyboardShortcutManager.Normalise(keys), current, StringComparison.OrdinalIgnoreCase);
        }
    }
}
