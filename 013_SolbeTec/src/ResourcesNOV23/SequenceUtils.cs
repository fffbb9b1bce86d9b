namespace SolbeTec.ResourcesNOV23;

using System;

public static class SequenceUtils
{
	/// <summary>
	/// Snaps to the nearest whole key when the fractional part is within _threshold of it. For
	/// example, with threshold 0.5, 2.7 gives 3, -2.3 gives -2, and 2.5 is left as it is. Exact
	/// whole values and 0 are returned unchanged with _snapped false.
	/// </summary>
	public static float SnapToKey(float _key, float _threshold, ref bool _snapped)
	{
		// Working on the absolute value makes negative keys snap away from or toward zero
		// symmetrically. The sign is then used to step in the right direction.
		int sign = Math.Sign(_key);
		float partial = _key * sign - (int)(_key * sign); // the absolute key amount.

		// magnetize to the next key
		if (partial > 1 - _threshold)
		{
			_snapped = true;
			return (int)_key + sign;
		}

		// magnetize to the current key
		if (partial != 0 && partial < _threshold)
		{
			_snapped = true;
			return (int)_key;
		}

		_snapped = false;
		return _key;
	}

	/// <summary>
	/// Uses the default threshold and throws away whether the value snapped.
	/// </summary>
	public static float SnapToKey(float _key)
	{
		bool snapped = false;
		return SnapToKey(_key, SequenceConsts.KEY_SNAP_THRESHOLD, ref snapped);
	}
}
