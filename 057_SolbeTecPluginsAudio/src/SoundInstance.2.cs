/*
 * Manages playback of one sound asset. It converts the source file through Cache, takes a
 * reference on the converted asset in YYAL, then drives one native playing instance through play,
 * pause, resume and stop, raising weak events on these transitions. The constructor, SwapAsset and
 * SoundPropertyUpdated all start PrepareToPlay, which moves internalState from Converting to
 * Stopped or ConversionFailed. Play starts a polling task that notices when the native instance
 * ends by itself. Gain, Offset and Loop are kept in the PlaybackConfiguration and also pushed to
 * the live instance when one exists, so the settings carry into the next Play.
 */
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using SolbeTec.Core.Utils;
using SolbeTec.Resources;

namespace SolbeTec.Plugins.Audio;

public class SoundInstance
{   
    /// <summary>
    /// Conversion and failure states are internal; State folds every value except Playing and
    /// Paused into SoundState.Stopped.
    /// </summary>
    private enum InternalState
    {
        Converting,
        ConversionFailed,
        Stopped,
        Playing,
        Paused,
        PlaybackFailed
    }
    
    public enum SoundState
    {
        Stopped,
        Playing,
        Paused
    }

    public WeakEventStruct<Action> OnPlay = new();
    public WeakEventStruct<Action> OnStop = new();
    public WeakEventStruct<Action> OnPause = new();
    public WeakEventStruct<Action> OnResume = new();
    public WeakEventStruct<Action> OnEnableLoop = new();
    public WeakEventStruct<Action> OnDisableLoop = new();
    public WeakEventStruct<Action> OnAssetChange = new();

    public WeakEventStruct<Action> OnConversionStart = new();
    public WeakEventStruct<Action> OnConversionSuccess = new();
    public WeakEventStruct<Action> OnConversionFailure = new();
    public WeakEventStruct<Action> OnConversionEmptyAsset = new();
    
    /// <summary>
    /// False only while Converting or after ConversionFailed, so a failed playback can still be
    /// retried.
    /// </summary>
    public bool CanPlay => internalState switch
    {
        InternalState.Playing => true,
        InternalState.Paused => true,
        InternalState.Stopped => true,
        InternalState.PlaybackFailed => true,
        _ => false
    };

    /// <summary>
    /// Replaced on each successful Play and cancelled by Stop to end that play's polling task.
    /// </summary>
    private CancellationTokenSource cancellationTokenSource = new();
    private InternalState internalState = InternalState.Converting;
    private bool Exists => YYAL.AudioExists(instHandle);

    private int instHandle = -1;
    private string convertedPath = null;
    /// <summary>
    /// Incremented by each PrepareToPlay call so a conversion finishing after a newer one has
    /// started can be recognised and dropped.
    /// </summary>
    private int prepareVersion;
    
    public string Path => playbackConfig.sound?.GetFullSoundPath();
    /// <summary>
    /// Resolved from convertedPath on every read, so it stops resolving once convertedPath is
    /// cleared; Duration returns 0 when no asset exists for it.
    /// </summary>
    public int AssetHandle => YYAL.GetAssetHandleFromPath(convertedPath);

    private PlaybackConfiguration playbackConfig;
    public float Duration => YYAL.AudioExists(AssetHandle) ? YYAL.AudioGetDuration(AssetHandle) : 0;
    
    public float Gain
    {
        // Reads the live instance when there is one, otherwise the stored value; the setter always
        // updates the stored value so a later Play uses it.
        get => Exists ? YYAL.AudioGetGain(instHandle) : playbackConfig.gain;
        set
        {
            playbackConfig.gain = value;
            if (Exists) YYAL.AudioSetGain(instHandle, value);
        }
    }
    
    public float Offset
    {
        get => Exists ? YYAL.AudioGetPlaybackPosition(instHandle) : playbackConfig.offset;
        set
        {
            playbackConfig.offset = value;
            if (Exists) YYAL.AudioSetPlaybackPosition(instHandle, value);
        }
    }

    public bool Loop
    {
        get => Exists ? YYAL.AudioLoopGetState(instHandle) : playbackConfig.loop;
        set
        {
            // Compares against the stored value rather than the live instance, so the loop events
            // fire only on an actual change.
            if (playbackConfig.loop == value) return;
            playbackConfig.loop = value;
            if (Exists) YYAL.AudioLoopSetState(instHandle, value);
            if (value) OnEnableLoop.Throw();
            else OnDisableLoop.Throw();
        }
    }

