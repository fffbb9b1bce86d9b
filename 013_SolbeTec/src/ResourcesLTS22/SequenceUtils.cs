/*
 * Pulls a key position to a whole number when its fractional part lies within a threshold of one.
 */
using System;

namespace SolbeTec.ResourcesLTS22
{
    public static class SequenceUtils
    {
        public static float SnapToKey(float _key, float _threshold, ref bool _snapped)
        {
            int signOfKey = Math.Sign(_key);
            // Works on the magnitude: -3.7 gives 0.7 and snaps to -4, 3.2 snaps to 3, while 3.5 or
            // any whole number is returned as is, unsnapped.
            float modKey = _key * signOfKey - (int)(_key * signOfKey);
            if (modKey > 1.0f - _threshold)
            {
                _snapped = true;
                return (float)((int)_key + signOfKey);
            }
            else if (modKey > 0.0f && modKey < _threshold)
            {
                _snapped = true;
                return (float)((int)_key);
            }
            _snapped = false;
            return _key;
        
        }

        public static float SnapToKey(float _key)
        {
            bool snapped = false;
            return SnapToKey(_key, SequenceConsts.KEY_SNAP_THRESHOLD, ref snapped);
        }
    }
}
