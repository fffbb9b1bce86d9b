/*
 * Settings for playing one sound, with neutral defaults set by the constructor.
 */
using SolbeTec.Resources;

namespace SolbeTec.Plugins.Audio
{
    public struct PlaybackConfiguration
    {
        public GMSound sound;
        public double priority;
        public bool loop;
        public float gain;
        public float offset;
        public float pitch;
        public int emitterHandle;

        /// <summary>
        /// Only new PlaybackConfiguration() runs this; default(PlaybackConfiguration) and array
        /// elements get zero gain, zero pitch and emitterHandle 0 instead.
        /// </summary>
        public PlaybackConfiguration()
        {
            sound = null;
            priority = 0.0;
            loop = false;
            gain = 1.0f;
            offset = 0f;
            pitch = 1.0f;
            emitterHandle = -1;
        }
    }
}
