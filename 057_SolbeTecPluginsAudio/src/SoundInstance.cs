/*
 * Wraps one playable sound: it converts the source GMSound through Cache, holds a YYAL reference
 * on the converted path, and plays that path through a native instance handle. The constructor
 * starts an asynchronous conversion, and Play only acts once conversion has reached Stopped. A
 * polling task started by Play watches the handle and falls back to Stopped when the native
 * instance disappears. Gain, Offset and Loop are stored in playbackConfig and also pushed to the
 * live handle when one exists, so values set beforehand apply on the next AudioPlay. Changing the
 * asset or its properties stops playback, releases the reference and converts again.
 */
#nullable enable
namespace SolbeTec.Plugins.Audio;
using System.Threading;
using System.Threading.Tasks;
using System;
using System.IO;
using Core.Utils;
using Resources;

public class SoundInstance {
	/// <summary>
	/// Adds conversion and failure phases to the public SoundState; State reports every phase
	/// except Playing and Paused as Stopped.
	/// </summary>
	private enum InternalState {
		Converting = 0,
		ConversionFailed,
		Stopped,
		Playing,
		Paused,
		PlaybackFailed
	}

	public enum SoundState {
		Stopped = 0,
		Playing,
		Paused
	}
	public WeakEventStruct<Action> OnPlay = new ();
	public WeakEventStruct<Action> OnStop = new ();
	public WeakEventStruct<Action> OnPause = new ();
	public WeakEventStruct<Action> OnResume = new ();
	public WeakEventStruct<Action> OnEnableLoop = new ();
	public WeakEventStruct<Action> OnDisableLoop = new ();
	public WeakEventStruct<Action> OnAssetChange = new ();
	public WeakEventStruct<Action> OnConversionStart = new ();
	public WeakEventStruct<Action> OnConversionSuccess = new ();
	public WeakEventStruct<Action> OnConversionFailure = new ();
	public WeakEventStruct<Action> OnConversionEmptyAsset = new ();
	
	private CancellationTokenSource cancellationTokenSource;
	private InternalState internalState;
	/// <summary>
	/// Holds -1 whenever no native instance is owned; Stop and the polling task reset it to -1.
	/// </summary>
	private int instHandle;
	private PlaybackConfiguration playbackConfig;
	/// <summary>
	/// Lets the property getters read live values from the native instance while one exists, and
	/// the stored configuration otherwise.
	/// </summary>
	private bool Exists => YYAL.AudioExists(instHandle);

	// Maps to YYAudioPath in C++ land
	private string? convertedPath;
	/// <summary>
	/// PlaybackFailed counts as playable because Play calls AudioPlay again from that state.
	/// </summary>
	public bool CanPlay => internalState is InternalState.Stopped or InternalState.Playing or InternalState.Paused or InternalState.PlaybackFailed;
	public string? Path => playbackConfig.sound?.GetFullSoundPath();
	/// <summary>
	/// Resolved from convertedPath on every read, so it only refers to a real asset after a
	/// successful conversion.
	/// </summary>
	public int AssetHandle => YYAL.GetAssetHandleFromPath(convertedPath);
	public float Duration =>  YYAL.AudioExists(AssetHandle) ? YYAL.AudioGetDuration(AssetHandle) : 0;

	public float Gain {
		get => Exists ? YYAL.AudioGetGain(instHandle) : playbackConfig.gain;
		set {
			playbackConfig.gain = value;
			if (Exists) {
				YYAL.AudioSetGain(instHandle, value);
			}
		}
	}

	public float Offset {
		get => Exists ? YYAL.AudioGetPlaybackPosition(instHandle) : playbackConfig.offset;
		set {
			playbackConfig.offset = value;
			if (Exists) {
				YYAL.AudioSetPlaybackPosition(instHandle, value);
			}
		}
	}

	public bool Loop {
		get => Exists ? YYAL.AudioLoopGetState(instHandle) : playbackConfig.loop;
		set {
			// Compares with the stored configuration rather than the live state, so the loop
			// events fire only when the stored value actually changes.
			if (playbackConfig.loop == value) {
				return;
			}
			playbackConfig.loop = value;
			if (Exists) {
				YYAL.AudioLoopSetState(instHandle, value);
			}
			if (value) {
				OnEnableLoop.Throw();
			} else {
				OnDisableLoop.Throw();
			}
		}
	}

	public SoundState State {
		get {
			return internalState switch {
				InternalState.Playing => SoundState.Playing,
				InternalState.Paused => SoundState.Paused,
				_ => SoundState.Stopped,
			};
		}
	}

	public GMSound? Resource => playbackConfig.sound;
	
