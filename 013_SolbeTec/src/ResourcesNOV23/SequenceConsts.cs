/*
 * Fixed numbers shared by sequence code: length limits, key sizes, the snap threshold, track
 * sizing and the timeline step tables.
 */
namespace SolbeTec.ResourcesNOV23;

public static class SequenceConsts
{
	public const float SEQUENCE_LENGTH_MAX    = 5400;
	public const float KEY_MIN_LENGTH         = 1.0f;
	public const float KEY_LENGTH_EPSILON     = -0.0001f;
	public const float KEY_LENGTH_MIN_DRAG    = 0.1f;
	/// <summary>
	/// Default threshold for SequenceUtils.SnapToKey. A key of 2.3 snaps to 2, 2.7 snaps to 3, and
	/// 2.5 stays unsnapped.
	/// </summary>
	public const float KEY_SNAP_THRESHOLD     = 0.5f;
	public const float TRACK_OFFSET_IN_KEYS   = 1.0f;
	public const float TRACK_HEIGHT_DEFAULT   = 21f;

	public static readonly float[] TIMELINE_INCREMENTS_FRAMES = {   1,   2.5f,   5 };
	public static readonly float[] TIMELINE_INCREMENTS_TIME   = { 1f,   2f, 5f, 15f,  30f };

	public static readonly float[] TIMELINE_INCREMENTS_SUBDIVS = { 2f, 3f, 4f, 5f,  6f };
}
