// Stands in for the GUI toolkit's gadget event signatures (SolbeTec.GUI): focus, keys, text, rendering, layout.
using Core.CoreOS.Input;
using SolbeTec.Core.Utils;

namespace SolbeTec.GUI
{
    public delegate void FocusEvent(bool _focus);

    public delegate void KeyPressedEvent(char _char);

    public delegate bool KeyDownEvent(Key _key, Scancode _scancode, KeyModifiers _modifiers, bool _repeat);

    public delegate void KeyUpEvent(Key _key, Scancode _scancode);

    public delegate void ImeTextInputEvent(string _text, int _start, int _length);

    public delegate void RenderEvent(TimeSpan _deltaTime, rect _contentArea);

    public delegate void LayoutUpdateEvent(bool _updated, rect _contentArea, rect _clipArea);

    public delegate void AdjustedForScrollBarsEvent(float _left, float _top, float _right, float _bottom);

    public delegate void ComboBoxSelectionChange(GUIBase _selection);

    public delegate void ScrollEvent(eGUIDirection _direction, float _value);
    public delegate bool MouseWheelEvent(float _delta, float _value, float _deltaX, float _valueX, eMouseButtons _buttons);

    public delegate void ActiveStateChangeEvent(bool _active);
}
