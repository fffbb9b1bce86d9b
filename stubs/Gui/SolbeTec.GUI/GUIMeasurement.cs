// Stands in for the GUI toolkit's measurement (SolbeTec.GUI.GUIMeasurement): a length and its unit, kept.
namespace SolbeTec.GUI
{
    public struct GUIMeasurement
    {
        public float Value { get; }

        private GUIMeasurement(float _value)
        {
            Value = _value;
        }

        public static GUIMeasurement NativePixels(float _value) => new GUIMeasurement(_value);

        public static GUIMeasurement DpiPixels(float _value) => new GUIMeasurement(_value);
    }
}
