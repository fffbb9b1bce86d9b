/*
 * Converts sound assets into cached WAV or Ogg files with an external ffmpeg process, renders a
 * waveform TIFF for each result, and deletes stale cache files. Convert gets a per-asset-name
 * ConversionSlot. Its ReplaceAsync either reuses the in-flight ConversionTask with the same output
 * path, or bumps the slot generation, waits for the old task and creates a new one. Creating a
 * ConversionTask starts ConvertInternal at once, which writes ffmpeg output to a generation-tagged
 * temp file and, when the process exits, moves it into place only if the slot generation still
 * matches. Files that cannot be deleted are renamed to ".deleted" tombstones, which later purges
 * remove.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using SolbeTec.Core.Utils;
using CorePlugins.Attributes;
using SolbeTec.GUI;
using static SolbeTec.IDE;
using SolbeTec.KeyboardShortcuts;
using SolbeTec.Resources;
using SolbeTec.MVCFormat;
using SolbeTec.Core;
using static global::Core.CoreOS.System.Platform;
using Platform = Core.CoreOS.System.Platform;

namespace SolbeTec.Plugins.Audio
{
    [Module("Cache", "Audio cache operations")]
    public class Cache : IProvideIDE, IDisposable, IShortcutContext
    {
        /// <summary>
        /// Outcome paired with a path in each conversion result; Replaced means the slot generation
        /// moved on while ffmpeg ran, so the output was discarded and the path is null.
        /// </summary>
        public enum ConversionResult
        {
            None,
            Failed,
            Cancelled,
            Replaced,
            Succeeded
        }

        /// <summary>
        /// One ffmpeg run for one asset at one slot generation; the constructor works out the paths
        /// and immediately starts ConvertInternal, so building an instance launches the conversion,
        /// and callers wait on completionSource for its outcome.
        /// </summary>
        private class ConversionTask
        {
            public TaskCompletionSource<Tuple<ConversionResult, string>> completionSource;
            public GMSound asset;
            public ulong gen;
            public string dstPath;
            public string tmpPath;

            public ConversionTask(GMSound asset, ulong gen)
            {
                this.completionSource = new TaskCompletionSource<Tuple<ConversionResult, string>>();
                this.asset = asset;
                this.gen = gen;
                // For a stereo, 44100 Hz, 16-bit uncompressed asset named "boom", dstPath is
                // "boom-2ch-44100hz-16bit.wav" in the cache directory, and at generation 3 tmpPath
                // is "boom-2ch-44100hz-16bit.3.tmp.wav".
                this.dstPath = GetAudioCachePath(asset);
                // The original extension stays last so ffmpeg, which gets no explicit format,
                // picks the container from it; the temp name still starts with "name-Nch-Nhz-", so
                // PurgeAsync also removes leftover temp files.
                this.tmpPath = FileAPIPath.Combine(
                    cacheDir,
                    Path.GetFileNameWithoutExtension(dstPath) + $".{gen}.tmp" + Path.GetExtension(dstPath)
                );
                ConvertInternal(this);
            }
        }

        /// <summary>
        /// Per-asset-name state shared by every conversion of that name: Current is the latest task
        /// handed out, and Generation is the counter that the exit handler in ConvertInternal
        /// compares with its own gen to decide whether its output is still wanted.
        /// </summary>
        private class ConversionSlot
        {
            public ConversionTask Current;
            /// <summary>
            /// Bumped by ReplaceAsync, CancelTasksForAsset and Quit, and read through
            /// Volatile/Interlocked because the process exit handler reads it from another thread.
            /// </summary>
            public ulong Generation;

            /// <summary>
            /// Serialises ReplaceAsync per slot so two concurrent Convert calls cannot both create
            /// a task for the same generation.
            /// </summary>
            private readonly SemaphoreSlim Gate = new SemaphoreSlim(1, 1);

            /// <summary>
            /// Returns the existing task when keepExisting accepts it, otherwise a fresh task that
            /// createNew builds with the newly incremented generation.
            /// </summary>
            public async Task<ConversionTask> ReplaceAsync(
                Func<ulong, ConversionTask> createNew,
                Func<ConversionTask, bool> keepExisting)
            {
                await Gate.WaitAsync();
                try
                {
                    ulong gen = Volatile.Read(ref Generation);

                    // if there’s an in-flight job for the *same output*, keep it.
                    if (Current != null)
                    {
                        if (keepExisting(Current))
                            return Current;

                        // otherwise supersede and wait until the old one has fully finished,
                        // so we don't hand back a soon-to-be null Current.
                        gen = Interlocked.Increment(ref Generation);
                        // Generation was incremented first, so the old task's exit handler sees a
                        // mismatch and completes with Replaced, which lets this await finish; the
                        // gate stays held meanwhile, so later callers queue behind it.
                        await Current.completionSource.Task;
                    }
                    else
                    {
                        gen = Interlocked.Increment(ref Generation);
                    }

                    // Set under the gate; Convert later clears it with a compare-exchange, so only
                    // a task that is still current gets removed.
                    Current = createNew(gen);
                    return Current;
                }
                finally
                {
                    Gate.Release();
                }
            }
        }

        /// <summary>
        /// Receives the waveform image path, or an empty string when no image could be produced.
        /// </summary>
        public delegate void AudioImageCallback(string imgPath);

        private static ModulePackage package;
        public ModulePackage Package => package;

        /// <summary>
        /// Static, so every Cache instance shares one initialisation; Initialise and Dispose each
        /// act only when the flag is in the matching state.
        /// </summary>
        private static bool initialised = false;
        
        /// <summary>
        /// ConvertImage raises this on each of its exit paths, with the image path or an empty
        /// string.
        /// </summary>
        public static WeakEventStruct<AudioImageCallback> OnImageConversion = new WeakEventStruct<AudioImageCallback>();

        private static string ffMpeg;
        private static string ffMpegDir;

        /// <summary>
        /// Null until the first project-loaded message arrives; every cache path, purge and
        /// tombstone scan is built from it.
        /// </summary>
        private static string cacheDir;

        /// <summary>
        /// Keyed by asset name, so assets with the same name share one slot and one generation
        /// counter; slots are added here and never removed.
        /// </summary>
        private static ConcurrentDictionary<string, ConversionSlot> conversionSlots = new ConcurrentDictionary<string, ConversionSlot>();

        public void Initialise(ModulePackage modulePackage)
        {
            Log.WriteLine(eLog.Default, $"AudioCache:Initialise:{initialised}");
            if (initialised)
                return;

            package = modulePackage;

            Init();

            initialised = true;
        }

        public void Dispose()
        {
            if (!initialised)
                return;

            Quit();

            initialised = false;
        }

        private static void AudioCache_OnProjectLoaded(ProjectLoadedMessage projectLoadedMessage)
        {
            // Recomputed on every project load, so opening another project switches to that
            // project's cache directory; a creation failure is only logged, and later file
            // operations meet it inside their own try blocks.
            cacheDir = MacroExpansion.Expand(FileAPIPath.Combine("${ide_cache_directory}", "${project_cache_directory_name}", "Audio"));
            Log.WriteLine(eLog.Default, "AudioCache set cacheDir:'" + cacheDir + "'");

            try
            {
                Directory.CreateDirectory(cacheDir);
            }
            catch (Exception e)
            {
                Log.WriteLine(eLog.Default, $"AudioCache:Error creating cacheDir '{cacheDir}' : {e}");
            }
        }

        private static void Init()
        {
            Log.WriteLine(eLog.Default, "AudioCache:Init");

            OnProjectLoaded.DoEveryTime(AudioCache_OnProjectLoaded);

            // Windows and macOS use ffmpeg from the runtime location's bin folder, while Linux
            // uses the system binary in /usr/bin.
            if (Platform.OSType == global::Core.CoreOS.OSType.Windows)
                ffMpegDir = MacroExpansion.Expand(FileAPIPath.Combine("${runtimeLocation}", "bin", "ffmpeg", "windows"));
            else if (Platform.OSType == global::Core.CoreOS.OSType.Mac)
                ffMpegDir = MacroExpansion.Expand(FileAPIPath.Combine("${runtimeLocation}", "bin", "ffmpeg", "macos"));
            else if (Platform.OSType == global::Core.CoreOS.OSType.Linux)
                ffMpegDir = "/usr/bin/";

            string exeExt = (OSType == global::Core.CoreOS.OSType.Windows ? ".exe" : string.Empty);
            ffMpeg = FileIO.PlatformSafePath(ffMpegDir + "/ffmpeg" + exeExt);
        }

        private static void Quit()
        {
            // Bumping every slot's generation makes each conversion still running report Replaced
            // and tombstone its temp file when its process exits, instead of moving output into
            // the cache.
            conversionSlots.Values.ForEach(slot => Interlocked.Increment(ref slot.Generation));
        }

        /// <summary>
        /// Does not stop the ffmpeg process; it only makes a run that has not exited yet finish as
        /// Replaced.
        /// </summary>
        internal static void CancelTasksForAsset(GMSound asset)
        {
            if (asset == null)
                return;

            if (conversionSlots.TryGetValue(asset.name, out var slot))
            {
                // bump the generation so any running conversion is treated as superseded
                Interlocked.Increment(ref slot.Generation);
            }
        }

        /// <summary>
        /// Builds the file name from channel count, sample rate, and either bit depth for WAV or
        /// quality for Ogg, so changing any of these settings gives a new path and therefore a
        /// fresh conversion.
        /// </summary>
        public static string GetAudioCachePath(GMSound asset)
        {
            try
            {
                // Any type other than Stereo counts as one channel.
                int numChannels = (asset.type == eGMSoundType.Stereo ? 2 : 1);
                string str = $"{asset.name}-{numChannels}ch-{asset.sampleRate}hz";

                switch (asset.compression)
                {
                    // Only 8-bit stays 8; every other bit depth is named 16-bit, matching the
                    // pcm_u8 or pcm_s16le codec chosen in CreateFFMpegAudioArgs.
                    case eGMSoundCompression.Decompressed:
                        {
                            // wav file
                            int bitDepth = (asset.bitDepth == eGMSoundBitDepth._8 ? 8 : 16);
                            return FileAPIPath.Combine(cacheDir, $"{str}-{bitDepth}bit" + ".wav");
                        }
                    // The three compressed modes share one Ogg name; "boom" in stereo at 44100 Hz
                    // with quality 4 becomes "boom-2ch-44100hz-4q.ogg".
                    case eGMSoundCompression.Compressed:
                    case eGMSoundCompression.DecompressOnLoad:
                    case eGMSoundCompression.Streaming:
                        {
                            // ogg file
                            return FileAPIPath.Combine(cacheDir, $"{str}-{asset.compressionQuality}q" + ".ogg");
                        }
                }
            }
            catch (Exception e)
            {
                Log.WriteLine(eLog.Default, $"GetAudioCachePath failed for asset:'{asset?.name}' cacheDir:'{cacheDir}'\n" + e);
            }

            // Reached for an unlisted compression value or after any exception, such as one from a
            // null asset.
            return null;
        }

        /// <summary>
        /// The image takes the audio file's base name plus ".tiff", so "boom-2ch-44100hz-4q.ogg"
        /// maps to "boom-2ch-44100hz-4q.tiff", a name PurgeAsync also matches.
        /// </summary>
        private static string GetImageCachePath(string path)
        {
            string fileName = FileAPIPath.GetFileNameWithoutExtension(path);

            return FileAPIPath.Combine(cacheDir, fileName + ".tiff");
        }

        public static async Task<Tuple<ConversionResult, string>> Convert(GMSound asset)
        {
            var slot = conversionSlots.GetOrAdd(asset.name, _ => new ConversionSlot());

            // The same output path means the same asset settings, so a repeat request made while a
            // conversion runs shares that conversion's result instead of restarting ffmpeg.
            var task = await slot.ReplaceAsync(
                createNew: gen => new ConversionTask(asset, gen),
                keepExisting: existing => existing.dstPath == GetAudioCachePath(asset) // same output => reuse
            );

            var result = await task.completionSource.Task;
            // Clears Current only if it still points at this task; if a newer task has replaced
            // it, the newer one stays.
            Interlocked.CompareExchange(ref slot.Current, null, task);
            return result;
        }

        /// <summary>
        /// Declared async void because the ConversionTask constructor starts it; every outcome is
        /// reported through task.completionSource, not through a returned task.
        /// </summary>
        private static async void ConvertInternal(ConversionTask task)
        {
            var src = task.asset.GetFullSoundPath();
            try
            {
                // A cached file newer than the source is reused as it is: only the waveform image
                // is refreshed, and the result is Succeeded without running ffmpeg.
                if (File.Exists(task.dstPath) && File.GetLastWriteTime(task.dstPath) > File.GetLastWriteTime(src))
                {
                    await ConvertImage(task.dstPath);
                    task.completionSource.SetResult(new Tuple<ConversionResult, string>(ConversionResult.Succeeded, task.dstPath));
                    return;
                }
            }
            catch (Exception e)
            {
                Log.WriteLine(eLog.Default, $"ConvertInternal(1) {e}");
                task.completionSource.SetResult(new Tuple<ConversionResult, string>(ConversionResult.Failed, task.dstPath));
                return;
            }

            // Removes every existing cache file for this asset name before a new one is written,
            // including outputs for other settings, their images and old temp files.
            await PurgeAsync(task.asset.name);

            Process proc = new Process();
            proc.EnableRaisingEvents = true;

            // Runs when ffmpeg exits; the temp file is moved into place only if this run still
            // holds the slot's current generation.
            proc.Exited += async (sender, e) =>
            {
                proc.Dispose();

                // If superseded while running, don't touch cache — just report replaced
                ConversionSlot slot;
                conversionSlots.TryGetValue(task.asset.name, out slot);
                // A generation bumped by ReplaceAsync, CancelTasksForAsset or Quit means this
                // output is unwanted, so the temp file is renamed to a tombstone that a later
                // purge deletes.
                if (Volatile.Read(ref slot.Generation) != task.gen)
                {
                    TombstoneFile(task.tmpPath);
                    task.completionSource.SetResult(new Tuple<ConversionResult, string>(ConversionResult.Replaced, null));
                    return;
                }

                try
                {
                    if (File.Exists(task.tmpPath))
                    {
                        // A temp file older than the source means the source was edited while
                        // ffmpeg ran, so the output is discarded.
                        bool forward = (File.GetLastWriteTime(task.tmpPath) > File.GetLastWriteTime(src));
                        if (forward)
                        {
                            File.Move(task.tmpPath, task.dstPath);
                            await ConvertImage(task.dstPath);
                            task.completionSource.SetResult(new Tuple<ConversionResult, string>(ConversionResult.Succeeded, task.dstPath));
                            return;
                        }

                        // src changed or conversion failed
                        await PurgeAsync(task.asset.name);
                    }
                }
                catch (Exception ex)
                {
                    // Any exception here, including one from the move or the image step, is logged
                    // and falls through to Failed; a missing temp file ends there too, because
                    // ffmpeg runs quietly and its exit code is not read.
                    Log.WriteLine(eLog.Default, "ConvertInternal(2): " + ex);
                }

                // Handle failed conversion
                task.completionSource.SetResult(new Tuple<ConversionResult, string>(ConversionResult.Failed, null));
            };

            try
            {
                // If ffmpeg cannot be started the process never runs, so the task is completed as
                // Failed here to release the callers waiting on it.
                proc.StartInfo = new ProcessStartInfo(ffMpeg, CreateFFMpegAudioArgs(src, task.tmpPath, task.asset))
                {
                    CreateNoWindow = true,
                    UseShellExecute = false,
                    WindowStyle = ProcessWindowStyle.Hidden
                };
                proc.Start();
            }
            catch (Exception e)
            {
                Log.WriteLine(eLog.Default, $"ConvertInternal(3): {e}");
                task.completionSource.SetResult(new Tuple<ConversionResult, string>(ConversionResult.Failed, null));
            }
        }

        /// <summary>
        /// Makes the waveform image for an audio file and reports the outcome only through
        /// OnImageConversion, so the awaited task itself carries no path.
        /// </summary>
        public static async Task ConvertImage(string src)
        {
            if (string.IsNullOrEmpty(src))
            {
                OnImageConversion.Throw(string.Empty);
                return;
            }

            var dst = string.Empty;
            try
            {
                dst = GetImageCachePath(src);
                if (File.Exists(dst))
                {
                    // An image newer than the audio is reused; an older one is deleted so that
                    // ffmpeg writes a fresh one.
                    if (File.GetLastWriteTime(dst) > File.GetLastWriteTime(src))
                    {
                        OnImageConversion.Throw(dst);
                        return;
                    }
                    File.Delete(dst);
                }
            }
            catch (Exception e)
            {
                Log.WriteLine(eLog.Default, "AudioCache:ConvertImage(1): " + e);
                OnImageConversion.Throw(string.Empty);
                return;
            }

            // Completed after the process exits with the image path, or with an empty string when
            // ffmpeg left no file.
            TaskCompletionSource<string> tcs = new TaskCompletionSource<string>();

            ProcessStartInfo ffMpegStartInfo = new ProcessStartInfo(ffMpeg, CreateFFMpegImageArgs(src, dst))
            {
                CreateNoWindow = true,
                UseShellExecute = false,
                RedirectStandardInput = true, // so ffmpeg won't consume this process's stdin
                WindowStyle = ProcessWindowStyle.Hidden
            };
            Process ffMpegProcess = new Process();
            ffMpegProcess.EnableRaisingEvents = true;
            ffMpegProcess.StartInfo = ffMpegStartInfo;
            // The result is set on the window manager's next post-input pass rather than directly
            // in the exit handler.
            ffMpegProcess.Exited += (sender, e) =>
            {
                // treat it as an async function so that the system has a moment to
                // release whatever locks it might have had
                GUI.WindowManager.OnPostInput.DoOnce(
                    new PostInputEvent(() =>
                        {
                            tcs.SetResult((FileIO.CheckFileExists(dst)) ? dst : string.Empty);
                        }
                    ));
                ffMpegProcess.Dispose();
            };
            
            string result = string.Empty;
            try
            {
                // If Start throws, the exception is logged and the event is raised with an empty
                // string.
                ffMpegProcess.Start();
                result = await tcs.Task;
            }
            catch (Exception e)
            {
                Log.WriteLine(eLog.Default, "AudioCache:ConvertImage(2): " + e.Message);
                Log.WriteLine(eLog.Default, e.StackTrace);
            }

            OnImageConversion.Throw(result);
        }

        /// <summary>
        /// Plugin command that deletes, or tombstones, every cache file, image and temp file
        /// belonging to the given asset name.
        /// </summary>
        [PluginFunction("audio_cache_purge", "", "audio_cache_purge", "command")]
        public static Task Purge(string baseName) => PurgeAsync(baseName);
        
        private static async Task PurgeAsync(string baseName)
        {
            // Tombstones left by earlier failures are deleted first, before this purge can add new
            // ones.
            CleanTombstones();

            List<string> filesToDelete;
            try
            {
                // Pattern "name-*.*" alone also matches assets whose names start with this name plus a
                // hyphen, e.g. "boom" matches "boom-big-2ch-...", so keep only "name-Nch-Nhz-" files.
                var ownPattern = new Regex($"^{Regex.Escape(baseName)}-\\d+ch-\\d+hz-", RegexOptions.IgnoreCase);
                // The glob narrows the directory listing, and the regex then keeps only names
                // followed directly by a channel and sample-rate segment.
                filesToDelete = Directory.GetFiles(cacheDir, $"{baseName}-*.*")
                    .Where(f => ownPattern.IsMatch(Path.GetFileName(f)))
                    .ToList();
            }
            catch (Exception e)
            {
                // A missing or unset cache directory ends the purge here with a log entry and no
                // deletions.
                Log.WriteLine(eLog.Default, $"AudioCache:PurgeAsync failed: cacheDir='{cacheDir}' baseName='{baseName}'\n  {e.Message}");
                return;
            }
            
            for (int i = (filesToDelete.Count - 1); i >= 0; i--)
            {
                string f = filesToDelete[i];
                if (File.Exists(f))
                {
                    // Waits until the file is released before deleting it; if the delete still
                    // fails, the file is renamed to a tombstone so it stops matching later
                    // lookups.
                    await YYAL.AwaitFileRelease(f);

                    try
                    {
                        File.Delete(f);
                    }
                    catch (Exception)
                    {
                        // if we couldn't delete it, tombstone it for later deletion
                        TombstoneFile(f);
                    }
                }

                filesToDelete.RemoveAt(i);
            }
        }

        // make the file disappear from directory lookups, and may become deletable
        private static void TombstoneFile(string src)
        {
            // A random name with the ".deleted" extension in the same directory, so
            // CleanTombstones finds it and the original name is free for a new conversion.
            var tombstoneName = $"{Guid.NewGuid():N}.deleted";
            var tombstone = Path.Combine(Path.GetDirectoryName(src)!, tombstoneName);
            try
            {
                File.Move(src, tombstone);
            }
            catch (Exception e) // fine, maybe next time! :')
            {
                Log.WriteLine(eLog.Default, $"AudioCache:TombstoneFile failed: src='{src}' dst='{tombstone}'\n  {e.Message}");
            }
        }

        // remove any tombstones we can...
        // doing this here helps ensure the system has released whatever
        // locks it may have had on some temp files from conversion earlier
        private static void CleanTombstones()
        {
            List<string> list;
            try
            {
                list = Directory.GetFiles(cacheDir, "*.deleted").ToList();
            }
            catch (Exception e)
            {
                Log.WriteLine(eLog.Default, "AudioCache:CleanTombstones failed: cacheDir='" + cacheDir +"'\n  " + e.Message);
                return;
            }
            
            for (int i = (list.Count - 1); i >= 0; i--)
            {
                string f = list[i];
                if (File.Exists(f))
                {
                    try
                    {
                        File.Delete(f);
                    }
                    catch (Exception e)
                    {
                        // if it fails, we'll get it next time!
                        // and in the meantime, it doesn't exist as far as anything about it likely to know
                        Log.WriteLine(eLog.Default, "AudioCache:CleanTombstones failed: f='" + f + "'\n  " + e.Message);
                    }
                }

                list.RemoveAt(i);
            }
        }

        // quote a single command line argument so embedded quotes and backslashes survive parsing
        private static string QuoteArg(string value)
        {
            // Follows the Windows command-line quoting rules: backslashes are literal unless they
            // come before a quote, so a run before an embedded quote is doubled plus one escaping
            // backslash, and a trailing run is doubled because the closing quote follows it.
            var sb = new StringBuilder("\"");
            int backslashes = 0;
            // A null value gives an empty quoted argument, "".
            foreach (char c in value ?? string.Empty)
            {
                if (c == '\\')
                {
                    backslashes++;
                    continue;
                }

                // For a\"b the single backslash becomes three before the quote, giving "a\\\"b";
                // for C:\dir\ the result is "C:\dir\\".
                if (c == '"')
                    sb.Append('\\', backslashes * 2 + 1);
                else
                    sb.Append('\\', backslashes);

                backslashes = 0;
                sb.Append(c);
            }
            sb.Append('\\', backslashes * 2);
            sb.Append('"');
            return sb.ToString();
        }

        /// <summary>
        /// Entries such as "-loglevel quiet" hold their own spaces, so joining with spaces yields
        /// separate tokens; stereo 44100 Hz Ogg at quality 4 gives -loglevel quiet -y -i "src"
        /// -bitexact -vn -ar 44100 -acodec libvorbis -aq 4 -filter_complex "aresample=ochl=2c"
        /// "dst".
        /// </summary>
        private static string CreateFFMpegAudioArgs(string src, string dst, GMSound asset)
        {
            var args = new List<string>
            {
                "-loglevel quiet", // we only get errors
                "-y", // overwrite output without asking
                "-i " + QuoteArg(src), // input file name
                "-bitexact", // avoid writing encoder version that'll muck with timestamps in the file
                "-vn", // skip video/images
                $"-ar {asset.sampleRate}" // sample rate
            };

            // Mirrors the extension chosen in GetAudioCachePath: only Decompressed gives WAV, and
            // every other mode gives Ogg.
            if (asset.compression == eGMSoundCompression.Decompressed)
            {
                // wav file output
                if (asset.bitDepth == eGMSoundBitDepth._8)
                    args.Add("-acodec pcm_u8");
                else
                    args.Add("-acodec pcm_s16le"); // AKA signed 16bit
            }
            else
            {
                // ogg file output
                args.Add("-acodec libvorbis");
                args.Add($"-aq {asset.compressionQuality}"); // quality
            }

            // channel handling
            int numChannels = (asset.type == eGMSoundType.Stereo ? 2 : 1);
            // Forces the output channel count to match the count encoded in the cache file name.
            args.Add($"-filter_complex \"aresample=ochl={numChannels}c\"");

            // output file path
            args.Add(QuoteArg(dst));

            return string.Join(" ", args);
        }

        /// <summary>
        /// Downmixes to mono and draws a 450x150 white waveform with square-root amplitude scaling;
        /// the TIFF format comes from the output file's extension.
        /// </summary>
        private static string CreateFFMpegImageArgs(string src, string dst)
        {
            var args = new string[]
            {
                "-y", // overwrite output without asking
                "-i " + QuoteArg(src), // input file name
                "-filter_complex \"aresample=ochl=mono,showwavespic=s=450x150:colors=#ffffff:scale=sqrt\"", // render image of audio waveform
                QuoteArg(dst)
            };

            return string.Join(" ", args);
        }
    }
}
