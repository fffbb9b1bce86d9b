using System.Collections;

namespace CorePlugins.Versioning
{
    /// <summary>
    /// A sequence holding exactly one item, used to take one plugin out of a set with Except.
    /// </summary>
    public class SinglePluginEnumerable<T> : IEnumerable<T>
    {
        private readonly T item;

        public SinglePluginEnumerable(T item)
        {
            this.item = item;
        }

        public IEnumerator<T> GetEnumerator()
        {
            yield return item;
        }

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