    public SoundState State => internalState switch
    {
        InternalState.Playing => SoundState.Playing,
        InternalState.Paused => SoundState.Paused,
        _ => SoundState.Stopped
    };
    public GMSound Resource => playbackConfig.sound;
    
    public SoundInstance(PlaybackConfiguration config)
    {
        playbackConfig = config;
        // PrepareToPlay runs synchronously up to its first await, so with no usable sound file the
        // state is already ConversionFailed when the constructor returns.
        if (playbackConfig.sound != null) playbackConfig.sound.OnDeleted += HandleAssetDeletion;
        
        OnAssetChange.Throw();
        PrepareToPlay();
    }

    public void Play()
    {
        // Calls are ignored while converting, after a failed conversion or when already playing; a
        // paused instance is handed to Resume.
        switch (internalState)
        {
            case InternalState.Converting or InternalState.ConversionFailed or InternalState.Playing:
                return;
            case InternalState.Paused:
                Resume();
                return;
            //if stopped or playback failed, start playing
            case InternalState.PlaybackFailed:
            default:
                instHandle = YYAL.AudioPlay(convertedPath, playbackConfig);
                // A handle of -1 means the native play failed; OnStop is raised so listeners learn
                // playback did not start, and the PlaybackFailed state still allows another Play.
                if (instHandle == -1)
                {
                    internalState = InternalState.PlaybackFailed;
                    OnStop.Throw();
                }
                else
                {
                    internalState = InternalState.Playing;
                    OnPlay.Throw();
                    // A fresh source is needed because the previous one may already be cancelled
                    // by Stop, which would end the new polling task at once.
                    cancellationTokenSource = new CancellationTokenSource();
                    RunPlaybackTask(cancellationTokenSource.Token);
                }
                return;
        }
    }

    public void Stop()
    {
        switch (internalState)
        {
            case InternalState.Converting or InternalState.ConversionFailed or InternalState.Stopped or InternalState.PlaybackFailed:
                return;
            //if playing, paused, or in some unpredictable state, stop
            default:
                YYAL.AudioStop(instHandle);
                instHandle = -1;
                // Offset goes back to 0 so the next Play starts from the beginning, and the poll
                // is cancelled so it cannot raise a second OnStop.
                playbackConfig.offset = 0;
                internalState = InternalState.Stopped;
                cancellationTokenSource.Cancel();
                OnStop.Throw();
                return;
        }
    }

    public void Pause()
    {
        switch (internalState)
        {
            case InternalState.Converting or InternalState.ConversionFailed or InternalState.Stopped or InternalState.Paused or InternalState.PlaybackFailed:
                return;
            //if playing or in some unpredictable state, pause
            case InternalState.Playing:
            default:
                YYAL.AudioPause(instHandle);
                internalState = InternalState.Paused;
                OnPause.Throw();
                return;
        }
    }

    public void Resume()
    {
        switch (internalState)
        {
            case InternalState.Converting or InternalState.ConversionFailed or InternalState.Stopped or InternalState.Playing or InternalState.PlaybackFailed:
                return;
            //if paused or in some unpredictable state, resume
            case InternalState.Paused:
            default:
                YYAL.AudioResume(instHandle);
                internalState = InternalState.Playing;
                OnResume.Throw();
                return;
        }
    }
    
    public bool Failed()
    {
        // True after either a conversion failure or a playback failure.
        return internalState == InternalState.ConversionFailed || internalState == InternalState.PlaybackFailed;
    }

    private void HandleAssetDeletion(object sender)
    {
        // Only a deletion of the currently assigned sound is acted on.
        if (sender != playbackConfig.sound) return;
        if (sender is not GMSound soundSender) return;
        
        // Cancel conversion
        Cache.CancelTasksForAsset(soundSender);

        // Swap to null
        SwapAsset(null);
        
        // Purge cache
        Cache.Purge(soundSender.name);
    }

    /// <summary>
    /// Reconverts the same sound while keeping the playback position, but leaves it stopped rather
    /// than resuming.
    /// </summary>
    public void SoundPropertyUpdated(string propertyName)
    {
        // Save and restore offset
        var offset = Offset;
        
        // Stop playback
        switch (internalState)
        {
            case InternalState.Playing:
            case InternalState.Paused:
                Stop();
                break;
        }
        
        // Unref asset
        YYAL.UnrefAsset(convertedPath);
        // Cleared so AssetHandle no longer resolves to the released asset.
        convertedPath = null;

        // Set offset
        playbackConfig.offset = offset;
        
        // Prepare to play
        internalState = InternalState.Converting;
        PrepareToPlay();
    }

