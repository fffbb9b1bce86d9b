// Part of the IDE start stand-in: the keys the user presses (:key KEYS). Several chords on a line ("Ctrl+Tab Ctrl+Tab")
// are pressed in turn with every key of them held down until the line ends, as holding Ctrl while pressing Tab twice
// does; each chord runs the shortcuts bound to it.
using Core.CoreOS.Input;
using SolbeTec.KeyboardShortcuts;

namespace IdeHost;

public partial class Ide
{
    private void PressKeys(List<string> _words)
    {
        // "Ctrl + Z" (spaced) is one chord.
        var chords = _words.Contains("+") ? new List<string> { string.Join(" ", _words) } : _words;
        var held = chords.SelectMany(c => c.Split('+')).Select(ToKey).Where(k => k != Key.None).Distinct().ToList();
        foreach (var key in held)
            KeyboardManager.SetKeyDown(key, true);
        try
        {
            // The focused gadget (an editor) takes the key first, then the shortcuts bound to it run.
            foreach (var chord in chords)
                if (!PressOnFocus(chord) && KeyboardShortcutManager.Press(chord) == 0)
                    m_out.WriteLine($"No shortcut ran for {chord}");
        }
        finally
        {
            foreach (var key in held)
                KeyboardManager.SetKeyDown(key, false);
        }
    }

    private static Key ToKey(string _name) => _name.Trim().ToLowerInvariant() switch
    {
        "ctrl" or "control" => Key.LeftControl,
        "shift" => Key.LShift,
        "alt" => Key.LeftMenu,
        var name => Enum.TryParse<Key>(name, true, out var key) ? key : Key.None,
    };
}
