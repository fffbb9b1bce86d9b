// Stands in for the GUI toolkit's scroll bar (SolbeTec.GUI.Gadgets.ScrollBar): its slider, arrow buttons and steps.
using SolbeTec.Core.Utils;

namespace SolbeTec.GUI.Gadgets
{
    public class ScrollBar : GUIBase
    {
        public eGUIDirection Direction { get; }
        public eScrollBarFlags ScrollBarFlags { get; set; }
        public float ButtonIncrement { get; set; }
        public float MouseMoveIncrement { get; set; }
        public float WheelIncrement { get; set; }
        public float FlowIncrement { get; set; }
        public Slider Slider { get; } = new Slider("slider");
        public Button[] ScrollButtons { get; } = { new Button("scroll_decrement"), new Button("scroll_increment") };

        public ScrollBar(eGUIDirection _direction, string _name = null) : base(_name)
        {
            Direction = _direction;
        }
    }

    /// <summary>The slider of a scroll bar: its value up to MaxValue, its bar and thumb.</summary>
    public class Slider : GUIBase
    {
        public float Value { get; set; }
        public float MaxValue { get; set; }
        public GUIBase Bar { get; } = new GUIBase("bar");
        public GUIBase Thumb { get; } = new GUIBase("thumb");
        public ContextMenu ContextMenu { get; set; }

        public WeakEvent<Action<float>> OnSliderValueChanged { get; } = new WeakEvent<Action<float>>();
        /// <summary>Raised with the value (as text) the user slid to.</summary>
        public WeakEvent<InputValueChanged> OnValueChanged { get; } = new WeakEvent<InputValueChanged>();
        public float MinValue { get; set; }
        /// <summary>The smallest step the value moves by (1: whole numbers).</summary>
        public float MinDragIncrement { get; set; }
        /// <summary>The slider's value (as Value).</summary>
        public float SliderValue { get => Value; set => Value = value; }

        public Slider()
        {
        }

        public Slider(string _name) : base(_name)
        {
        }
    }
}