    /// <summary>
    /// The order is stop, release the converted asset, move the deletion subscription, reset the
    /// offset, then reconvert; passing null ends in ConversionFailed with OnConversionEmptyAsset.
    /// </summary>
    public void SwapAsset(GMSound sound)
    {
        // Stop playback
        switch (internalState)
        {
            case InternalState.Playing:
            case InternalState.Paused:
                Stop();
                break;
        }

        // Unref asset
        YYAL.UnrefAsset(convertedPath);
        convertedPath = null;
        
        // Cleanup current sound
        if (playbackConfig.sound != null) playbackConfig.sound.OnDeleted -= HandleAssetDeletion;
        
        // Actually swap sound
        playbackConfig.sound = sound;
        if (playbackConfig.sound != null) playbackConfig.sound.OnDeleted += HandleAssetDeletion;
        playbackConfig.offset = 0;
        
        // Prepare to play
        internalState = InternalState.Converting;
        OnAssetChange.Throw();
        PrepareToPlay();
    }

    private async void PrepareToPlay()
    {
        var version = ++prepareVersion;
        OnConversionStart.Throw();
        // Check path exists
        if (playbackConfig.sound == null || string.IsNullOrEmpty(playbackConfig.sound.soundFile) || !File.Exists(playbackConfig.sound.GetFullSoundPath()))
        {
            // A missing sound, an empty file name or an absent file fails without calling Cache
            // and raises the empty-asset event instead of OnConversionFailure.
            internalState = InternalState.ConversionFailed;
            OnConversionEmptyAsset.Throw();
            return;
        }

        var (result, path) = await Cache.Convert(playbackConfig.sound);
        // A stale result is dropped; if call 2 finishes after call 3 began, version 2 differs from
        // prepareVersion 3 and the newer call sets the state.
        if (version != prepareVersion) return;

        switch (result)
        {
            case Cache.ConversionResult.Replaced:
                // Replaced raises no event and leaves the state as it was.
                break;
            case Cache.ConversionResult.Succeeded:
                convertedPath = path;
                // A -1 reference means the converted file could not be loaded; each successful
                // reference is released by UnrefAsset in SwapAsset or SoundPropertyUpdated.
                if (YYAL.RefAsset(convertedPath) == -1)
                {
                    internalState = InternalState.ConversionFailed;
                    OnConversionFailure.Throw();
                }
                else
                {
                    internalState = InternalState.Stopped;
                    // The sound's own volume is set on the asset, separate from the per-instance
                    // gain held in the configuration.
                    Asset.SetGain(AssetHandle, playbackConfig.sound.volume);
                    OnConversionSuccess.Throw();
                }

                break;
            default:
                internalState = InternalState.ConversionFailed;
                OnConversionFailure.Throw();
                break;
        }
    }

    /// <summary>
    /// Checks every 10 ms whether the native instance still exists; when it has ended by itself,
    /// the state returns to Stopped with offset 0 and OnStop is raised, while cancellation from
    /// Stop ends the loop quietly through the catch.
    /// </summary>
    private async void RunPlaybackTask(CancellationToken cancellationToken)
    {
        try
        {
            while (true)
            {
                cancellationToken.ThrowIfCancellationRequested();

                if (!Exists)
                {
                    instHandle = -1;
                    playbackConfig.offset = 0;
                    internalState = InternalState.Stopped;
                    OnStop.Throw();
                    return;
                }

                await Task.Delay(10, cancellationToken);
            }
        }
        catch (OperationCanceledException)
        {
        }
    }
    
    /// <summary>
    /// Listeners are cleared before SwapAsset so the stop and conversion events it raises reach no
    /// old subscriber; OnAssetChange is not cleared, so its listeners still see the swap to null.
    /// </summary>
    public void Reset()
    {
        // Stop callbacks
        OnPlay.ClearListeners();
        OnStop.ClearListeners();
        OnPause.ClearListeners();
        OnResume.ClearListeners();
        OnEnableLoop.ClearListeners();
        OnDisableLoop.ClearListeners();
        OnConversionStart.ClearListeners();
        OnConversionSuccess.ClearListeners();
        OnConversionFailure.ClearListeners();
        OnConversionEmptyAsset.ClearListeners();
        
        // Cancel conversion task
        Cache.CancelTasksForAsset(playbackConfig.sound);
        
        // Clear asset
        SwapAsset(null);
    }
}
