// Stands in for the GUI toolkit's input gadgets (SolbeTec.GUI.Gadgets.IInputGadget): a gadget whose value reads (and is
// set) as text.
namespace SolbeTec.GUI.Gadgets
{
    public interface IInputGadget
    {
        string ValueToString();
        void ValueFromString(string _value);
    }
}
