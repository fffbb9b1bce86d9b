/*
 * Declares an internal Grid subclass whose empty constructor adds nothing beyond Grid.
 */
using SolbeTec.GUI;
using SolbeTec.GUI.Gadgets;
using CorePlugins;
using CorePlugins.Attributes;
using SolbeTec.Core.Utils;

namespace SolbeTec.Plugins.PluginSelector;

internal class PluginDisplay : Grid
{
    public PluginDisplay()
    {
    }
}
