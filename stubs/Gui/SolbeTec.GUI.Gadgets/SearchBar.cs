// Stands in for the GUI toolkit's search bar (SolbeTec.GUI.Gadgets.SearchBar): a text box whose typed text is
// the search (OnSearchTextUpdated).
using SolbeTec.Core.Utils;

namespace SolbeTec.GUI.Gadgets
{
    public class SearchBar : TextBox
    {
        public WeakEvent<TextChanged> OnSearchTextUpdated { get; } = new WeakEvent<TextChanged>();

        public SearchBar()
        {
            OnTextChanged.DoEveryTime(_text => OnSearchTextUpdated.Throw(_text));
        }
    }
}
