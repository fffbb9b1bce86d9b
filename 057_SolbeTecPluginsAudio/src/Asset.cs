/*
 * Exposes audio asset queries and gain control by passing an integer handle straight to the
 * matching YYAL call. The static package and flag are set once by Initialise and cleared by
 * Dispose. The handle methods check neither, so they call YYAL whatever that state is.
 */
using CorePlugins.Attributes;
using SolbeTec.KeyboardShortcuts;
namespace SolbeTec.Plugins.Audio;

/// <summary>
/// Plugin Asset, provides audio instance functionality to the IDE.
/// </summary>
[Module("Asset", "Audio asset information")]
public class Asset : IProvideIDE
{
    /// <summary>
    /// Static, so every Asset instance shares one package and one initialised flag.
    /// </summary>
    static ModulePackage package;
    static bool initialised = false;

    public ModulePackage Package => package;
    public void Initialise(ModulePackage modulePackage)
    {
        // A repeat Initialise keeps the first package and ignores the new one.
        if(initialised)
            return;

        package = modulePackage;
        initialised = true;
    }

    public void Dispose()
    {
        if(!initialised)
            return;

        initialised = false;
    }

    [PluginFunction("audio_asset_exists", "", "audio_asset_exists", "command")]
    static public bool Exists(int handle) => YYAL.AudioExists(handle);
    
    static public float GetDuration(int handle) => YYAL.AudioGetDuration(handle);

    static public float GetGain(int handle) => YYAL.AudioGetGain(handle);
    
    /// <summary>
    /// rampTimeMs is passed through unchanged, and callers that omit it send 0.
    /// </summary>
    [PluginFunction("audio_asset_set_gain", "", "audio_asset_set_gain", "command")]
    static public void SetGain(int handle, float gain, int rampTimeMs = 0) => YYAL.AudioSetGain(handle, gain, rampTimeMs);
}
