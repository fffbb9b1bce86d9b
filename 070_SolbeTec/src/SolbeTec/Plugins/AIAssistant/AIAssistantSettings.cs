/*
 * Defines enumerations for assistant pages, window placement, chat sort order and chat filtering.
 */
using AIAssistant.Components;
using SolbeTec.Core;
using SolbeTec.Core.Utils;

namespace SolbeTec.Plugins.AIAssistant
{
	public enum eAIAsst_Page
	{
		Home,
		ChatHistory,
		Help,
		Chat,
	}

	public enum eAIAssistantPosition
	{
		FloatingWindow,
		LeftDock,
		RightDock,
	}

	public enum eChatSort
	{
		/// <summary>
		/// GetChatEntries sorts ascending by dateTime for this value, descending otherwise.
		/// </summary>
		NewLast,
		NewFirst
	}

	public enum eChatFilter
	{
		CurrentUser,
		AllUsers
	}
}
