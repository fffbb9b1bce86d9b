namespace SolbeTec.TextEditor
{
    /// <summary>The older text editor's settings (no file declares the class; written from its callers): the kinds of text it colours.</summary>
    public static class Config
    {
        public enum eColourType
        {
            Default,
        }
    }
}
