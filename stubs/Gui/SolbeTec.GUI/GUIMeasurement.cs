// Stands in for the GUI toolkit's measurement (SolbeTec.GUI.GUIMeasurement): a value and its unit.
namespace SolbeTec.GUI
{
    public enum eGUIMeasurementMode
    {
        Pixels,
        DpiPixels,
        Percentage,
        DesktopDPIX,
        DPI1,
    }

    public class GUIMeasurement
    {
        public float value;
        public eGUIMeasurementMode mode;

        public GUIMeasurement()
        {
        }

        public GUIMeasurement(float _value, eGUIMeasurementMode _mode)
        {
            value = _value;
            mode = _mode;
        }

        /// <summary>The measurement in pixels (headless: one unit is one pixel).</summary>
        public float ToPixels(GUIBase _gadget) => value;

        public static GUIMeasurement DpiPixels(float _value) => new GUIMeasurement(_value, eGUIMeasurementMode.DpiPixels);
        public static GUIMeasurement NativePixels(float _value) => new GUIMeasurement(_value, eGUIMeasurementMode.Pixels);
        public static GUIMeasurement Percentage(float _value) => new GUIMeasurement(_value, eGUIMeasurementMode.Percentage);
        public static GUIMeasurement ZeroDpiPixels => DpiPixels(0);
    }
}
