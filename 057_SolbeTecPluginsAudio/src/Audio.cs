/*
 * Connects the YYAL audio backend to the IDE and exposes sound playback as plugin commands.
 * Initialise starts YYAL and continues only if that succeeds. It then registers a per-tick YYAL
 * update and routes emitter, bus and effect resource calls to YYAL. Dispose undoes these steps by
 * putting stub implementations back, removing the tick and shutting YYAL down. The static command
 * methods take a sound instance typed as object and cast it on every call, so they rely on callers
 * passing the value InstanceCreate returned.
 */
using CorePlugins.Attributes;
using SolbeTec.KeyboardShortcuts;
using SolbeTec.Core.Utils;
using SolbeTec.Resources;
using SolbeTec.Resources.YYAL.Data;
using SolbeTec.Resources.YYAL.Interfaces;
using SolbeTec.Resources.YYAL.Stubs;
using Graphics;

namespace SolbeTec.Plugins.Audio;

/// <summary>
/// Plugin Audio, provides audio instance functionality to the IDE.
/// </summary>
[Module("Audio", "Audio functionality for the IDE")]
public class Audio : IProvideIDE
{
    static ModulePackage package;
    static bool initialised = false;
    /// <summary>
    /// Holds the id returned by Command.add so Dispose can remove the same tick command; -1 means
    /// no tick is registered.
    /// </summary>
    static long yyalTickCmdId = -1;

    public ModulePackage Package => package;
    public void Initialise(ModulePackage modulePackage)
    {
        // A repeat call returns here, so YYAL is not started twice and a second tick command is
        // not added.
        if(initialised)
            return;

        package = modulePackage;
        
        bool lYYALInitResult = false; 
        try { lYYALInitResult = YYAL.Init(); }
        catch (Exception e) { NorraVio.PrintException("YYAL.Init: "+e.Message, e); lYYALInitResult = false; }
        // When YYAL fails, whether it returns false or throws (the exception is logged),
        // Initialise stops with initialised still false. Package stays set, but no tick or
        // resource routing is added. Dispose then does nothing, audio_has_init reports false, and
        // a later Initialise call tries YYAL.Init again.
        if (!lYYALInitResult) return;

        // audio ticker
        yyalTickCmdId = Command.add(YYAL.Tick, "yyal_tick", "ide_tick", "yyal_tick");

        // Register YYAL_Windows implementation with the GameMaker resource assemblies
        GMAudioEmitter.SetImpl(
            YYAL.EmitterCreate,
            YYAL.EmitterFree,
            YYAL.EmitterSetPosition,
            YYAL.EmitterSetFalloff,
            YYAL.EmitterSetGain,
            YYAL.EmitterSetPitch,
            YYAL.EmitterSetBus);

        AudioBus.SetImpl(
            YYAL.BusCreate,
            YYAL.BusFree,
            YYAL.BusGetParameter,
            YYAL.BusSetParameter,
            YYAL.BusGetEffect,
            YYAL.BusSetEffect,
            YYAL.BusClearEffect);

        GMAudioEffect.SetImpl(
            YYAL.EffectCreate,
            YYAL.EffectFree,
            YYAL.EffectSetParameter);
        
        IconTTF.Indirection.Add("au_icon_copyfile", 0xE800);
        IconTTF.Indirection.Add("au_icon_fileinfo", 0xE801);
        
        // The flag is set only after every registration above has run, so a true value means the
        // whole setup finished.
        initialised = true;
    }

