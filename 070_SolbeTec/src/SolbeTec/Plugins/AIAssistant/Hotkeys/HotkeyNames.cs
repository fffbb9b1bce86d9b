/*
 * String identifiers for the assistant's keyboard shortcuts; EntryPoint registers Open.
 */
namespace SolbeTec.Plugins.AIAssistant.Hotkeys
{
	public static class HotkeyNames
	{
		public const string SearchNext = "AIAssistant.SearchNext";
		public const string SearchPrev = "AIAssistant.SearchPrev";
		public const string Open = "AIAssistant.Open";
	}
}