	/// <summary>
	/// PrepareToPlay is async void, so the constructor can return while the instance is still
	/// Converting and Play is ignored.
	/// </summary>
	public SoundInstance(PlaybackConfiguration config) {
		cancellationTokenSource = new CancellationTokenSource();
		internalState = InternalState.Converting;
		convertedPath = null;
		playbackConfig = config;
		if (playbackConfig.sound != null) {
			playbackConfig.sound.OnDeleted += HandleAssetDeletion;
		}
		OnAssetChange.Throw();
		PrepareToPlay();
		instHandle = -1;
	}

	public void Play() {
		switch (internalState) {
			// The discard pattern in the last case means any state not listed here starts a new
			// playback.
			case InternalState.Converting or InternalState.ConversionFailed or InternalState.Playing: return;
			case InternalState.Paused: Resume(); return;
			case InternalState.Stopped or InternalState.PlaybackFailed or _: {
				instHandle = YYAL.AudioPlay(convertedPath!, playbackConfig);
				// AudioPlay returns -1 when it cannot start; OnStop fires so listeners learn that
				// playback did not begin.
				if (instHandle == -1) {
					internalState = InternalState.PlaybackFailed;
					OnStop.Throw();
					return;
				}
				internalState = InternalState.Playing;
				OnPlay.Throw();
				// Each play gets a fresh token source because Stop cancels the previous one, which
				// ends that play's polling task.
				cancellationTokenSource = new CancellationTokenSource();
				RunPlaybackTask(cancellationTokenSource.Token);
				return;
			}
		}
	}

	public void Stop() {
		switch (internalState) {
			case InternalState.Converting or InternalState.ConversionFailed or InternalState.Stopped or InternalState.PlaybackFailed: return;
			case InternalState.Playing or InternalState.Paused or _: {
				YYAL.AudioStop(instHandle);
				instHandle = -1;
				// Reset so the next Play starts from the beginning; Pause keeps both the handle
				// and the position.
				playbackConfig.offset = 0;
				internalState = InternalState.Stopped;
				cancellationTokenSource.Cancel();
				OnStop.Throw();
				return;
			}
		}
	}

	public void Pause() {
		switch (internalState) {
			case InternalState.Converting or InternalState.ConversionFailed or InternalState.Stopped or InternalState.Paused or InternalState.PlaybackFailed: return;
			case InternalState.Playing or _: {
				YYAL.AudioPause(instHandle);
				internalState = InternalState.Paused;
				OnPause.Throw();
				return;
			}
		}
	}

	public void Resume() {
		switch (internalState) {
			case InternalState.Converting or InternalState.ConversionFailed or InternalState.Stopped or InternalState.Playing or InternalState.PlaybackFailed: return;
			case InternalState.Paused or _: {
				YYAL.AudioResume(instHandle);
				internalState = InternalState.Playing;
				OnResume.Throw();
				return;
			}
		}
	}

	public bool Failed() {
		return internalState is InternalState.ConversionFailed or InternalState.PlaybackFailed;
	}

	public void SoundPropertyUpdated(string propertyName) {
		// Read before Stop, because Stop zeroes playbackConfig.offset. For example, a live
		// position of 3.5 is captured here and written back below, so playback after reconversion
		// resumes at 3.5.
		float offset = Offset;
		switch (internalState) {
			case InternalState.Playing or InternalState.Paused: {
				Stop();
				break;
			}
			case InternalState.Converting: {
				break; // PrepareToPlay is called later
			}
			case InternalState.ConversionFailed: {
				break; // PrepareToPlay is called later
			}
			case InternalState.Stopped: {
				break; 
			}
			case InternalState.PlaybackFailed: {
				break; 
			}
		}
		
		// Releases the reference taken by RefAsset in PrepareToPlay before the path is dropped.
		YYAL.UnrefAsset(convertedPath);
		convertedPath = null;
		playbackConfig.offset = offset;
		internalState = InternalState.Converting;
		PrepareToPlay();
	}

	public void SwapAsset(GMSound? sound) {
		// Need to stop or else AL explodes
		switch (internalState) {
			case InternalState.Playing or InternalState.Paused: {
				Stop();
				break;
			}

			case InternalState.Converting: {
				break; // PrepareToPlay is called later
			}
			case InternalState.ConversionFailed: {
				break; // PrepareToPlay is called later
			}
			case InternalState.Stopped: {
				break;
			}
			case InternalState.PlaybackFailed: {
				break;
			}
		}
		
		YYAL.UnrefAsset(convertedPath);
		convertedPath = null;
		// Moves the deletion subscription from the old sound to the new one, so only deletion of
		// the current asset is handled.
		if (playbackConfig.sound != null) {
			playbackConfig.sound.OnDeleted -= HandleAssetDeletion;
		}
		playbackConfig.sound = sound;
		if (playbackConfig.sound != null) {
			playbackConfig.sound.OnDeleted += HandleAssetDeletion;
		}
		// A new asset always starts at position 0, unlike SoundPropertyUpdated, which keeps the
		// position.
		playbackConfig.offset = 0;
		internalState = InternalState.Converting;
		OnAssetChange.Throw();
		PrepareToPlay();
	}

