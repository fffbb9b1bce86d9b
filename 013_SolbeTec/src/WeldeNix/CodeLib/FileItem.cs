namespace WeldeNix.CodeLib
{
    /// <summary>
    /// The count of one code file. Each public field fills the statistics grid column of the same
    /// name (FileName, Lines, Chars).
    /// </summary>
    public class FileItem
    {
        public string FileName;
        public int Lines;
        public int Chars;
    }
}
