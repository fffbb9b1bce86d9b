// Stands in for the GUI toolkit's measurements (SolbeTec.GUI.GUIMeasurement, GUIAlignmentInput): a size or a
// position with its unit, kept as given; nothing is laid out.
namespace SolbeTec.GUI
{
    public enum eGUIMeasurementMode
    {
        Pixels,
        DpiPixels,
        NativePixels,
        Percentage,
    }

    public enum eGUIAlignmentMode
    {
        PIXEL,
    }

    public class GUIMeasurement
    {
        public float Value { get; }
        public eGUIMeasurementMode Mode { get; }

        public GUIMeasurement(float _value, eGUIMeasurementMode _mode)
        {
            Value = _value;
            Mode = _mode;
        }

        public static GUIMeasurement DpiPixels(float _value) => new GUIMeasurement(_value, eGUIMeasurementMode.DpiPixels);
        public static GUIMeasurement NativePixels(float _value) => new GUIMeasurement(_value, eGUIMeasurementMode.NativePixels);
        public static GUIMeasurement Percentage(float _value) => new GUIMeasurement(_value, eGUIMeasurementMode.Percentage);

        public override string ToString() => $"{Value} {Mode}";
    }

    /// <summary>A position or size given in alignment units (_scaled: scaled by the screen's DPI).</summary>
    public class GUIAlignmentInput : GUIMeasurement
    {
        public GUIAlignmentInput(float _value, eGUIAlignmentMode _mode, bool _scaled = false)
            : base(_value, _scaled ? eGUIMeasurementMode.DpiPixels : eGUIMeasurementMode.Pixels)
        {
        }
    }
}
