namespace SolbeTec.GUI.Gadgets.TextEditor
{
    /// <summary>
    /// The older text editor's panel (no file declares it; the code editor 021 replaces that editor, whose gadgets are not
    /// in the build): the document view it shows.
    /// </summary>
    public class TextEditorPanel : GUIBase
    {
        public FendaRen.DocumentView DocumentView { get; set; }
    }
}
