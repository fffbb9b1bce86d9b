using SolbeTec.Core.Utils;
using SolbeTec.GUI.Gadgets;

namespace SolbeTec.Plugins.StartScreen
{
    public class StartScreenSlideButton : PointerToggleButton
    {
        /// <summary>
        /// This field is shared across every instance, so only one slide button, across all
        /// banners, shows the active style at a time.
        /// </summary>
        private static StartScreenSlideButton m_activeButton;

        /// <summary>
        /// The banner object in charge of the carousel
        /// </summary>
        public StartScreenBanner Banner;

        /// <summary>
        /// Constructor for this class
        /// </summary>
        public StartScreenSlideButton()
        {
            this.StyleName = "sp_banner_slide_button";

            this.OnMouseUp.DoEveryTime(MouseClick);
        }

        /// <summary>
        /// Changes the active button for the carousel
        /// </summary>
        public void MakeCurrent()
        {
            // Restores the inactive style on the previously active button before this one takes
            // the active style.
            if(m_activeButton != null)
                m_activeButton.StyleName = "sp_banner_slide_button";

            m_activeButton = this;
            this.StyleName = "sp_banner_slide_button_active";
        }

        /// <summary>
        /// Event called when this button is clicked
        /// </summary>
        private void MouseClick(float _mousex, float _mousey, eMouseButtons _buttons)
        {
            // Clicks are ignored while the button is disabled.
            if (!SysFlags.HasFlag(GUI.eSysFlags.Enabled)) return;

            MakeCurrent();
            if (this.Banner != null)
            {
                // Without a Banner, the click only changes which button is highlighted.
                this.Banner.MoveTo(this);
            }
        }
    }
}
