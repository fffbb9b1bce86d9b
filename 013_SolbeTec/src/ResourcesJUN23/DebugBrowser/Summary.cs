using System;
using System.Collections.Generic;
using System.Linq;

namespace SolbeTec.ResourcesJUN23.DebugBrowser
{
    /// <summary>
    /// Allow summary descriptions of objects/collections/values <br />
    /// for debug purposes and limited presentation <br />
    /// NOTE: Some old functions use direct property instances, while newer ones insist on "function objects" as inputs
    /// </summary>
    public static class Summary
    {
        /// <summary>
        /// Returns "null" for a null instance; getters that return null are skipped, so the result
        /// is the type name followed by the non-null values, each with a space before it.
        /// </summary>
        public static string PropertiesOfObject<T>(T instance, params Func<T, object>[] propertyGetters) where T : class
        {
            if (instance == null) return "null";
            string message = "";
            foreach (Func<T, object> getter in propertyGetters)
            {
                var obj = getter.Invoke(instance);
                if (obj != null)
                    message = message + " " + obj?.ToString();
            }
            return $"{instance.GetType().Name}{message}";
        }
        /// <summary>
        /// Get a summary description of a collection and its parent class <br />
        /// </summary>
        public static string Collection<T, U>(T instance, Func<T, string> collectionNameGetter, Func<T, IEnumerable<U>> childCollectionGetter) where T : class
        {
            if (instance == null) return "(instance is null)";
            string name = collectionNameGetter.Invoke(instance) ?? "(name is null)";
            // The collection getter is called twice, once for the null check and once for the
            // text, so it should give the same result both times.
            string children = childCollectionGetter.Invoke(instance) != null ? $" with {childCollectionGetter.Invoke(instance).Count()} children" : "(collection object is null)";
            return $"{instance.GetType().Name} '{name}'{children}";
        }
        /// <summary>
        /// Collections report their type x count and alphabetically sort
        /// Max 10 running types will be reported until it becomes count/classes
        /// </summary>
        public static string CollectionSummary(IEnumerable<string> collection)
        {
            // Enumerates the collection once here and again for each Count below; a sequence that
            // can only be read once gives wrong totals.
            List<string> types = collection.GroupBy(
              g => g,
              (key, subList) => (string)$"{key} x {subList.Count()}"
            ).ToList();
            types.Sort();
            // With more than 10 distinct values only totals are shown, e.g. "40 items of 12
            // types".
            if (types.Count > 10) // avoid huge list of different classes
                return $"{collection.Count()} items of {types.Count()} types";
            if (types.Count >= 2)
            {
                string message = string.Join(") (", types);
                return $"{collection.Count()} items: ({message})";
            }
            // A single distinct value gives just its label, e.g. "x x 3", with no item total in
            // front.
            if (types.Count == 1)
                return types[0];
            return "Empty";
        }
    }
}
