/*
 * Snaps key positions to nearby whole numbers.
 */
using System;

namespace SolbeTec.ResourcesAUG23
{
    public static class SequenceUtils
    {
        public static float SnapToKey(float _key, float _threshold, ref bool _snapped)
        {
            int sign = Math.Sign(_key);
            float frac = (_key * sign) - (int)(_key * sign);
            // Values near the next integer round away from zero, and values near the lower one
            // truncate toward zero. With threshold 0.5: 2.7 gives 3, -2.7 gives -3 and 2.3 gives
            // 2, while 2.5, 0 and whole numbers come back unchanged with _snapped false.
            if (frac > (1.0f - _threshold))
            {
                _snapped = true;
                return (int)_key + sign;
            }

            if (frac != 0 && frac < _threshold)
            {
                _snapped = true;
                return (int)_key;
            }

            _snapped = false;
            return _key;

        }

        public static float SnapToKey(float _key)
        {
            // Uses the default threshold and discards the snapped flag.
            bool snapped = false;
            return SnapToKey(_key, SequenceConsts.KEY_SNAP_THRESHOLD, ref snapped);
        }
    }
}
