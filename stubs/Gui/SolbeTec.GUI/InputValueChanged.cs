// Stands in for the GUI toolkit's input-value event (SolbeTec.GUI.InputValueChanged).
namespace SolbeTec.GUI
{
    public delegate void InputValueChanged(string _value);
}
