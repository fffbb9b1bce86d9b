// Stands in for the GUI toolkit's group box (SolbeTec.GUI.Gadgets.Group): a captioned container.
namespace SolbeTec.GUI.Gadgets
{
    public class Group : StackPanel
    {
        public string Label { get; set; }
        public string LocalisedLabel { get; set; }
    }
}
