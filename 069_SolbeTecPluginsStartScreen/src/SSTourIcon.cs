using SolbeTec.GUI;

namespace SolbeTec.Plugins.StartScreen
{
    /// <summary>
    /// The numbered marker the tour and the wizard put beside what they explain (IconNumber: the step, -1 none; or a
    /// label of its own).
    /// </summary>
    public class SSTourIcon : GUIBase
    {
        public int IconNumber { get; set; } = -1;
        public string IconLabel { get; set; }

        public override string DisplayText => IconLabel ?? (IconNumber >= 0 ? IconNumber.ToString() : null);
    }
}
