// Stands in for the OS layer's system services (Core.CoreOS.System.SystemPlatform): the audio outputs. Headless,
// the machine's ALSA playback devices (/proc/asound/pcm) where it has them, and always the null output that the
// audio device stand-in (stubs/yyal) plays to. No device is connected or disconnected while the IDE runs.
namespace Core.CoreOS.System
{
    public delegate void AudioDeviceStateChanged(int _timestamp, bool _connectedDisconnected, string _deviceName, bool _isCapture);

    public static class SystemPlatform
    {
        public static event AudioDeviceStateChanged OnAudioDeviceStateChanged;

        private static List<string> AudioOutputs()
        {
            var outputs = new List<string> { "Null Output" };
            const string pcm = "/proc/asound/pcm";
            if (File.Exists(pcm))
            {
                // "00-00: ID : NAME : playback 1 : capture 1"
                foreach (var line in File.ReadAllLines(pcm))
                {
                    var fields = line.Split(" : ");
                    if (fields.Length >= 3 && fields.Skip(2).Any(f => f.StartsWith("playback")))
                        outputs.Add(fields[1].Trim());
                }
            }
            return outputs;
        }

        public static int GetNumAudioOutputs() => AudioOutputs().Count;

        public static string GetAudioOutputName(int _index) => AudioOutputs()[_index];
    }
}
