using System;
using System.Collections.Generic;

namespace SolbeTec.Core
{
    public static class EnumerableExtensions
    {
        /// <summary>Runs _action on each item in order.</summary>
        public static void ForEach<T>(this IEnumerable<T> _items, Action<T> _action)
        {
            foreach (T item in _items)
                _action(item);
        }
    }
}
