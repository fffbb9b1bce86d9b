/*
 * Sequence key constants; the minimum key length and the track offset are each 0.25 keys.
 */
namespace SolbeTec.MVC.Sequences
{
    public static class SequenceConsts
    {
        public const float KEY_MIN_LENGTH = 1 / 4f;

        public const float TRACK_OFFSET_IN_KEYS = 1 / 4f;

        public const float KEY_LENGTH_EPSILON = -0.0001f;
    }
}
