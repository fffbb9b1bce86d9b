using System;


namespace SolbeTec.Resources
{
	public static class SequenceConsts
	{
		public static readonly float[] TIMELINE_INCREMENTS_FRAMES = new float[] { 1, 2.5f, 5 };
		public static readonly float[] TIMELINE_INCREMENTS_TIME = new float[] { 1, 2, 5, 15, 30 };
		public static readonly float[] TIMELINE_INCREMENTS_SUBDIVS = new float[] { 2, 3, 4, 5, 6 };

		public const float SEQUENCE_LENGTH_MAX = 5400;

		public const float KEY_MIN_LENGTH = 1;
		/// <summary>
		/// Negative, so adding it to a length comparison lets lengths a hair under the limit pass.
		/// </summary>
		public const float KEY_LENGTH_EPSILON = -0.0001f;
		public const float KEY_LENGTH_MIN_DRAG = 0.1f;	//how close to the key it's safe to move? needs to be enough to cope with rounding

		public const float KEY_SNAP_THRESHOLD = 0.5f;

		public const float TRACK_OFFSET_IN_KEYS = 1;

		public const float TRACK_HEIGHT_DEFAULT = 21;
	}

	public static class SequenceUtils
	{
		/// <summary>
		/// Rounds toward the nearest whole number when the fractional part is within _threshold of
		/// it. With 0.5, 2.7 gives 3 and -2.7 gives -3, while 2.2 gives 2 and -2.2 gives -2.
		/// </summary>
		public static float SnapToKey(float _key, float _threshold, ref bool _snapped)
		{
			//snaps key to nearest whole number if within the threshold
			//sets flag accordingly

			var _sign = Math.Sign(_key);
			// mod is the fractional part of the magnitude, so it falls in [0, 1) whatever the sign
			// of _key.
			var mod = _key * _sign - (int)(_key * _sign);
			// A fraction close to 1 moves away from zero, which is why _sign sets the direction. A
			// negative key therefore rounds to the next more negative whole number.
			if (mod > 1 - _threshold)
			{
				_snapped = true;
				return (int)_key + _sign * 1;
			}
			else if (mod != 0.0f && mod < _threshold)
			{
				_snapped = true;
				return (int)_key;
			}

			_snapped = false;
			return _key;
		}
		
		/// <summary>
		/// Uses the default KEY_SNAP_THRESHOLD and discards the snapped flag.
		/// </summary>
		public static float SnapToKey(float _key)
		{
			var snapped = false;
			return SnapToKey(_key, SequenceConsts.KEY_SNAP_THRESHOLD, ref snapped);
		}
	}
}
