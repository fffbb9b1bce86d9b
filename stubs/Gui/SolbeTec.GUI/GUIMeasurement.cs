// Stands in for the GUI toolkit's measurements (SolbeTec.GUI.GUIMeasurement, GUIAlignmentInput): a size or position
// and its unit; kept, not laid out (headless).
namespace SolbeTec.GUI
{
    public enum eGUIAlignmentMode
    {
        PIXEL,
        DPI,
    }

    public class GUIMeasurement
    {
        public float Value { get; }
        public eGUIAlignmentMode Mode { get; }

        public GUIMeasurement(float _value, eGUIAlignmentMode _mode)
        {
            Value = _value;
            Mode = _mode;
        }

        public static GUIMeasurement ZeroNativePixels => new GUIMeasurement(0f, eGUIAlignmentMode.PIXEL);

        public static GUIMeasurement NativePixels(float _value) => new GUIMeasurement(_value, eGUIAlignmentMode.PIXEL);

        public static GUIMeasurement DpiPixels(float _value) => new GUIMeasurement(_value, eGUIAlignmentMode.DPI);

        /// <summary>The measurement in pixels (headless: one pixel per DPI pixel).</summary>
        public float ToPixels(GUIBase _relativeTo) => Value;
    }

    public class GUIAlignmentInput : GUIMeasurement
    {
        public bool Relative { get; }

        public GUIAlignmentInput(float _value, eGUIAlignmentMode _mode, bool _relative) : base(_value, _mode)
        {
            Relative = _relative;
        }
    }
}
