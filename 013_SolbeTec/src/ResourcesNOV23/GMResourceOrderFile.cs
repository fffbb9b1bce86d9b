/*
 * Copies ordering values between project items and a serialisable settings file.
 * FromSortOrderFieldsOf records the non-zero order values of resource weights and folders as two
 * lists of name, path and order. The extension methods then write those values back onto the items
 * whose exact (name, path) pair matches a row. Items that have no row keep their current order.
 * NamePathAndOrder is the row type used in both directions.
 */
using GMProject;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Runtime.Serialization;

namespace SolbeTec.ResourcesNOV23;

/// <summary>
/// Settings file with separate row lists for resources and folders, each row keyed by name and
/// path.
/// </summary>
[DataContract]
public class GMResourceOrderFile
{
    [DataMember]
    public List<NamePathAndOrder> ResourceOrderSettings { get; set; }
    [DataMember]
    public List<NamePathAndOrder> FolderOrderSettings { get; set; }

    /// <summary>
    /// Creates an instance given a bunch of ResourceWeights and Folders
    /// </summary>
    /// <param name="resourceWeights">The ResourceWeights to process</param>
    /// <param name="folders">The folders to process</param>
    public static GMResourceOrderFile FromSortOrderFieldsOf(IEnumerable<ResourceWeight> resourceWeights, IEnumerable<GMFolder> folders)
    {
        // Each row takes its name and path from the weight's id. SetResourceOrderFromConfig looks
        // up the same pair later.
        var resourceOrders = resourceWeights
            .Where(weight => 0 != weight.order)
            .Select(weight => new NamePathAndOrder { name = weight.id.name, path = weight.id.path, order = weight.order })
            .ToList();

        // Folders with order 0 are left out, in the same way as resource weights.
        var folderOrders = folders
            .Where(folder => 0 != folder.order)
            .Select(folder => new NamePathAndOrder { name = folder.name, path = folder.path, order = folder.order })
            .ToList();

        return new GMResourceOrderFile
        {
            ResourceOrderSettings = resourceOrders,
            FolderOrderSettings = folderOrders
        };
    }
}

public static class IEnumerableResourceWeightExtensions
{
    /// <summary>
    /// Builds a (name, path) index of the table and passes each item's looked-up order to
    /// setOrderField, or -1 when the pair has no row. Both callers treat -1 as "leave unchanged".
    /// </summary>
    private static void SetOrdersFrom<T>(this IEnumerable<T> targetContainer, List<NamePathAndOrder> lookupTable, System.Func<T, (string name, string path)> getNameAndPath, System.Action<T, int> setOrderField)
    {
        // ToDictionary throws if two rows share both name and path, so a settings list with
        // duplicate rows fails the whole call.
        var index = lookupTable.ToDictionary(x => (x.name, x.path));
        foreach (T x in targetContainer)
        {
            string folderName;
            string folderPath;
            (folderName, folderPath) = getNameAndPath(x);
            int newOrder = FolderOrder(folderName, folderPath, index);
            setOrderField(x, newOrder);
        }
    }

    public static void SetResourceOrderFromConfig(this IEnumerable<ResourceWeight> resourceWeights, GMResourceOrderFile configFile)
    {
        // A matched weight gets the order in both weight.order and weight.id.sortOrder. For
        // example, a row (n, p, 3) sets both to 3 on the weight whose id is (n, p), and weights
        // with no row are not touched.
        resourceWeights.SetOrdersFrom(configFile.ResourceOrderSettings, weight => (weight.id.name, weight.id.path), (weight, o) =>
        {
            if (-1 != o)
            {
                weight.order = o;
                weight.id.sortOrder = o;
            }
        });
    }

    public static void SetFolderOrderFromConfig(this IEnumerable<GMFolder> folders, GMResourceOrderFile configFile)
    {
        // Folders follow the same rule, with the order written to both order and sortOrder.
        folders.SetOrdersFrom(configFile.FolderOrderSettings, folder => (folder.name, folder.path), (folder, o) =>
        {
            if (-1 != o)
            {
                folder.order = o;
                folder.sortOrder = o;
            }
        });
    }

    /// <summary>
    /// Resources and folders both use this lookup. Because -1 marks "not found", a stored order of
    /// -1 has the same effect as a missing row.
    /// </summary>
    private static int FolderOrder(string folderName, string folderPath, Dictionary<(string name, string path), NamePathAndOrder> folderOrders)
    {
        return folderOrders.TryGetValue((folderName, folderPath), out var x) ? x.order : -1;
    }
}

[DataContract]
[DebuggerDisplay("{DebugHoverSummary,nq}")]
public class NamePathAndOrder
{
    [DataMember]
    public string name;
    [DataMember]
    public string path;
    [DataMember]
    public int order;

    /// <summary>
    /// The debugger shows a row as, for example, "Order=3 &lt;== n @ p" instead of its fields.
    /// </summary>
    [DebuggerBrowsable(DebuggerBrowsableState.RootHidden)]
    internal string DebugHoverSummary => $"Order={order} <== {name} @ {path}";
}
