namespace SolbeTec.Utils
{
    /// <summary>What a name check shows the user (no file declares it; written from its callers).</summary>
    public static class ValidationHelper
    {
        /// <summary>The warning last shown about an invalid name.</summary>
        public static MessageDialog WarningDialog { get; set; }
    }
}
