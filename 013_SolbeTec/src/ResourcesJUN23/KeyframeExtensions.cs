/*
 * Finds keyframes by time using halving searches over a list that must be sorted by Key, with
 * spans that do not overlap. A span runs from Key up to, but not including, Key plus its length.
 * For a stretched keyframe, that length runs to the next keyframe's Key, or without end when it is
 * the last one. GetThisOrNull returns the covering keyframe or null. GetThisOrPrevious falls back
 * to the nearest earlier keyframe, and GetThisOrNext to the nearest later one. Each returns null
 * for an empty list.
 */
using System.Collections.Generic;

namespace SolbeTec.ResourcesJUN23
{
    public static class KeyframeExtensions
    {
        /// <summary>
        /// Halves [min, max) until index meets min, returning early on a hit. Worked example with
        /// keys 0 (length 2), 5 (length 1) and 10 (length 3): for 11, index 1 misses and min
        /// becomes 1, then index 2 covers 11 and is returned. For 7, index 1 misses, index 2 sets
        /// max to 2, and index falls back to 1, so the loop ends.
        /// </summary>
        public static IKeyframe GetThisOrNull(this IReadOnlyList<IKeyframe> _keys, float _key) {
            if (_keys.Count == 0)
                return null;

            // "binary search"
            int min = 0;
            int max = _keys.Count;
            int index = max >> 1;

            while (index != min) {
                // float.MaxValue makes a last stretched keyframe cover every later time.
                float dist = _keys[index].Stretch
                    ? (index + 1 < _keys.Count ? _keys[index + 1].Key - _keys[index].Key : float.MaxValue)
                    : _keys[index].Length;

                if (_keys[index].Key <= _key && _keys[index].Key + dist > _key)
                    return _keys[index];

                if (_keys[index].Key > _key)
                    max = index;
                else
                    min = index;

                index = (min + max) >> 1;
            }

            // Have to check this keyframe again
            float whydoesthiscodehappen = _keys[index].Stretch
                ? (index + 1 < _keys.Count ? _keys[index + 1].Key - _keys[index].Key : float.MaxValue)
                : _keys[index].Length;

            // The loop exits without testing the index it settles on, and with one keyframe it
            // never runs at all, so that keyframe is tested here. In the worked example for 7, the
            // keyframe at 5 fails this test and null is returned.
            if (_keys[index].Key <= _key && _keys[index].Key + whydoesthiscodehappen > _key)
                return _keys[index];

            return null;
        }

        /// <summary>
        /// The same search as the IKeyframe overload, typed so callers get the concrete
        /// Keyframe&lt;T&gt;.
        /// </summary>
        public static Keyframe<T> GetThisOrNull<T>(this IReadOnlyList<Keyframe<T>> _keys, float _key) where T : IKeyframeData {
            if (_keys.Count == 0)
                return null;

            // "binary search"
            int min = 0;
            int max = _keys.Count;
            int index = max >> 1;

            while (index != min) {
                float dist = _keys[index].Stretch
                    ? (index + 1 < _keys.Count ? _keys[index + 1].Key - _keys[index].Key : float.MaxValue)
                    : _keys[index].Length;

                if (_keys[index].Key <= _key && _keys[index].Key + dist > _key)
                    return _keys[index];

                if (_keys[index].Key > _key)
                    max = index;
                else
                    min = index;

                index = (min + max) >> 1;
            }

            // Have to check this keyframe again
            float whydoesthiscodehappen = _keys[index].Stretch
                ? (index + 1 < _keys.Count ? _keys[index + 1].Key - _keys[index].Key : float.MaxValue)
                : _keys[index].Length; 

            if (_keys[index].Key <= _key && _keys[index].Key + whydoesthiscodehappen > _key)
                return _keys[index];

            return null;
        }

        /// <summary>
        /// The same halving as GetThisOrNull. When nothing covers _key, the settled keyframe is
        /// returned unless it starts after _key. With the keys above, 7 gives the keyframe at 5.
        /// For -1, the search settles on index 0, whose Key 0 is later, so the result is null.
        /// </summary>
        public static Keyframe<T> GetThisOrPrevious<T>(this IList<Keyframe<T>> _keys, float _key)
            where T : IKeyframeData {
            if (_keys.Count == 0)
                return null;

            int min = 0;
            int max = _keys.Count;
            int index = (min + max) >> 1;

            while (index != min) {
                float dist = _keys[index].Stretch
                    ? (index + 1 < _keys.Count ? _keys[index + 1].Key - _keys[index].Key : float.MaxValue)
                    : _keys[index].Length;

                if (_keys[index].Key <= _key && _keys[index].Key + dist > _key)
                    return _keys[index];

                if (_keys[index].Key > _key)
                    max = index;
                else
                    min = index;

                index = (min + max) >> 1;
            }

            if (_keys[index].Key > _key)
                return null;

            return _keys[index];

        }

        /// <summary>
        /// Searches the inclusive range [min, max]. On a miss, min ends at the first index whose
        /// Key is not below _key. With the keys above, for 7: index 1 moves min to 2, index 2 (Key
        /// 10) moves max to 1, and the keyframe at 10 is returned. For 14, min runs past the end.
        /// </summary>
        public static Keyframe<T> GetThisOrNext<T>(this IList<Keyframe<T>> _keys, float _key)
            where T : IKeyframeData {
            if (_keys.Count == 0)
                return null;

            int min = 0;
            int max = _keys.Count - 1;
            int index = 0;

            while (min <= max) {
                index = ((min + max) >> 1);

                // https://stackoverflow.com/questions/3492436/int-i-6-2-or-int-i-62
                // wow lol bitshifting in my code
                float dist = _keys[index].Stretch
                    ? (index + 1 < _keys.Count ? _keys[index + 1].Key - _keys[index].Key : float.MaxValue)
                    : _keys[index].Length;

                if (_keys[index].Key <= _key && _keys[index].Key + dist > _key)
                    return _keys[index];

                if (_keys[index].Key < _key)
                    min = index + 1;
                else
                    max = index - 1;
            }

            // Returns null past the end of the list, and never returns a keyframe that starts
            // before _key.
            if (min >= _keys.Count || _keys[min].Key < _key)
                return null;

            return _keys[min];
        
        }
    }
}
