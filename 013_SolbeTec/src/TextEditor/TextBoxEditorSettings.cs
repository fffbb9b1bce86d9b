using SolbeTec.GUI;

namespace SolbeTec.TextEditor
{
    /// <summary>The settings of a one-line text box's editor (no file declares it; written from its callers): its text style.</summary>
    public class TextBoxEditorSettings
    {
        public ITextStyleConfig StyleConfig { get; }

        public TextBoxEditorSettings(ITextStyleConfig _styleConfig)
        {
            StyleConfig = _styleConfig;
        }
    }
}
