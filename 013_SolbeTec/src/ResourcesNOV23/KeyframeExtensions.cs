using System;
using System.Collections.Generic;
using System.Linq;

namespace SolbeTec.ResourcesNOV23
{
    public static class KeyframeExtensions
    {
        /// <returns>Return an interface to have more imp control on extensions for collections based on that interface</returns>
        public static IKeyframe GetThisOrNull(this IReadOnlyList<IKeyframe> _keys, float _key)
        {
            // Callers must supply a list sorted by Key; on an empty list the result is null.
            if (_keys.Count == 0)
                return null;

            int index = 0, to = _keys.Count;
            int median = to >> 1; //NOTE: bitshift is shorthand for dividing by 2. It's effectively equivalent to Floor(val / 2).
            float actualLength;
            // Binary search: each step checks whether the middle keyframe's span holds the key,
            // then narrows toward the half that can.
            while (median != index)
            {
                // A stretch key spans up to the next key, and the last stretch key spans to
                // float.MaxValue.
                actualLength = (_keys[median].Stretch) ? (median + 1 < _keys.Count) ? _keys[median + 1].Key - _keys[median].Key : float.MaxValue : _keys[median].Length;
                if (_keys[median].Key <= _key && _keys[median].Key + actualLength > _key)
                    return _keys[median];

                if (_keys[median].Key > _key)
                    to = median;
                else
                    index = median;

                median = (index + to) >> 1;
            }

            // The loop ends without testing the final candidate, so it is checked here.
            actualLength = (_keys[median].Stretch) ? (median + 1 < _keys.Count) ? _keys[median + 1].Key - _keys[median].Key : float.MaxValue : _keys[median].Length;
            if (_keys[median].Key <= _key && _keys[median].Key + actualLength > _key)
                return _keys[median];

            return null;
        }

        /// <returns>Returns a class that derives from keyframe and not IKeyframe, to use class specific interfaces etc.</returns>
        public static Keyframe<T> GetThisOrNull<T>(this IReadOnlyList<Keyframe<T>> _keys, float _key) where T : IKeyframeData
        {
            if (_keys.Count == 0)
                return null;

            int index = 0, to = _keys.Count;
            int median = to >> 1; //NOTE: bitshift is shorthand for dividing by 2. It's effectively equivalent to Floor(val / 2).
            float actualLength;
            while (median != index)
            {
                actualLength = (_keys[median].Stretch) ? (median + 1 < _keys.Count) ? _keys[median + 1].Key - _keys[median].Key : float.MaxValue : _keys[median].Length;
                if (_keys[median].Key <= _key && _keys[median].Key + actualLength > _key)
                    return _keys[median];

                if (_keys[median].Key > _key)
                    to = median;
                else
                    index = median;

                median = (index + to) >> 1;
            }

            actualLength = (_keys[median].Stretch) ? (median + 1 < _keys.Count) ? _keys[median + 1].Key - _keys[median].Key : float.MaxValue : _keys[median].Length;
            if (_keys[median].Key <= _key && _keys[median].Key + actualLength > _key)
                return _keys[median];

            return null;
        }

        /// <returns>Returns a class that derives from keyframe and not IKeyframe, to use class specific interfaces etc.</returns>
        public static Keyframe<T> GetThisOrPrevious<T>(this IList<Keyframe<T>> _keys, float _key) where T : IKeyframeData
        {
            if (_keys.Count == 0)
                return null;

            int index = 0, to = _keys.Count; 
            int median = (index + to) >> 1; //NOTE: bitshift is shorthand for dividing by 2. It's effectively equivalent to Floor(val / 2).
            while (median != index)
            {
                float actualLength = (_keys[median].Stretch) ? (median+1 < _keys.Count) ? _keys[median + 1].Key - _keys[median].Key : float.MaxValue : _keys[median].Length;
                if (_keys[median].Key <= _key && _keys[median].Key + actualLength > _key)
                    return _keys[median];

                if (_keys[median].Key > _key)
                    to = median;
                else
                    index = median;

                median = (index + to) >> 1;
            }

            // Returns the nearest keyframe at or before the key even when the key lies past its
            // end.
            if (_keys[median].Key > _key)
                return null;

            return _keys[median];
        }

        /// <returns>Returns a class that derives from keyframe and not IKeyframe, to use class specific interfaces etc.</returns>
        public static Keyframe<T> GetThisOrNext<T>(this IList<Keyframe<T>> _keys, float _key) where T : IKeyframeData
        {
            if (_keys.Count == 0)
                return null;

            int index = 0, to = _keys.Count - 1;
            int median = 0;
            while (index <= to)
            {
                median = (index + to) >> 1; //NOTE: bitshift is shorthand for dividing by 2. It's effectively equivalent to Floor(val / 2).
                float actualLength = (_keys[median].Stretch) ? (median + 1 < _keys.Count) ? _keys[median + 1].Key - _keys[median].Key : float.MaxValue : _keys[median].Length;
                if (_keys[median].Key <= _key && _keys[median].Key + actualLength > _key)
                    return _keys[median];

                if (_keys[median].Key < _key)
                    index = median + 1;
                else
                    to = median - 1;
            }

            // Once the search ends, index points to the first keyframe starting after the key, or
            // past the end, which gives null.
            if (index >= _keys.Count || _keys[index].Key < _key)
                return null;
                                
            return _keys[index];
        }
    }
}
