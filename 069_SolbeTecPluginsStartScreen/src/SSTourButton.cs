using SolbeTec.Core.Utils;
using SolbeTec.GUI;

namespace SolbeTec.Plugins.StartScreen
{
    /// <summary>
    /// A button of the start page's button bar (new, open, import, browse) with the tour marker that numbers it
    /// during the tour. A press on it lands on its button.
    /// </summary>
    public class SSTourButton : GUIBase
    {
        public PointerToggleButton m_button { get; } = new PointerToggleButton();
        public SSTourIcon TourIcon { get; } = new SSTourIcon();

        public SSTourButton()
        {
            AddChildGadget(m_button);
            AddChildGadget(TourIcon);
        }

        /// <summary>The button's caption (a localisation key), as the layout gives it.</summary>
        public string LocalisedLabel
        {
            get => m_button.LocalisedLabel;
            set => m_button.LocalisedLabel = value;
        }

        public int IconNumber
        {
            get => TourIcon.IconNumber;
            set => TourIcon.IconNumber = value;
        }

        public override string DisplayText => m_button.DisplayText;

        public override void MouseDown(eMouseButtons _buttons = eMouseButtons.Left)
        {
            if (m_button.HandleMouseEvents)
                m_button.Click();
        }
    }
}
