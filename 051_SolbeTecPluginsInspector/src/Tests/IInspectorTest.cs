namespace SolbeTec.Plugins.Inspector.Tests
{
    /// <summary>A test layout the inspector's development window shows (no file declares one; the window lists them).</summary>
    public interface IInspectorTest
    {
        SolbeTec.GUI.GUIBase CreateGadget();
    }
}
