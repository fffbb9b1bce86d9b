/*
 * Turns resource weights and folders into a serialisable order file, and applies such a file back
 * onto them. Only items with a non-zero order are written, and each is keyed by its name and path.
 * The two extension methods build a dictionary from the stored list and look up each item's (name,
 * path) pair. Matches overwrite the item's order fields, and items with no entry keep their
 * current order.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

namespace SolbeTec.ResourcesJUN23 {
	[System.Runtime.Serialization.DataContract]
	public class GMResourceOrderFile {
		[System.Runtime.Serialization.DataMember]
		public List<NamePathAndOrder> ResourceOrderSettings { get; set; }

		[System.Runtime.Serialization.DataMember]
		public List<NamePathAndOrder> FolderOrderSettings { get; set; }

		public static GMResourceOrderFile FromSortOrderFieldsOf(IEnumerable<GMProject.ResourceWeight> resourceWeights, IEnumerable<GMFolder> folders) {
			// Zero orders are dropped. For example, weights with orders 0, 3 and 0 produce a
			// single entry whose order is 3.
			List<NamePathAndOrder> resourceOrderSettings = resourceWeights
				.Where(weight => 0 != weight.order)
				.Select(weight => new NamePathAndOrder {
					name = weight.id.name,
					path = weight.id.path,
					order = weight.order
				}).ToList();

			List<NamePathAndOrder> folderOrderSettings = folders
				.Where(folder => 0 != folder.order)
				.Select(folder => new NamePathAndOrder {
					name = folder.name,
					path = folder.path,
					order = folder.order,
				}).ToList();

			return new GMResourceOrderFile {
				ResourceOrderSettings = resourceOrderSettings,
				FolderOrderSettings = folderOrderSettings
			};
		}
	}

	public static class IEnumerableResourceWeightExtensions {
		private static void SetOrdersFrom<T>(this IEnumerable<T> targetContainer, List<NamePathAndOrder> lookupTable, Func<T, (string, string)> getNameAndPath, Action<T, int> setOrderField) {
			// ToDictionary throws if two stored entries share the same name and path, so each
			// (name, path) pair must appear only once in the file.
			Dictionary<(string, string), NamePathAndOrder> index = lookupTable.ToDictionary(x => (x.name, x.path));
			foreach (T obj in targetContainer) {
				(string name, string path) = getNameAndPath(obj);
				int newOrder = Aux(name, path);
				setOrderField(obj, newOrder);
			}
			// Returns the stored order for a known (name, path) pair, or -1 when the pair has no
			// entry.
			int Aux(string name, string path) {
				if (index.TryGetValue((name, path), out NamePathAndOrder ord)) {
					return ord.order;
				}
				return -1;
			}
		}


		public static void SetResourceOrderFromConfig(this IEnumerable<GMProject.ResourceWeight> resourceWeights, GMResourceOrderFile configFile) {
			resourceWeights.SetOrdersFrom(
				lookupTable: configFile.ResourceOrderSettings,
				getNameAndPath: weight => (weight.id.name, weight.id.path),
				setOrderField: (weight, o) => {
					// A stored order of -1 matches the not-found value, so it also leaves the
					// weight unchanged.
					if (-1 != o) {
						weight.order = o;
						// The same order is written to both the weight and its id's sortOrder, so
						// the two stay equal.
						weight.id.sortOrder = o;
					}
				}
			);
		}

		public static void SetFolderOrderFromConfig(this IEnumerable<GMFolder> folders, GMResourceOrderFile configFile) {
			folders.SetOrdersFrom(
				lookupTable: configFile.FolderOrderSettings,
				getNameAndPath: folder => (folder.name, folder.path),
				setOrderField: (folder, o) => {
					if (-1 != o) {
						folder.order = o;
						folder.sortOrder = o;
					}
				}
			);
		}
	}

	[System.Runtime.Serialization.DataContract]
	[DebuggerDisplay("{DebugHoverSummary,nq}")]
	public class NamePathAndOrder {
		[System.Runtime.Serialization.DataMember]
		public string name;
		[System.Runtime.Serialization.DataMember]
		public string path;
		[System.Runtime.Serialization.DataMember]
		public int order;

		[DebuggerBrowsable(DebuggerBrowsableState.RootHidden)]
		internal string DebugHoverSummary => $"Order={order} <== {name} @ {path}";
	}
}
