// Stands in for the GUI toolkit's alignment input (SolbeTec.GUI.GUIAlignmentInput): a measurement given by an
// alignment mode.
namespace SolbeTec.GUI
{
    public enum eGUIAlignmentMode
    {
        PIXEL,
        Percentage,
    }

    public class GUIAlignmentInput : GUIMeasurement
    {
        public eGUIAlignmentMode AlignmentMode { get; }

        public GUIAlignmentInput(float _value, eGUIAlignmentMode _mode, bool _dpiScaled = true)
            : base(_value, _mode == eGUIAlignmentMode.PIXEL ? eGUIMeasurementMode.Pixels : eGUIMeasurementMode.Percentage)
        {
            AlignmentMode = _mode;
        }
    }
}
