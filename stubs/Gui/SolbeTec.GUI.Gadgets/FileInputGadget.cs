// Stands in for the GUI toolkit's file input gadget (SolbeTec.GUI.Gadgets.FileInputGadget): a text box
// holding a file path (its browse button's dialog is not opened headless: the user types the path); a
// typed path raises OnValueChanged.
using SolbeTec.Core.Utils;

namespace SolbeTec.GUI.Gadgets
{
    public class FileInputGadget : TextBox
    {
        /// <summary>The filter the browse dialog would offer: (localisation key, patterns).</summary>
        public Tuple<string, string> Filter { get; private set; }

        public WeakEvent<ValueChanged> OnValueChanged { get; } = new WeakEvent<ValueChanged>();

        /// <summary>The browse dialog would pick a folder (and offer to make a new one).</summary>
        public bool FolderOnly { get; set; }
        public bool ShowNewFolder { get; set; }

        /// <summary>The text box the path is typed in (the gadget itself).</summary>
        public TextBox TextBox => this;
        /// <summary>The button that opens the browse dialog (files can be dropped on it too).</summary>
        public Button BrowseButton { get; } = new Button();

        public FileInputGadget()
        {
            OnInputComplete.DoEveryTime(RaiseValueChanged);
        }

        private void RaiseValueChanged(string _text) => OnValueChanged.Throw(_text);

        public void SetFilterType(string _localisedName, string _patterns) => Filter = Tuple.Create(_localisedName, _patterns);

        public string ValueToString() => Text;

        public void ValueFromString(string _value) => Text = _value ?? string.Empty;

        /// <summary>Sets the path (e.g. a file dropped on the gadget) and raises OnValueChanged.</summary>
        public void UpdateValue(string _value)
        {
            ValueFromString(_value);
            OnValueChanged.Throw(_value);
        }

        /// <summary>Opens the file dialog for the path (headless: the user answers it with :answer).</summary>
        public void Browse()
        {
            var dialog = new global::Core.CoreOS.FileAPI.FileDialog(false);
            dialog.ShowDialog((_path, _filter) => Type(_path as string), null);
        }
    }
}
