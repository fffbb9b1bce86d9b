// Stands in for the GUI toolkit's layout of a gadget (SolbeTec.GUI.GUILayout): what a gadget's layout converts
// (positions, measurements); headless a pixel is a pixel.
namespace SolbeTec.GUI
{
    public abstract class GUILayout
    {
        /// <summary>The measurement in pixels at the DPI scale (pixels in DPI pixels are scaled, others kept).</summary>
        public static float CalculateValue(float _dpiScale, GUIMeasurement _measurement) =>
            _measurement == null ? 0 : _measurement.mode == eGUIMeasurementMode.DpiPixels ? _measurement.value * _dpiScale : _measurement.value;

        /// <summary>The measurement in pixels at the DPI scale, within the size of the parent (its percentages), from its origin and scaled.</summary>
        public static float CalculateValue(float _dpiScale, GUIMeasurement _measurement, float _parentSize, float _origin, float _scale) =>
            _measurement == null ? 0 : _measurement.mode == eGUIMeasurementMode.Percentage ? _measurement.value / 100f * _parentSize * _scale + _origin : CalculateValue(_dpiScale, _measurement) * _scale + _origin;

        /// <summary>The layout's scale (none headless).</summary>
        public float AbsoluteScale => 1f;

        public abstract void ConvertScreenPositionToRelative(float _x, float _y, out float _rx, out float _ry);
    }
}
