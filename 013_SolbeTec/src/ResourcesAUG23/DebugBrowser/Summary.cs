/*
 * Builds short one-line text descriptions of objects and string collections for a debug view.
 * PropertiesOfObject and Collection each start from the runtime type name of an instance and add
 * either selected property values or a name and a child count. CollectionSummary condenses a list
 * of strings into counts per distinct value.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace SolbeTec.ResourcesAUG23.DebugBrowser
{
    public static class Summary
    {
        /// <summary>
        /// Appends each non-null value returned by the getters, each preceded by a space, after the
        /// runtime type name; for getters returning "a", null and 3 on a Foo, the result is "Foo a
        /// 3".
        /// </summary>
        static public string PropertiesOfObject<T>(T instance, params Func<T, object>[] propertyGetters) where T : class
        {
            if (instance is null)
            {
                return "null";
            }
            string str = "";
            foreach (var property in propertyGetters)
            {
                object value = property(instance);
                if (value != null)
                {
                    str += $" {value}";
                }
            }
            return $"{instance.GetType().Name}{str}";
        }

        static public string Collection<T, U>(T instance, Func<T, string> collectionNameGetter, Func<T, IEnumerable<U>> childCollectionGetter)  where T : class
        {
            if (instance is null)
            {
                return "(instance is null)";
            }
            string name = collectionNameGetter(instance) ?? "(name is null)";
            var collection = childCollectionGetter(instance);
            // Count() enumerates the whole child sequence; when the sequence is null the marker
            // follows the closing quote with no space between them.
            string nChildren = collection is null ? "(collection object is null)" : $" with {collection.Count()} children";
            return $"{instance.GetType().Name} '{name}'{nChildren}";
        }

        static public string CollectionSummary(IEnumerable<string> collection)
        {
            // Groups equal strings into "key x n" entries and then sorts them with the default
            // string comparer.
            var summaries = collection.GroupBy(
                        (g) => g,
                        (key, subList) => $"{key} x {subList.Count()}")
                        .ToList();
            summaries.Sort();
            string childrenSummary;
            // More than ten distinct values give only totals; two to ten list each group, so
            // ["a","b","a"] yields "3 items: (a x 2) (b x 1)"; one group gives just its entry, and
            // none gives "Empty".
            if (summaries.Count > 10)
            {
                childrenSummary = $"{collection.Count()} items of {summaries.Count()} types";
            }
            else if (summaries.Count >= 2)
            {
                var typeListBody = String.Join(") (", summaries);
                childrenSummary = $"{collection.Count()} items: ({typeListBody})";
            }
            else if (summaries.Count == 1)
            {
                childrenSummary = summaries[0];
            }
            else
            {
                childrenSummary = "Empty";
            }
            return childrenSummary;
        }
    }
}
