/*
 * Shared numeric limits for sequences and timelines, plus a helper that rounds a key position to
 * the nearest whole number when its fractional part is close enough to either side. The
 * one-argument overload applies a threshold of 0.5, the same value as KEY_SNAP_THRESHOLD.
 */
using System;

namespace SolbeTec.ResourcesJUN23;

public static class SequenceConsts
{
	public const float SEQUENCE_LENGTH_MAX = 5400f;

	public const float KEY_MIN_LENGTH = 1f;

	public const float KEY_LENGTH_EPSILON = -0.0001f;

	public const float KEY_LENGTH_MIN_DRAG = 0.1f;

	public const float KEY_SNAP_THRESHOLD = 0.5f;

	public const float TRACK_OFFSET_IN_KEYS = 1f;

	public const float TRACK_HEIGHT_DEFAULT = 21f;

	public static readonly float[] TIMELINE_INCREMENTS_FRAMES = new float[3] { 1f, 2.5f, 5f };

	public static readonly float[] TIMELINE_INCREMENTS_TIME = new float[5] { 1f, 2f, 5f, 15f, 30f };

	public static readonly float[] TIMELINE_INCREMENTS_SUBDIVS = new float[5] { 2f, 3f, 4f, 5f, 6f };
}
public static class SequenceUtils
{
	/// <summary>
	/// Works on the magnitude: the fraction f of |key| decides the result. With threshold 0.1, 2.95
	/// gives f 0.95 &gt; 0.9 and snaps to 3, 2.05 snaps to 2, and 2.5 is returned unchanged with
	/// _snapped false. For -2.95, (int) truncates toward zero to -2 and adding the sign gives -3.
	/// Whole numbers, including 0, are never reported as snapped.
	/// </summary>
	public static float SnapToKey(float _key, float _threshold, ref bool _snapped)
	{
		int num = Math.Sign(_key);
		float num2 = _key * (float)num - (float)((int)(_key * (float)num));
		if (num2 > 1f - _threshold)
		{
			_snapped = true;
			return (float)((int)_key + num);
		}
		if (num2 != 0f && num2 < _threshold)
		{
			_snapped = true;
			return (int)_key;
		}
		_snapped = false;
		return _key;
	}

	public static float SnapToKey(float _key)
	{
		bool _snapped = false;
		return SnapToKey(_key, 0.5f, ref _snapped);
	}
}
