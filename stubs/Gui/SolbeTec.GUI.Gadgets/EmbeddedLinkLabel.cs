// Stands in for the GUI toolkit's label with links (SolbeTec.GUI.Gadgets.EmbeddedLinkLabel): a label whose caption
// may hold <a href="...">...</a> links, kept as written.
namespace SolbeTec.GUI.Gadgets
{
    public class EmbeddedLinkLabel : Label
    {
        /// <summary>Runs with the index of the link the user clicks.</summary>
        public Action<int> OnLinkClick;
    }
}
