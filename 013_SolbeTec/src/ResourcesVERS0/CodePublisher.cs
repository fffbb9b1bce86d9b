namespace SolbeTec.Resources
{
    /// <summary>
    /// The publisher of code to the older text editor (its symbols and completion); off while the code editor
    /// (021) is the IDE's editor.
    /// </summary>
    public static class CodePublisher
    {
        public static bool Active { get; private set; } = true;

        public static void SetActive(bool _active) => Active = _active;

        /// <summary>
        /// The code of the files changed on disk (a replace in them): the older editor's symbols of them are read again.
        /// That editor is not in this tree, so while the code editor is the IDE's there is nothing to read them for.
        /// </summary>
        public static void ReparseAll(System.Collections.Generic.List<string> _files)
        {
        }
    }
}
