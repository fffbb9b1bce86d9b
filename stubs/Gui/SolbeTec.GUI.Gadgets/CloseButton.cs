// Stands in for the GUI toolkit's close button (SolbeTec.GUI.Gadgets.CloseButton): a button that closes what it belongs to.
namespace SolbeTec.GUI.Gadgets
{
    public class CloseButton : Button
    {
        public CloseButton()
        {
        }

        public CloseButton(string _name) : base(_name)
        {
        }
    }
}
