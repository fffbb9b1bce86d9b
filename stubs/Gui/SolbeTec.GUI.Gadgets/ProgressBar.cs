// Stands in for the GUI toolkit's progress bar (SolbeTec.GUI.Gadgets.ProgressBar): how far a task is.
namespace SolbeTec.GUI.Gadgets
{
    public class ProgressBar : GUIBase
    {
        public float Progress { get; set; }

        public override string DisplayText => $"{Progress * 100:0}%";
    }
}
