using SolbeTec.GUI;
using SolbeTec.GUI.Gadgets;

namespace SolbeTec.Plugins.StartScreen
{
    /// <summary>
    /// A media cell of the start page's side panel: shows an entry of the start-page service (its title and picture,
    /// cached under the Media folder); a press opens its address.
    /// </summary>
    public class SSMediaPanel : GUIBase
    {
        private readonly Label m_title = new Label();
        private readonly Image m_image = new Image { HandleMouseEvents = false };
        private SidePanelItem m_item;

        public int Index { get; }

        public SSMediaPanel(int _index)
        {
            Index = _index;
            HandleMouseEvents = true;
            AddChildGadget(m_image);
            AddChildGadget(m_title);
            OnMouseDown.DoEveryTime((_x, _y, _buttons) =>
            {
                if (!string.IsNullOrEmpty(m_item?.link))
                {
                    StartScreenModule.Analytics_SendMarketingClick("side_panel", m_item.title, m_item.link);
                    IDE.OpenBrowser(m_item.link);
                }
            });
        }

        public void Init(SidePanelItem _item)
        {
            m_item = _item;
            m_title.Caption = _item.title;
            SSDownloadCache.GetImageFile(_item.image_url, SSDownloadCache.kMediaCache, (_filename) =>
            {
                if (!m_image.Destroyed)
                {
                    m_image.ImagePath = _filename;
                }
            });
        }

        public override string DisplayText => m_item?.title;
    }
}
