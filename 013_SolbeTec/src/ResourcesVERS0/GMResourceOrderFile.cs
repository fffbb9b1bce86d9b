/*
 * Carries saved sort orders for resources and folders between the project model and a serialized
 * file. FromSortOrderFieldsOf copies every non-zero order from the resource weights and folders
 * into two lists of name, path and order records. The extension methods read those lists back,
 * match each item on its exact name and path pair, and write any order found into both its order
 * and sortOrder fields. Items with no entry keep their current values.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Diagnostics;
using System.Linq;
using System.Runtime.Serialization;
using GMSCLibrary23;
using SolbeTec.Resources;

namespace SolbeTec.Resources;

[DataContract][GMSCFileRoot]
public class GMResourceOrderFile {
    [DataMember]
    public List<NamePathAndOrder> ResourceOrderSettings { get; set; }
    
    [DataMember]
    public List<NamePathAndOrder> FolderOrderSettings { get; set; }

    /// <summary>
    /// Entries whose order is 0 are dropped, so a file built here stores only items with an
    /// explicit position. Loading it later leaves those items untouched instead of resetting them
    /// to 0.
    /// </summary>
    public static GMResourceOrderFile FromSortOrderFieldsOf(
        IEnumerable<GMProject.ResourceWeight>? resourceWeights,
        IEnumerable<GMFolder>? folders
    ) {
        List<NamePathAndOrder> resourceOrder = resourceWeights
           .Where(weight => weight.order != 0)
           .Select(weight => new NamePathAndOrder { name = weight.id.name, path = weight.id.path, order = weight.order })
           .ToList();
        // The folder filter tests the same order field that is saved.
        List<NamePathAndOrder> folderOrder = folders
           .Where(folder => folder.order != 0)
           .Select(folder => new NamePathAndOrder { name = folder.name, path = folder.path, order = folder.order })
           .ToList();

        return new GMResourceOrderFile {
            ResourceOrderSettings = resourceOrder,
            FolderOrderSettings = folderOrder,
        };
    }
}

[DataContract]
[DebuggerDisplay("{DebugHoverSummary,nq}")]
public class NamePathAndOrder {
    [DebuggerBrowsable(DebuggerBrowsableState.RootHidden)]
    internal string DebugHoverSummary => $"Order={this.order} <== {this.name} @ {this.path}";
    
    [DataMember]
    public string name = null!;
    [DataMember]
    public string path = null!;
    [DataMember]
    public int order;
}

public static class IEnumerableResourceWeightExtensions {
    static void SetOrdersFrom<T>(
        this IEnumerable<T> targetContainer,
        List<NamePathAndOrder> lookupTable,
        Func<T, (string? name, string? path)> getNameAndPath,
        Action<T, int> setOrderField
    ) {
        // Keys are the (name, path) tuple, compared with ordinary string equality. Two entries
        // with the same pair make ToDictionary throw ArgumentException before any element is
        // updated.
        var index = lookupTable
           .ToDictionary(x => (x.name, x.path));

        // O(N) iteration
        foreach (var element in targetContainer) {
            var (name, path) = getNameAndPath(element);
            var order = GetOrderOrMinusOne(name, path);
            setOrderField(element, order);
        }
        return;
        
        // Returns -1 for a missing pair, and both setter lambdas treat -1 as leave unchanged, so a
        // stored order of -1 behaves exactly like no entry. Example: if the table holds (spr_a,
        // sprites/spr_a.yy, 3), an element with that pair gets 3 and any other element gets -1.
        int GetOrderOrMinusOne(string name, string path) {
            // O(1) cache lookup.
            return index.TryGetValue((name, path), out var foundOrder)
                 ? foundOrder.order
                 : -1;
        }
    }

    public static void SetResourceOrderFromConfig(
        this IEnumerable<GMProject.ResourceWeight> resourceWeights,
        GMResourceOrderFile configFile
    ) => resourceWeights.SetOrdersFrom(configFile.ResourceOrderSettings, weight => (weight.id.name, weight.id.path), (weight, o) => {
        if (-1 == o) return;
        
        weight.order = o;
        weight.id.sortOrder = o;
    });
    
    public static void SetFolderOrderFromConfig(
        this IEnumerable<GMFolder> folders,
        GMResourceOrderFile configFile
    ) => folders.SetOrdersFrom(configFile.FolderOrderSettings, weight => (weight.name, weight.path), (folder, o) => {
        if (-1 == o) return;
        
        folder.order = o;
        folder.sortOrder = o;
    });
}
