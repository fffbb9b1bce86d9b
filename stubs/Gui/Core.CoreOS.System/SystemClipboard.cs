// Stands in for the OS clipboard (Core.CoreOS.System.SystemClipboard): kept in the process, headless.
namespace Core.CoreOS.System
{
    public static class SystemClipboard
    {
        private static string ms_text = string.Empty;

        public static void SetText(string _text) => ms_text = _text ?? string.Empty;

        public static string GetText() => ms_text;
    }
}
