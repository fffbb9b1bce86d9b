// Part of the IDE start stand-in: the user's actions typed on standard input. Each goes through the
// same state changes and events a user's input raises in the GUI stand-in (stubs/Gui); nothing else.
//   :open FILE            open a project file (the open project closes first, asking to save changes)
//   :drop FILE...         drop files from the OS on the IDE
//   :windows              list the open windows, newest last, with their gadgets (#id type name: text, "(focused)"
//                         for the one with the keyboard focus, and "(disabled)" for a greyed-out or disabled one)
//   :chrome               list the main desktop's toolbar and menu bar with their gadgets (ids as :windows gives them)
//   :type GADGET TEXT     type text into a text box or an editable combo box, or (another gadget, or "." for the focused one) key presses
//   :edit RESOURCE [EVENT]   open a resource of the open project in its editor, as a double-click in the asset
//                         browser does; EVENT picks an object's event by its file name (Create_0)
//   :tick GADGET          tick/untick a check box
//   :select GADGET ITEM   pick an item of a combo box (tick/untick a flag-mode one's), a list box's row (its number from 1, or a text it shows),
//                         or the node of a tree view showing ITEM
//   :click GADGET         move the mouse onto a gadget and click it (a button's click, or a mouse press on any other):
//                         the click lands on the first gadget from it upwards that takes mouse presses; a greyed-out
//                         or hidden one (or one in a greyed-out or disabled gadget) takes none
//   :pick LIST TEXT       click the item of a list that shows the text (itself or a gadget in it)
//   :dclick GADGET        double-click a gadget (a list's row opens what it names)
//   :point GADGET X Y     move the mouse onto a point of a gadget (X Y from its top left), e.g. over an icon it draws
//   :rclick GADGET        right-click a gadget (opens its context menu)
//   :cell GRID ROW COLUMN [TEXT]   click a data grid's cell (row and column from 1, as the grid shows them), with a text:
//                         double-click it and type the text with Enter (the grid edits the cell unless it refuses)
//   :rcell GRID ROW COLUMN    right-click a data grid's cell (opens the grid's menu for its row)
//   :answer yes|no|cancel|ok|PATH   answer the newest open dialog (a file dialog takes a path or cancel)
//   :close [WINDOW]       close the newest (or the named) window
//   :languages            the languages read and their strings
//   :bookmarks            the bookmarks set (their number and place)
//   :wait SECONDS         wait while the IDE runs (its ticks and frames), e.g. for an install to finish
//   :wait TEXT [SECONDS]  the same until the console shows a line with the text (a build's end), at most SECONDS (60)
// GADGET is a gadget's name (looked for in the window holding the focused gadget, then the windows newest first),
// WINDOW/NAME (WINDOW: a window's name, or the type of a gadget in one, e.g. Debugger_LocalsView/data_grid), a #id of the
// last :windows listing, or the text a gadget shows. :windows lists what is shown (no hidden panel).
using Core.CoreOS.FileAPI;
using SolbeTec;
using SolbeTec.Core.Utils;
using SolbeTec.GUI;
using SolbeTec.GUI.Gadgets;
using SolbeTec.Plugins;
using Core.CoreOS.Input;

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
            case ":chrome":
                ListChrome();
                return true;
            case ":type":
                var typed = _args[0] == "." ? IDE.WindowManager.ActiveGadget : Find<GUIBase>(_args[0]);
                if (typed is TextBox { ReadOnly: true } readOnly)
                    m_out.WriteLine($"{readOnly.LayoutID.Name} takes no input");
                else if (typed is TextBox textBox)
                    Usable(textBox)?.Type(string.Join(" ", _args.Skip(1)));
                else if (typed is ComboBox { Editable: true } combo)
                    Usable(combo)?.Edit(string.Join(" ", _args.Skip(1)));
                else if (typed != null)
                    Usable(typed)?.TypeKeys(string.Join(" ", _args.Skip(1)));
                return true;
            case ":edit":
                Edit(_args[0], _args.ElementAtOrDefault(1));
                return true;
            case ":tick":
                Usable(Find<CheckBox>(_args[0]))?.Tick();
                return true;
            case ":select":
                var item = string.Join(" ", _args.Skip(1));
                var choice = Find<GUIBase>(_args[0]);
                if (choice is TreeView tree)
                {
                    if (!tree.SelectNode(item))
                        m_out.WriteLine($"{_args[0]} has no node {item}");
                }
                else if (choice is ListBox list)
                    Usable(list)?.Select(int.TryParse(item, out var index) ? index - 1 : list.Items.FindIndex(row => RowText(row).Contains(item)));
                else if (choice is ColourSelectButton colour)
                    Usable(colour)?.ChooseColour(new SolbeTec.Core.Utils.Colour(item));
                else
                    Usable(Find<ComboBox>(_args[0]))?.Select(item);
                return true;
            case ":wait":
                if (_args.Count == 1 && double.TryParse(_args[0], System.Globalization.CultureInfo.InvariantCulture, out var wait))
                    Wait(null, wait);
                else
                    Wait(_args[0], _args.Count > 1 && double.TryParse(_args[1], System.Globalization.CultureInfo.InvariantCulture, out var seconds) ? seconds : 60);
                return true;
            case ":click":
                Click(Find<GUIBase>(string.Join(" ", _args)));
                return true;
            case ":pick":
                var container = Find<GUIBase>(_args[0]);
                var text = string.Join(" ", _args.Skip(1));
                var picked = container.Gadgets.FirstOrDefault(g => g.DisplayText == text || g.Descendants().Any(d => d.DisplayText == text));
                if (picked == null)
                    m_out.WriteLine($"{_args[0]} shows no {text}");
                else
                    Click(picked);
                return true;
            case ":dclick":
                Find<GUIBase>(_args[0]).DoubleClick();
                return true;
            case ":rclick":
                Usable(Find<GUIBase>(string.Join(" ", _args)))?.RightClick();
                return true;
            case ":point":
                IDE.WindowManager.MoveMouseTo(Find<GUIBase>(_args[0]));
                Find<GUIBase>(_args[0]).MouseMove(float.Parse(_args[1], System.Globalization.CultureInfo.InvariantCulture), float.Parse(_args[2], System.Globalization.CultureInfo.InvariantCulture));
                return true;
            case ":cell":
                var grid = Usable(Find<SolbeTec.GUI.Gadgets.DataGrid.DataGrid>(_args[0]));
                int row = int.Parse(_args[1]) - 1, column = int.Parse(_args[2]) - 1;
                if (grid != null && _args.Count == 3)
                    grid.ClickCell(row, column);
                else if (grid != null)
                {
                    grid.EditCell(column, row);
                    grid.Type(string.Join(" ", _args.Skip(3)));
                }
                return true;
            case ":rcell":
                Usable(Find<SolbeTec.GUI.Gadgets.DataGrid.DataGrid>(_args[0]))?.ClickCell(int.Parse(_args[1]) - 1, int.Parse(_args[2]) - 1, eMouseButtons.Right);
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
            case ":bookmarks":
                foreach (var bookmark in IDE.BookmarkManager.Bookmarks)
                    m_out.WriteLine($"Bookmark {bookmark}");
                return true;
            case ":languages":
                foreach (var (language, strings) in Language.Languages)
                    m_out.WriteLine($"{language}{(language == Language.Current ? " (current)" : "")}: {strings.Count} strings");
                return true;
            default:
                return false;
        }
    }

    /// <summary>
    /// The user waits, the IDE running its ticks and frames, for the seconds, or (with a text) until the console shows a
    /// line with the text (a build's end, a game's output...); when the seconds pass first, says so.
    /// </summary>
    private void Wait(string? _text, double _seconds)
    {
        bool seen = false;
        ConsoleOutput listener = (_type, _stream, _key, _data) =>
        {
            if (_text != null && _data is string line && line.Contains(_text))
                seen = true;
        };
        StudioConsole.OnWrite.DoEveryTime(listener);
        try
        {
            var clock = System.Diagnostics.Stopwatch.StartNew();
            while (!seen && clock.Elapsed.TotalSeconds < _seconds)
            {
                Command.execute("ide_tick");
                RunFrames();
            }
            // The frames after it, as after any input.
            if (_text != null)
                RunFrames();
        }
        finally
        {
            StudioConsole.OnWrite.Remove(listener);
        }
        if (!seen && _text != null)
            m_out.WriteLine($"Waited {_seconds} s: no \"{_text}\" on the console");
    }

    /// <summary>The user's click: the mouse moves onto the gadget that takes it, which is clicked if it takes input.</summary>
    private void Click(GUIBase _gadget)
    {
        var target = _gadget;
        while (target != null && !target.HandleMouseEvents)
            target = target.Parent;
        target ??= _gadget;
        IDE.WindowManager.MoveMouseTo(target);
        if (!Shown(target) || !target.TakesInput)
            m_out.WriteLine($"{target.LayoutID.Name} takes no input");
        else if (target is Button button)
        {
            // A click gives the gadget the focus.
            IDE.WindowManager.SetFocus(button);
            button.Click();
        }
        else
            target.MouseDown();
    }

    /// <summary>Whether the gadget is shown: it and every gadget above it are visible and not taken out of the display.</summary>
    private static bool Shown(GUIBase _gadget)
    {
        for (var g = _gadget; g != null; g = g.Parent)
            if (!g.Visible || g.RequestDisabled)
                return false;
        return true;
    }

    /// <summary>The texts a list box row shows (its own and its gadgets').</summary>
    private static string RowText(GUIBase _row) =>
        string.Join(" ", new[] { _row }.Concat(_row.Descendants()).Select(g => g.DisplayText).Where(t => t != null));

    /// <summary>The gadget, when the user can act on it; a greyed-out one is reported and null returned.</summary>
    private T? Usable<T>(T _gadget) where T : GUIBase
    {
        if (_gadget.TakesInput)
            return _gadget;
        m_out.WriteLine($"{_gadget.LayoutID.Name} takes no input");
        return null;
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
            foreach (var gadget in window.Descendants().Where(Shown))
                List(gadget, Depth(gadget, window));
        }
    }

    /// <summary>The main desktop's toolbar and menu bar (its chrome, not a window).</summary>
    private static IEnumerable<GUIBase> DesktopChrome()
    {
        var details = IDE.WindowManager.GetDesktopDetails(DesktopManager.PrimaryDesktop);
        yield return details.stackPanel;
        yield return details.MasterMenuBar;
        if (IDE.WindowManager.RegisteredMenuBar is { Destroyed: false } registered)
            yield return registered;
    }

    /// <summary>Lists the main desktop's toolbar and menu bar with their gadgets (ids as :windows gives them).</summary>
    private void ListChrome()
    {
        m_listed.Clear();
        foreach (var bar in DesktopChrome())
        {
            m_out.WriteLine(bar is MenuBar ? "Menu bar" : "Toolbar");
            foreach (var gadget in bar.Descendants().Where(g => g.Visible))
                List(gadget, Depth(gadget, bar));
        }
    }

    private void List(GUIBase _gadget, int _depth)
    {
        m_listed.Add(_gadget);
        var text = _gadget.DisplayText;
        var focused = _gadget == IDE.WindowManager.ActiveGadget ? " (focused)" : "";
        var disabled = _gadget.Deactivated || _gadget.RequestDisabled ? " (disabled)" : "";
        m_out.WriteLine($"{new string(' ', 2 * _depth)}#{m_listed.Count} {_gadget.GetType().Name} {_gadget.LayoutID.Name}{focused}{(text == null ? "" : ": " + text.ReplaceLineEndings(" "))}{disabled}");
    }

    private static int Depth(GUIBase _gadget, GUIBase _window)
    {
        int depth = 0;
        for (var g = _gadget; g != null && g != _window; g = g.Parent)
            depth++;
        return depth;
    }

    /// <summary>The gadget by #id of the last listing, WINDOW/NAME, or NAME (the focused gadget's window first, then the newest).</summary>
    private T Find<T>(string _name) where T : class
    {
        if (_name.StartsWith('#') && int.TryParse(_name[1..], out var id) && id >= 1 && id <= m_listed.Count)
            return m_listed[id - 1] as T ?? throw new InvalidOperationException($"{_name} is no {typeof(T).Name}");

        // The window holding the focused gadget first (what the user sees in front), then the newest first.
        var focused = IDE.WindowManager.ActiveGadget;
        var windows = IDE.WindowManager.Windows.Reverse().OrderBy(w => !w.Descendants().Prepend(w).Contains(focused)).ToList();
        var parts = _name.Split('/', 2);
        if (parts.Length == 2 && windows.Any(w => w.LayoutID.Name == parts[0]))
            windows = windows.Where(w => w.LayoutID.Name == parts[0]).ToList();
        else if (parts.Length == 2 && windows.SelectMany(w => w.Descendants()).FirstOrDefault(g => g.GetType().Name == parts[0])?.FindGadget<T>(parts[1]) is T inGadget)
            return inGadget;
        else
            parts = new[] { _name };
        var name = parts[^1];
        foreach (var window in windows)
        {
            if (window.LayoutID.Name == name && window is T self)
                return self;
            if (window.FindGadget<T>(name) is T found)
                return found;
        }
        foreach (var window in windows)
            if (window.Descendants().Where(Shown).OfType<T>().FirstOrDefault(g => (g as GUIBase)?.DisplayText == name) is T shown)
                return shown;
        // Then the main desktop's chrome: its toolbar and menu bar.
        if (parts.Length == 1)
            foreach (var bar in DesktopChrome())
                if (bar.FindGadget<T>(name) is T found)
                    return found;
        // Last, a gadget of no name by its type's name (e.g. DnDWorkspace).
        foreach (var window in windows)
            if (window.Descendants().Where(Shown).OfType<T>().FirstOrDefault(g => g.GetType().Name == name) is T typed)
                return typed;
        throw new InvalidOperationException($"No {typeof(T).Name} named {_name} is open");
    }

    /// <summary>Opens the resource (or the object's event named by its file name) with its asset type's editor command.</summary>
    private void Edit(string _name, string? _event)
    {
        var resource = SolbeTec.Resources.ProjectInfo.Current?.FindResourceByName(_name)
            ?? throw new InvalidOperationException($"The open project has no resource {_name}");
        var assetType = resource.GetType().Name;
        if (_event != null)
        {
            resource = (resource as SolbeTec.Resources.GMObject)?.eventList.FirstOrDefault(e => Path.GetFileNameWithoutExtension(e.GetCodePath()) == _event)
                ?? throw new InvalidOperationException($"{_name} has no event {_event}");
        }
        var command = SolbeTec.Resources.IDEAssetData.GetData(assetType)?.defaultEditorCommand
            ?? throw new InvalidOperationException($"No editor opens {_name}");
        SolbeTec.Plugins.Command.execute(command, new List<SolbeTec.Resources.ResourceBase> { resource });
    }

    /// <summary>
    /// A key press on the focused gadget ("Ctrl+Z", "Enter"), with the keys the hotkey files bind; false when no
    /// gadget has the focus or the keys name no key.
    /// </summary>
    private static bool PressOnFocus(string _keys)
    {
        var gadget = IDE.WindowManager.ActiveGadget;
        var parts = _keys.Split('+').Select(k => k.Trim()).ToList();
        var modifiers = KeyModifiers.None;
        foreach (var part in parts.SkipLast(1))
            modifiers |= Enum.TryParse<KeyModifiers>(part, true, out var modifier) ? modifier : KeyModifiers.None;
        var last = parts[^1];
        if (gadget == null || !(Enum.TryParse<Key>(last.Length == 1 && char.IsDigit(last[0]) ? "_" + last : last, true, out var key)))
            return false;
        // The gadget that takes an input is drawn in the frames after it (an editor's selection is made when it is drawn).
        gadget.RequireRender = true;
        return SolbeTec.KeyboardShortcuts.KeyboardShortcutManager.PressOnFocus(_keys,
            () => gadget.OnKeyDown.ThrowInterrupt(_taken => _taken is true, key, Scancode.None, modifiers, false) is true);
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
