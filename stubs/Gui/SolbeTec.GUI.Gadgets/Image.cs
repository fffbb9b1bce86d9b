// Stands in for the GUI toolkit's image gadget (SolbeTec.GUI.Gadgets.Image): the image it shows, by path, or the
// image (a frame of it) set on it, kept; a layout may name a picture of the GUI skin (SkinImage).
using SolbeTec.GUI;

namespace SolbeTec.GUI.Gadgets
{
    public class Image : GUIBase
    {
        private string m_imagePath;

        /// <summary>The image file shown; a new one raises OnValueChanged with its path.</summary>
        public string ImagePath
        {
            get => m_imagePath;
            set
            {
                bool changed = m_imagePath != value;
                m_imagePath = value;
                if (changed)
                    OnValueChanged.Throw(value);
            }
        }

        /// <summary>A picture of the GUI skin (its path under the skin's folder, as a layout names it) shown until another is.</summary>
        public string SkinImage { set => ImagePath = SolbeTec.GUI.Styles.GUIStyle.ResolveGUIPath(value); }

        public SolbeTec.Core.Utils.WeakEvent<InputValueChanged> OnValueChanged { get; } = new SolbeTec.Core.Utils.WeakEvent<InputValueChanged>();
        public string FontImagePath { get; set; }
        public global::Graphics.IconTTF FontIcon { get; set; }
        public eImageFlags ImageFlags { get; set; }
        public GUIMeasurement VectorIconSize { get; set; }
        /// <summary>The image shown (a frame of it), kept.</summary>
        public ImageRef FrameImage { get; private set; }

        public void SetFrame(ImageRef _image, int _frame, object Src = null)
        {
            FrameImage = _image;
        }

        public void ClearFrames() => FrameImage = null;

        /// <summary>A click the image takes (a mouse press with the button let go over it).</summary>
        public SolbeTec.Core.Utils.WeakEvent<Action> OnFocusAccept { get; } = new SolbeTec.Core.Utils.WeakEvent<Action>();

        /// <summary>The area the image is drawn in, with its margins.</summary>
        public SolbeTec.Core.Utils.rect MarginRenderRect => RelativeContentRect;

        public override void MouseDown(SolbeTec.Core.Utils.eMouseButtons _buttons = SolbeTec.Core.Utils.eMouseButtons.Left)
        {
            base.MouseDown(_buttons);
            OnFocusAccept.Throw();
        }
    }
}
