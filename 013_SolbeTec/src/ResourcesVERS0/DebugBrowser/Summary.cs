/*
 * Builds short one-line text descriptions of objects and string collections for debug display,
 * keeping no state. A null instance is reported as text instead of throwing.
 */
namespace SolbeTec.Resources.DebugBrowser;

public static class Summary
{
    /// <summary>
    /// Appends each getter result that is non-null after the runtime type name, separated by
    /// spaces. For example, a Foo whose getters give 3 and null yields "Foo 3".
    /// </summary>
    public static string PropertiesOfObject<T>(T? instance, params Func<T, object?>[] propertyGetters) where T : class
    {
        if (instance == null)
        {
            return "null";
        }

        string results = "";
        foreach (var propertyGetter in propertyGetters)
        {
            var propertyValue = propertyGetter(instance);
            if (propertyValue != null)
            {
                results += " " + propertyValue;
            }
        }

        return instance.GetType().Name + results;
    }

    public static string Collection<T, U>(T? instance, Func<T, string?> collectionNameGetter, Func<T, IEnumerable<U>?> childCollectionGetter) where T : class
    {
        if (instance == null)
        {
            return "(instance is null)";
        }

        var collectionName = collectionNameGetter(instance) ?? "(name is null)";
        // When the child getter returns non-null it runs twice, and Count() enumerates the
        // collection.
        var children = childCollectionGetter(instance) != null ? $" with {childCollectionGetter(instance)!.Count()} children" : "(collection object is null)";
        return $"{instance.GetType().Name} '{collectionName}'{children}";
    }

    /// <summary>
    /// Return a summary of the given strings, counting how often each one occurs.
    /// </summary>
    public static string CollectionSummary(IEnumerable<string> collection)
    {
        // Each distinct string becomes "key x count" and the list is then sorted as strings. For
        // example, a, b, a gives "a x 2" and "b x 1", joined as "3 items: (a x 2) (b x 1)".
        List<string> sortedTypes = collection.GroupBy(g => g, (key, subList) => $"{key} x {subList.Count()}").ToList();
        sortedTypes.Sort();

        string summary;
        if (sortedTypes.Count > 10)
        {
            summary = $"{collection.Count()} items of {sortedTypes.Count()} types";
        }
        else if (sortedTypes.Count >= 2)
        {
            var types = string.Join(") (", sortedTypes);
            summary = $"{collection.Count()} items: ({types})";
        }
        else if (sortedTypes.Count == 1)
        {
            summary = sortedTypes[0].ToString();
        }
        else
        {
            summary = "Empty";
        }

        return summary;
    }
}
