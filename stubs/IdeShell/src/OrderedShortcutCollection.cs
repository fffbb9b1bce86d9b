// Stands in for the IDE shell's ordered shortcut collection (SolbeTec.KeyboardShortcuts.OrderedShortcutCollection).
namespace SolbeTec.KeyboardShortcuts
{
    public class OrderedShortcutCollection
    {
    }
}
