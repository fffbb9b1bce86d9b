using System;
using System.Collections.Generic;

namespace SolbeTec.Core.Utils
{
    /// <summary>List.ForEach for the read-only lists the IDE hands around.</summary>
    public static class ReadOnlyListExtensions
    {
        public static void ForEach<T>(this IReadOnlyList<T> _list, Action<T> _action)
        {
            foreach (T item in _list)
                _action(item);
        }
    }
}
