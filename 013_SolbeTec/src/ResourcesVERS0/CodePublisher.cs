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
    }
}