    public void Dispose()
    {
        // If Initialise never succeeded, there is nothing to undo and YYAL is never told to quit.
        if(!initialised)
            return;

        // Restore stub implementations
        GMAudioEmitter.SetImpl(
            StubAudioEmitter.Create,
            StubAudioEmitter.Free,
            StubAudioEmitter.SetPosition,
            StubAudioEmitter.SetFalloff,
            StubAudioEmitter.SetGain,
            StubAudioEmitter.SetPitch,
            StubAudioEmitter.SetBus);

        AudioBus.SetImpl(
            StubAudioBus.Create,
            StubAudioBus.Free,
            StubAudioBus.GetParameter,
            StubAudioBus.SetParameter,
            StubAudioBus.GetEffect,
            StubAudioBus.SetEffect,
            StubAudioBus.ClearEffect);

        GMAudioEffect.SetImpl(
            StubAudioEffect.Create,
            StubAudioEffect.Free,
            StubAudioEffect.SetParameter);

        // The tick command is removed before YYAL.Quit, so no IDE tick calls YYAL.Tick after
        // shutdown. The id is then reset to -1.
        Command.remove(yyalTickCmdId);
        yyalTickCmdId = -1;
        YYAL.Quit();

        initialised = false;
    }

    /// <summary>
    /// _o is ignored. The result is true only between a successful Initialise and the next Dispose.
    /// </summary>
    [PluginFunction("audio_has_init", "", "Has the audio initialised", "command")]
    static public bool AudioHasInit(object _o) => initialised;
    
    /// <summary>
    /// The emitter handle is stored in the configuration as given. The new instance is returned
    /// without being played.
    /// </summary>
    [PluginFunction("audio_instance_create", "", "audio_instance_create", "command")]
    static public SoundInstance InstanceCreate(GMSound sound, bool loop, int emitter) =>
        new(new PlaybackConfiguration { sound = sound, loop = loop, emitterHandle = emitter });
        
    /// <summary>
    /// inst must be a SoundInstance. Any other type throws InvalidCastException at the cast, as in
    /// every method below.
    /// </summary>
    [PluginFunction("audio_instance_play", "", "audio_instance_play", "command")]
    static public void InstancePlay(object inst) => ((SoundInstance)inst).Play();
    
    [PluginFunction("audio_instance_stop", "", "audio_instance_stop", "command")]
    static public void InstanceStop(object inst) => ((SoundInstance)inst).Stop();
    
    [PluginFunction("audio_instance_pause", "", "audio_instance_pause", "command")]
    static public void InstancePause(object inst) => ((SoundInstance)inst).Pause();
    
    [PluginFunction("audio_instance_get_asset_handle", "", "audio_instance_get_asset_handle", "command")]
    static public int InstanceGetAssetHandle(object inst) => ((SoundInstance)inst).AssetHandle;
        
    [PluginFunction("audio_instance_get_duration", "", "audio_instance_get_duration", "command")]
    static public float InstanceGetAssetDuration(object inst) => ((SoundInstance)inst).Duration;
        
    [PluginFunction("audio_instance_set_loop_state", "", "audio_instance_set_loop_state", "command")]
    static public void InstanceSetLoopState(object inst, bool state) => ((SoundInstance)inst).Loop = state;
                    
    [PluginFunction("audio_instance_set_gain", "", "audio_instance_set_gain", "command")]
    static public void InstanceSetGain(object inst, float gain) => ((SoundInstance)inst).Gain = gain;
    
    [PluginFunction("audio_instance_set_offset", "", "audio_instance_set_offset", "command")]
    static public void InstanceSetAssetOffset(object inst, float offset) => ((SoundInstance)inst).Offset = offset;
                        
    /// <summary>
    /// Only the Playing state counts, so a paused or stopped instance returns false.
    /// </summary>
    [PluginFunction("audio_instance_is_playing", "", "audio_instance_is_playing", "command")]
    static public bool InstanceIsPlaying(object inst) => ((SoundInstance)inst).State == SoundInstance.SoundState.Playing;
    
    [PluginFunction("audio_instance_get_resource", "", "audio_instance_get_resource", "command")]
    static public GMSound InstanceGetResource(object inst) => ((SoundInstance)inst).Resource;
    
    /// <summary>
    /// The property name is passed through unchanged, and SoundInstance.SoundPropertyUpdated
    /// decides what to do with it.
    /// </summary>
    [PluginFunction("audio_instance_property_updated", "", "audio_instance_property_updated", "command")]
    static public void InstanceResourcePropertyUpdated(object inst, string property) => ((SoundInstance)inst).SoundPropertyUpdated(property);
}