	private void HandleAssetDeletion(object sender) {
		// If our source asset is deleted while we've got a sound conversion task running which will never complete
		// then we need to cancel the conversion task as the corresponding callback won't run.
		// Also, we should delete the cached (now invalid) song, so when we construct a new SoundInstance 
		// with a new Sound, we don't  find garbage in the cache.
		if (sender == playbackConfig.sound) {
			GMSound gmSound = (GMSound)sender;
			Cache.CancelTasksForAsset(gmSound);
			// SwapAsset(null) releases the converted asset and ends in ConversionFailed, because
			// PrepareToPlay rejects a null source.
			this.SwapAsset(null);
			Cache.Purge(gmSound.name);
		}
	}

	private async void PrepareToPlay() {
		OnConversionStart.Throw();
		GMSound? src = playbackConfig.sound;
		// A missing sound, an empty file name or a file absent on disk all fail at once, without
		// calling Cache.
		if (src == null || string.IsNullOrEmpty(src.soundFile) || !File.Exists(src.GetFullSoundPath())) {
			Log.WriteLine(eLog.Default, "Rejected audio conversion request as source asset is invalid");
			internalState = InternalState.ConversionFailed;
			OnConversionEmptyAsset.Throw();
			return;
		}
		
		// The state stays Converting while this awaits; SwapAsset or SoundPropertyUpdated may run
		// meanwhile, which the check below detects.
		Tuple<Cache.ConversionResult, string?>? result = await Cache.Convert(src);
		
		// Conversion task somehow failed
		if (result == null) {
			Log.WriteLine(eLog.Default, "Audio conversion task returned a null result");
			internalState = InternalState.ConversionFailed;
			OnConversionFailure.Throw();
			return;
		}
		// Our SoundInstance's source asset got changed while the conversion task was running,
		// We don't have access to the old CancellationToken so we just bail (conversion is still running)
		if (src != playbackConfig.sound) {
			Log.WriteLine(eLog.Default, "Sound asset changed during conversion - discarding stale conversion result");
			return;
		}
		
		switch (result.Item1) {
			// We were replaced by a newer conversion task
			case Cache.ConversionResult.Replaced: {
				// The state is left as Converting, so this instance cannot play until a later
				// PrepareToPlay completes.
				Log.WriteLine(eLog.Default, "Audio conversion task was replaced - discarding stale task result");
				break;
			}
			case Cache.ConversionResult.Succeeded: {
				this.convertedPath = result.Item2;
				Log.WriteLine(eLog.Default, "Converted audio path: " + (convertedPath ?? "<null>"));
				// RefAsset returns -1 on failure; a successful reference is balanced by UnrefAsset
				// in SoundPropertyUpdated and SwapAsset.
				bool referenced = YYAL.RefAsset(this.convertedPath) != -1;

				if (!referenced) {
					Log.WriteLine(eLog.Default, "Failed to add reference to converted audio asset");
					internalState = InternalState.ConversionFailed;
					OnConversionFailure.Throw();
				} else {
					internalState = InternalState.Stopped;
					// Sync up the AL asset's gain value with the sample's gain value.
					Asset.SetGain(AssetHandle, (float) src.volume);
					OnConversionSuccess.Throw();
				}
				break;
			}
			default: {
				Log.WriteLine(eLog.Default, "Audio conversion result was unhandled - treating it as a failure");
				internalState = InternalState.ConversionFailed;
				OnConversionFailure.Throw();
				break;
			}
		}
	}
	
	/// <summary>
	/// Polls every 10 ms until the native instance no longer exists, then resets to Stopped and
	/// fires OnStop. Cancellation by Stop surfaces as OperationCanceledException, either from
	/// ThrowIfCancellationRequested or from Task.Delay, and ends the loop silently.
	/// </summary>
	private async void RunPlaybackTask(CancellationToken cancellationToken) {
		try {
			while (true) {
				cancellationToken.ThrowIfCancellationRequested();
				if (!Exists) {
					instHandle = -1;
					playbackConfig.offset = 0;
					internalState = InternalState.Stopped;
					OnStop.Throw();
					return;
				}
				await Task.Delay(10, cancellationToken);
			}
		} catch (OperationCanceledException) {
			// Do nothing
		}
	}

	/// <summary>
	/// OnAssetChange listeners are not cleared here, so the SwapAsset(null) below still notifies
	/// them. Pending conversions are cancelled first, and the instance ends in ConversionFailed
	/// with no asset.
	/// </summary>
	public void Reset() {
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
		
		Cache.CancelTasksForAsset(playbackConfig.sound);
		this.SwapAsset(null);
	}
}
