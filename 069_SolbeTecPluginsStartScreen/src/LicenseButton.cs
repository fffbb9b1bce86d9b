using SolbeTec.Core.Utils;
using SolbeTec.GUI.Gadgets;

namespace SolbeTec.Plugins.StartScreen
{
    /// <summary>An entry of the licences window: the name of a licence file; a click opens the file.</summary>
    public class LicenseButton : PointerButton
    {
        private string m_licensePath;

        public LicenseButton()
        {
            OnButtonClick.DoEveryTime(() => IDE.OpenBrowser(m_licensePath));
        }

        public string LicensePath
        {
            get => m_licensePath;
            set
            {
                m_licensePath = value;
                Label = FileAPIPath.GetFileName(value);
            }
        }
    }
}
