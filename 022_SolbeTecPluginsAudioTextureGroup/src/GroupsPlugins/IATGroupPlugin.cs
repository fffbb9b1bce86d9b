/*
 * Contract for a group plugin: a config-change hook, its current base group, whether it is the
 * default group, and a settable ignore-targets flag.
 */
using SolbeTec.Resources;

namespace SolbeTec.Plugins.AudioTextureGroups.GroupsPlugins;
internal interface IATGroupPlugin
{
    void ConfigChanged();

    GMBaseGroup CurrentBaseGroup { get; }

    bool IsDefaultGroup { get; }

    bool IgnoreTargetsChanged { get; set; }
}
