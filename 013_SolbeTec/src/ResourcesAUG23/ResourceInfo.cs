using System;
using System.Collections.Generic;
using System.Linq;

namespace SolbeTec.ResourcesAUG23 {
	/// <summary>
	/// This is a static class that contains the dictionary of what resources the project knows about
	/// With new resource types probably appearing in due course, this dictionary needs to be able to
	/// interpret the JSON in their MetaData for editing their resource properties, including icons, etc.
	/// </summary>
	public class ResourceInfo : SerialiseInfo {
		/// <summary>
		/// Build the metadata collection. This looks for a resource provider in every loaded assembly
		/// and adds the metadata of the resources it provides.
		/// </summary>
		public static void FindAllResources() {
			// Replacing the dictionary discards all metadata registered earlier, so this must run
			// before FindAllResourceAdapters and before any other AddMetaData call.
			SerialiseInfo.Infos = new Dictionary<string, SerialiseMetaData>();
			
			foreach (var asm in AppDomain.CurrentDomain.GetAssemblies()) {
				try {
					// CreateInstance returns null when an assembly has no type with this name, and
					// the cast yields null for a type that does not implement the interface, so
					// such assemblies are skipped quietly.
					var provider = asm.CreateInstance("ResourceProviderAUG23") as IProvideResources;
					var res = provider?.ProvidedResources()?.ToList();
					if (res != null) {
						foreach (var rmd in res) {
							// When two providers supply the same name the first one registered
							// wins; later ones are ignored.
							AddMetaData(rmd);
						}
					}
				} catch (Exception ex) {
					// An exception in one assembly breaks into an attached debugger and is logged,
					// and the scan carries on with the remaining assemblies.
					if (System.Diagnostics.Debugger.IsAttached) {
						System.Diagnostics.Debugger.Break();
					}
					Console.WriteLine("FindAllResources", ex);
				}
			}
		}
		
		public static void FindAllResourceAdapters() {
			foreach (var asm in AppDomain.CurrentDomain.GetAssemblies()) {
				try {
					var provider = asm.CreateInstance("ResourceAdapterProvider") as IProvideResourceAdapters;
					var res = provider?.ProvidedResourceAdapters();
					if (res != null) {
						foreach (var tuple in res) {
							// Adapters are matched by the short type name, so the resource
							// metadata must already be registered under that name; otherwise the
							// adapter is dropped.
							var md = GetMetaData(tuple.Item1.Name) as ResourceMetaData;
							md?.SetAdapterType(tuple.Item2);
						}
					}
				} catch (Exception ex) {
					System.Diagnostics.Debugger.Break();
					Console.WriteLine("FindAllResourceAdapters", ex);
				}
			}
		}
	}

	/// <summary>
	/// A base class for resources and their metadata. This stores a set of general purpose 'info'
	/// about resources, including metadata. Resource information is used to know what ResourcesAUG23
	/// are available, the properties, events, etc. of each, as well as what their icons are. This is
	/// build using the ResourcesInfo class.
	/// </summary>
	public class SerialiseInfo {
		/// <summary>
		/// We need to provide events/features for describing all editable
		/// fields of the basic types, and to do all of this we need a full list of all known fields,
		/// including extensions.
		/// 
		/// This dictionary provides access to all the information about fields
		/// </summary>
		internal static Dictionary<string, SerialiseMetaData> Infos = new Dictionary<string, SerialiseMetaData>();

		/// <summary>
		/// Returns an enumerator over all the Serialise Types that we know about
		/// </summary>
		/// <returns></returns>
		public static System.Collections.Generic.IEnumerator<string> Types() {
			return Infos.Keys.GetEnumerator();
		}

		/// <summary>
		/// Returns all the MetaData objects we know about
		/// </summary>
		/// <returns></returns>
		public static IEnumerable<SerialiseMetaData> MetaData() {
			return Infos.Values;
		}

		/// <summary>
		/// Gets the metadata for the specified type name
		/// </summary>
		/// <param name="_type">The typename for metadata to look for</param>
		/// <returns>Metadata, if one can be found, else null</returns>
		public static SerialiseMetaData GetMetaData(string _type) {
			SerialiseMetaData md = null;
			// Null, empty or whitespace names always give null, never a lookup.
			if (!string.IsNullOrWhiteSpace(_type)) {
				Infos.TryGetValue(_type, out md);
			}

			return md;
		}

		/// <summary>
		/// Returns the Metadata for the specified type
		/// </summary>
		/// <typeparam name="T">eg ResourceSprite. No messing on the generic type. T From SerialiseInfo</typeparam>
		/// <returns></returns>
		public static SerialiseMetaData GetMetaData<T>() {
			return GetMetaData(typeof(T).Name);
		}

		/// <summary>
		/// Adds serialisation metadata
		/// </summary>
		/// <param name="_md">Metadata object to add as a type</param>
		/// <returns>True if added, false if a type of that name already existed</returns>
		public static bool AddMetaData(SerialiseMetaData _md) {
			// A null metadata object would throw here when its name is read.
			if (Infos.ContainsKey(_md.name)) {
				return false;
			}
			
			Infos.Add(_md.name, _md);
			return true;
		}
      	
		/// <summary>
		/// base info constructor
		/// </summary>
		/// <returns>No return value</returns>
		public SerialiseInfo() {
		}
	}
}
