// Stands in for the GUI toolkit's input-value event (SolbeTec.GUI.InputValueChanged): an input's new value, as text.
namespace SolbeTec.GUI
{
    public delegate void InputValueChanged(string _value);
}
