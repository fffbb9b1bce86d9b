// Stands in for the GUI toolkit's mark of a gadget that shows an editor's document (SolbeTec.GUI.IDocumentViewer).
namespace SolbeTec.GUI
{
    public interface IDocumentViewer
    {
    }
}
