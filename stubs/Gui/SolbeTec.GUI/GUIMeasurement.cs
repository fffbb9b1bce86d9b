// Stands in for the GUI toolkit's measurements (SolbeTec.GUI.GUIMeasurement): a size or a position with its
// unit, kept as given; nothing is laid out (a DPI pixel is a pixel).
namespace SolbeTec.GUI
{
    public enum eGUIMeasurementMode
    {
        Pixels,
        DpiPixels,
        NativePixels,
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

        /// <summary>The measurement in pixels of the gadget's display.</summary>
        public float ToPixels(GUIBase _gadget) => Value;

        public override string ToString() => $"{Value} {Mode}";
    }
}
