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

        /// <summary>
        /// Whether the press is the hotkey's keys; with Shift held that no hotkey takes, the keys without it (the handler
        /// reads Shift itself, e.g. to extend a selection).
        /// </summary>
        public static bool IsPressed(string name)
        {
            var current = KeyboardShortcutManager.CurrentKeys;
            if (current == null || !KeyboardShortcutManager.Hotkeys.TryGetValue(name, out var keys))
                return false;
            bool Is(string bound, string pressed) => string.Equals(KeyboardShortcutManager.Normalise(bound), pressed, StringComparison.OrdinalIgnoreCase);
            var unshifted = string.Join("+", current.Split('+').Where(k => !k.Equals("Shift", StringComparison.OrdinalIgnoreCase)));
            return Is(keys, current) || Is(keys, unshifted) && !KeyboardShortcutManager.Hotkeys.Values.Any(bound => Is(bound, current));
        }
    }
}
