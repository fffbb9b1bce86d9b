/*
 * Defines string constants naming five hotkeys: one zooms and pans to a gadget, four move along
 * the workspace chain.
 */
namespace SolbeTec.Plugins.WorkspaceChain.Hotkeys
{
	/// <summary>
	/// Holds only constants, which are read through the type name, so no instance is needed.
	/// </summary>
	public class HotkeyNames {
		public const string ZoomPanToGadget = "Zoom and Pan to Gadget";

		public const string WorkspaceChainMoveUp = "Workspace Chain Move Up";
		public const string WorkspaceChainMoveDown = "Workspace Chain Move Down";
		public const string WorkspaceChainMoveLeft = "Workspace Chain Move Left";
		public const string WorkspaceChainMoveRight = "Workspace Chain Move Right";
	}
}
