using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.ConstrainedExecution;

namespace SolbeTec.ResourcesNOV23.DebugBrowser
{
    /// <summary>
    /// These functions are intended to clarify what an object may have in it when debugging
    /// the IDE source.
    /// Things like Collections of things can be sumarised as their collection type,
    /// count and types items contain as a string for debug output asserts and messages.
    /// </summary>
    public static class Summary
    {
        /// <summary>
        /// Generates a string containing a list of property values for an object.
        /// </summary>
        /// <typeparam name="T">The type of the object containing properties</typeparam>
        /// <param name="instance">The object to return a debug puprpose string about</param>
        /// <param name="propertyGetters">A list of Funcs that return property objects from the instance type merely to ToString() them or assert them as null. The objects are ToString'd and placed into an output string.</param>
        /// <returns>A string indicating the class name and a list of property value ToString values in the order the funcs are in the list</returns>
        public static string PropertiesOfObject<T>(T instance, params Func<T, object>[] propertyGetters) where T : class
        {
            // A null instance gives "null" and the getters are never called.
            if (instance == null)
                return "null";

            // Each non-null value adds a leading space, e.g. "Sprite 12 abc"; null values are
            // skipped with no placeholder, so positions are not kept.
            string allProperties = "";
            for (int x = 0; x < propertyGetters.Length; x++)
            {
                var propValue = propertyGetters[x](instance);
                if (propValue != null)  // only append non null property values
                    allProperties += $" {propValue}";
            }
            return instance.GetType().Name + allProperties;
        }

        /// <summary>
        /// Returns a string of an object that contains a collection of things,
        /// with a name and collection count of the object in the form
        /// instanceTypeName+" '"+'name of the collection inside it'+"'"+" with ["+count of items in its sub collection object+"] children"
        /// The numbers and strings are returned by Funcs expected to assert null or empty values and most likely
        /// send a message to a debug or log output system.
        /// </summary>
        /// <typeparam name="T">The type of the class containing the collections</typeparam>
        /// <typeparam name="U">A type definition for the type of the object contained by the collection with a name</typeparam>
        /// <param name="instance">The instance object containing collections of things with it.</param>
        /// <param name="collectionNameGetter">A string Func that returns the name of the collection object inside an instanced object</param>
        /// <param name="childCollectionGetter">A Func for returning debug textual information about a collection object inside an object</param>
        /// <returns>A string containing information about an object and its child collections</returns>
        public static string Collection<T, U>(T instance, Func<T, string> collectionNameGetter, Func<T, IEnumerable<U>> childCollectionGetter) where T : class
		{
            if (instance == null)
                return "(instance is null)";

            // The collection getter is called twice, so it enumerates twice and must return the
            // same collection both times.
            var collectionName = collectionNameGetter(instance) ?? "(name is null)";
            // The missing-collection text has no leading space, unlike the " with N children"
            // form.
            var childCollection = childCollectionGetter(instance) != null ? $" with {childCollectionGetter(instance).Count()} children" : "(collection object is null)";

            return $"{instance.GetType().Name} '{collectionName}'{childCollection}";
		}

        public static string CollectionSummary(IEnumerable<string> collection)
        {
            // Each distinct string becomes "key x count" and is sorted as text, so "b x 10" sorts
            // before "b x 2" only by key and digits.
            var col2 = collection.GroupBy(g => g, (key, subList) => (string)$"{key} x {subList.Count()}").ToList();
            col2.Sort();

            string summary = null;
            // Above 10 distinct values only the totals are shown, e.g. "40 items of 12 types".
            if (col2.Count > 10)
            {
                summary = $"{collection.Count()} items of {col2.Count.ToString()} types";
            }
            else if (col2.Count >= 2)
            {
                // Joined as "(a x 2) (b x 1)" with the outer brackets added below.
                var str = string.Join(") (", col2);
                summary = $"{collection.Count()} items: ({str.ToString()})";
            }
            else if (col2.Count == 1)
            {
                // A single distinct value shows just its "key x count" text, without the total.
                summary = col2[0];
            }
            else
            {
                summary = $"Empty";
            }
            return summary;
        }
    }
}
