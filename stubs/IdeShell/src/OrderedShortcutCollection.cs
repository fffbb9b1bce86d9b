// Stands in for the IDE shell's ordered shortcut collection (SolbeTec.KeyboardShortcuts.OrderedShortcutCollection): named
// hotkeys and their actions, tried in order while a condition holds; the first whose hotkey is pressed runs.
namespace SolbeTec.KeyboardShortcuts
{
    public class OrderedShortcutCollection : IDisposable
    {
        private readonly Func<bool> m_condition;
        private readonly List<(string Name, Action Action)> m_shortcuts;

        public OrderedShortcutCollection(Func<bool> condition, params (string, Action)[] shortcuts)
        {
            m_condition = condition;
            m_shortcuts = shortcuts.ToList();
        }

        /// <summary>Runs the first shortcut whose hotkey is the press being handled; false when none is.</summary>
        public bool TryExecute(out string name)
        {
            name = null;
            if (m_condition != null && !m_condition())
                return false;
            foreach (var (hotkey, action) in m_shortcuts)
            {
                if (Hotkey.IsPressed(hotkey))
                {
                    name = hotkey;
                    action();
                    return true;
                }
            }
            return false;
        }

        public void Dispose() => m_shortcuts.Clear();
    }
}
