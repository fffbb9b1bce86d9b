// Stands in for the GUI toolkit's measurement (SolbeTec.GUI.GUIMeasurement): a value and its unit.
namespace SolbeTec.GUI
{
    public enum eGUIMeasurementMode
    {
        Pixels,
        DpiPixels,
        NativePixels,
        Percentage,
        DesktopDPIX,
        DPI1,
        /// <summary>A size in pixels at every scale.</summary>
        AllPixels,
        AUTOSIZE,
        PIXELS = Pixels,
        FloatPixels = Pixels,
    }

    public class GUIMeasurement
    {
        public float value;
        public eGUIMeasurementMode mode;

        public GUIMeasurement()
        {
        }

        /// <summary>A size in screen pixels.</summary>
        public GUIMeasurement(float _value) : this(_value, eGUIMeasurementMode.Pixels)
        {
        }

        public GUIMeasurement(float _value, eGUIMeasurementMode _mode)
        {
            value = _value;
            mode = _mode;
        }

        public static GUIMeasurement DpiPixels(float _value) => new GUIMeasurement(_value, eGUIMeasurementMode.DpiPixels);

        /// <summary>The same kind of measurement with another value.</summary>
        public GUIMeasurement WithValue(float _value) => new GUIMeasurement(_value, mode);
        public static GUIMeasurement NativePixels(float _value) => new GUIMeasurement(_value, eGUIMeasurementMode.Pixels);
        public static GUIMeasurement Percentage(float _value) => new GUIMeasurement(_value, eGUIMeasurementMode.Percentage);
        public static GUIMeasurement ZeroDpiPixels => DpiPixels(0);
        public static GUIMeasurement ZeroNativePixels => NativePixels(0);

        public override string ToString() => $"{value} {mode}";

        /// <summary>The value in pixels for the gadget (a percentage of its parent's visible size).</summary>
        public float ToPixels(GUIBase _gadget) => mode == eGUIMeasurementMode.Percentage ? value / 100f * (_gadget?.Parent?.VerticalPageSize ?? 0) : value;

        /// <summary>The measurement in pixels at the DPI scale given.</summary>
        public float ToPixelsWithSpecificDpi(float _dpiScale) => GUILayout.CalculateValue(_dpiScale, this);
    }
}
