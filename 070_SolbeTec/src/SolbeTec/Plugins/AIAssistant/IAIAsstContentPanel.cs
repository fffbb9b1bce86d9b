/*
 * Contract for assistant content panels: an active-state toggle and a header context menu.
 */
using SolbeTec.Core;
using SolbeTec.GUI.Gadgets;

namespace SolbeTec.Plugins.AIAssistant
{
	internal interface IAIAsstContentPanel
	{
		void SetActive( bool active );
		ContextMenu HeaderMenu { get; }
	}
}
