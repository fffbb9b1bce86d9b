// Part of the IDE start stand-in: the user's actions typed on standard input. Each goes through the
// same state changes and events a user's input raises in the GUI stand-in (stubs/Gui); nothing else.
//   :open FILE            open a project file (the open project closes first, asking to save changes)
//   :drop FILE...         drop files from the OS on the IDE
//   :windows              list the open windows, newest last, with their gadgets (#id type name: text)
//   :type GADGET TEXT     type text into a text box
//   :tick GADGET          tick/untick a check box
//   :select GADGET ITEM   pick an item of a combo box
//   :click GADGET         click a gadget (a button's click, or a mouse press on any other)
//   :answer yes|no|cancel|ok|PATH   answer the newest open dialog (a file dialog takes a path or cancel)
//   :close [WINDOW]       close the newest (or the named) window
//   :languages            the languages read and their strings
//   :wait SECONDS         let time pass (the ticks and frames run)
// GADGET is a gadget's name (looked for in the windows, newest first), WINDOW/NAME, or a #id of the
// last :windows listing.
using Core.CoreOS.FileAPI;
using SolbeTec;
using SolbeTec.Core.Utils;
using SolbeTec.GUI;
using SolbeTec.GUI.Gadgets;
using SolbeTec.Plugins;

namespace IdeHost;

public partial class Ide
{
    private readonly List<GUIBase> m_listed = new();

    /// <summary>Runs the line if it is a user action; false when it is none.</summary>
    private bool RunUserAction(string _name, List<string> _args)
    {
        switch (_name)
        {
            case ":open":
                var project = Path.GetFullPath(_args[0]);
                IDE.CloseProject(() => IDE.OpenProject(project, "open_project"), true);
                return true;
            case ":drop":
                if (IDE.WindowManager.DropFiles(_args.Select(Path.GetFullPath).ToList()) == 0)
                    m_out.WriteLine("Nothing takes files dropped on the IDE");
                return true;
            case ":windows":
                ListWindows();
                return true;
            case ":type":
                Find<TextBox>(_args[0]).Type(string.Join(" ", _args.Skip(1)));
                return true;
            case ":tick":
                Find<CheckBox>(_args[0]).Tick();
                return true;
            case ":select":
                Find<ComboBox>(_args[0]).Select(string.Join(" ", _args.Skip(1)));
                return true;
            case ":click":
                var gadget = Find<GUIBase>(_args[0]);
                if (gadget is Button button)
                    button.Click();
                else
                    gadget.MouseDown();
                return true;
            case ":answer":
                Answer(string.Join(" ", _args));
                return true;
            case ":close":
                var window = _args.Count > 0 ? Find<GUIBase>(_args[0]) : IDE.WindowManager.Windows.LastOrDefault();
                if (window == null)
                    m_out.WriteLine("No window is open");
                else
                    window.Close();
                return true;
            case ":wait":
                // Time passes: the IDE's ticks and frames run meanwhile.
                var until = DateTime.Now.AddSeconds(double.Parse(_args[0], System.Globalization.CultureInfo.InvariantCulture));
                while (DateTime.Now < until)
                {
                    Command.execute("ide_tick");
                    RunFrames();
                }
                return true;
            case ":languages":
                foreach (var (language, strings) in Language.Languages)
                    m_out.WriteLine($"{language}{(language == Language.Current ? " (current)" : "")}: {strings.Count} strings");
                return true;
            default:
                return false;
        }
    }

    private void ListWindows()
    {
        m_listed.Clear();
        var windows = IDE.WindowManager.Windows;
        if (windows.Count == 0)
            m_out.WriteLine("No window is open");
        foreach (var window in windows)
        {
            List(window, 0);
            foreach (var gadget in window.Descendants().Where(g => g.Visible))
                List(gadget, Depth(gadget, window));
        }
    }

    private void List(GUIBase _gadget, int _depth)
    {
        m_listed.Add(_gadget);
        var text = _gadget.DisplayText;
        m_out.WriteLine($"{new string(' ', 2 * _depth)}#{m_listed.Count} {_gadget.GetType().Name} {_gadget.LayoutID.Name}{(text == null ? "" : ": " + text.ReplaceLineEndings(" "))}");
    }

    private static int Depth(GUIBase _gadget, GUIBase _window)
    {
        int depth = 0;
        for (var g = _gadget; g != null && g != _window; g = g.Parent)
            depth++;
        return depth;
    }

    /// <summary>The gadget by #id of the last listing, WINDOW/NAME, or NAME (newest window first).</summary>
    private T Find<T>(string _name) where T : class
    {
        if (_name.StartsWith('#') && int.TryParse(_name[1..], out var id) && id >= 1 && id <= m_listed.Count)
            return m_listed[id - 1] as T ?? throw new InvalidOperationException($"{_name} is no {typeof(T).Name}");

        var windows = IDE.WindowManager.Windows.Reverse().ToList();
        var parts = _name.Split('/', 2);
        if (parts.Length == 2)
            windows = windows.Where(w => w.LayoutID.Name == parts[0]).ToList();
        var name = parts[^1];
        foreach (var window in windows)
        {
            if (window.LayoutID.Name == name && window is T self)
                return self;
            if (window.FindGadget<T>(name) is T found)
                return found;
        }
        throw new InvalidOperationException($"No {typeof(T).Name} named {_name} is open");
    }

    /// <summary>Answers the newest open dialog: a file dialog with a path (or cancel), another by its button.</summary>
    private void Answer(string _answer)
    {
        var dialog = IDE.WindowManager.Windows.LastOrDefault(w => w is DialogBase or FileDialog);
        switch (dialog)
        {
            case null:
                m_out.WriteLine("No dialog is open");
                break;
            case FileDialog file when _answer.Equals("cancel", StringComparison.OrdinalIgnoreCase):
                file.Close();
                break;
            case FileDialog file:
                file.Choose(Path.GetFullPath(_answer));
                break;
            default:
                var button = dialog.Gadgets.OfType<Button>().FirstOrDefault(b => b.LayoutID.Name.Equals(_answer, StringComparison.OrdinalIgnoreCase))
                    ?? throw new InvalidOperationException($"The dialog has no {_answer} button");
                button.Click();
                break;
        }
    }
}
