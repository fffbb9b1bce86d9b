/*
 * Shared limits and step tables for sequence timelines and keys; KEY_SNAP_THRESHOLD is the
 * distance that the one-argument SequenceUtils.SnapToKey uses.
 */
namespace SolbeTec.ResourcesLTS22
{
    public static class SequenceConsts
    {
        public const float SEQUENCE_LENGTH_MAX = 5400.0f;

        public static readonly float[] TIMELINE_INCREMENTS_FRAMES = new float[] { 1.0f, 2.50f, 5.0f };
        public static readonly float[] TIMELINE_INCREMENTS_TIME = new float[] { 1.0f, 2.0f, 5.0f, 15.0f, 30.0f };
        public static readonly float[] TIMELINE_INCREMENTS_SUBDIVS = new float[] { 2, 3, 4, 5, 6 };

        public const float KEY_MIN_LENGTH = 1.0f;
        /// <summary>
        /// Negative, unlike every other length constant here.
        /// </summary>
        public const float KEY_LENGTH_EPSILON = -0.0001f;
        public const float KEY_LENGTH_MIN_DRAG = 0.1f;
        public const float KEY_SNAP_THRESHOLD = 0.50f;

        public const float TRACK_OFFSET_IN_KEYS = 1.0f;
        public const float TRACK_HEIGHT_DEFAULT = 21.0f;
    }

}
