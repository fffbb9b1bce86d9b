using SolbeTec.GUI;
using SolbeTec.GUI.Controls;
using SolbeTec.GUI.Controls.ColourPicker;
using SolbeTec.GUI.Controls.TableControls;
using SolbeTec.GUI.Events.GUIEvents;
using SolbeTec.GUI.Gadgets;
using SolbeTec.GUI.Gadgets.Dialogs;
using SolbeTec.GUI.Resources;
using SolbeTec.GUI.Styles;
using SolbeTec.GUI.CustomControls.ExplorerTree.ResourceExplorerControlElements;
using SolbeTec.GUI.Types.Table;
using SolbeTec.Preferences.Operations;
using SolbeTec.Resources.Plugins;
using SolbeTec.SharedControls.Controls;
using CorePlugins;
using SolbeTec.GUI.CustomControls.Details.Fields;
using SolbeTec.GUI.CustomControls.TooltipButton;
using SolbeTec.GUI.Gadgets.Dialogs.FileSelectors;
using CorePlugins.Attributes;
using Graphics;
using SolbeTec.Core.Utils;
using Graphics.Colour;

namespace SolbeTec.Plugins.PluginSelector;

/// <summary>
/// Grid subclass with no content of its own; the parameterless constructor keeps it creatable with
/// new.
/// </summary>
internal class PluginDisplay : Grid
{
    public PluginDisplay()
    {
    }
}
