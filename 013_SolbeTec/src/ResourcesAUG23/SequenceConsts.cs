/*
 * Shared numeric limits and step tables for sequence timelines. SequenceUtils uses
 * KEY_SNAP_THRESHOLD as its default snap distance.
 */
namespace SolbeTec.ResourcesAUG23
{
    public static class SequenceConsts
    {
        public const float SEQUENCE_LENGTH_MAX = 5400.0f;

        public const float KEY_MIN_LENGTH = 1.0f;
        public const float KEY_LENGTH_EPSILON = -0.0001f;
        public const float KEY_LENGTH_MIN_DRAG = 0.1f;
        public const float KEY_SNAP_THRESHOLD = 0.5f;

        public const float TRACK_OFFSET_IN_KEYS = 1.0f;

        public const float TRACK_HEIGHT_DEFAULT = 21.0f;

        /// <summary>
        /// readonly fixes only the array references, so a write to an element changes it for every
        /// reader.
        /// </summary>
        public static readonly float[] TIMELINE_INCREMENTS_FRAMES = { 1.0f, 2.5f, 5.0f };
        public static readonly float[] TIMELINE_INCREMENTS_TIME = { 1.0f, 2.0f, 5.0f, 15.0f, 30.0f };
        public static readonly float[] TIMELINE_INCREMENTS_SUBDIVS = { 2.0f, 3.0f, 4.0f, 5.0f, 6.0f };

    }
}
