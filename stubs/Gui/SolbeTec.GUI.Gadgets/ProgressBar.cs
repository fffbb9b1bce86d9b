// Stands in for the GUI toolkit's progress bar (SolbeTec.GUI.Gadgets.ProgressBar): how far a task is.
namespace SolbeTec.GUI.Gadgets
{
    public class ProgressBar : GUIBase
    {
        /// <summary>How far the task is, 0 to 1.</summary>
        public float ProgressValue { get; set; }

        public override string DisplayText => $"{ProgressValue * 100:0}%";
    }
}
