/*
 * Declares a callback type that takes one GMAIChat and returns nothing.
 */
using SolbeTec.Resources;

namespace AIAssistant.Components
{
	public delegate void OpenChatCallback( GMAIChat chat );
}
