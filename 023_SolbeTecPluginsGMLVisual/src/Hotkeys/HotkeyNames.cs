/*
 * Holds the visual editor's hotkey names as string constants, so every lookup shares one spelling
 * per hotkey.
 */
namespace SolbeTec.Plugins.GMLVisual.Hotkeys
{
	public class HotkeyNames
	{
		public const string AddComment				= "Add Comment";
		public const string RemoveComment			= "Remove Comment";
		public const string DisableSelectedNodes	= "Disable Selected Nodes";
		public const string EnableSelectedNodes		= "Enable Selected Nodes";
		public const string DragAll					= "Drag All";
		public const string PanTo					= "GmlVisual.PanTo";
	}
}
