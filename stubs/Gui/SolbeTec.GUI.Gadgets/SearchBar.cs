// Stands in for the GUI toolkit's search bar (SolbeTec.GUI.Gadgets.SearchBar): a text box whose text filters a list.
namespace SolbeTec.GUI.Gadgets
{
    public class SearchBar : TextBox
    {
        public bool FilterStyle { get; set; }

        /// <summary>Raised with the text as the user types it (as OnTextChanged).</summary>
        public SolbeTec.Core.Utils.WeakEvent<TextChanged> OnSearchTextUpdated => OnTextChanged;
    }
}
