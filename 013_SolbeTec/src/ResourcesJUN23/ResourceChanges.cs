using Newtonsoft.Json;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Runtime.Serialization;
using System.ComponentModel.Design;
using GMAdapter;

namespace SolbeTec.ResourcesJUN23
{
	/// <summary>
	/// Specifies the details of the object being edited (including its name, type etc).
	/// </summary>
	public class ResourceEditorMetaData
	{
		/// <summary>
		/// Eg "[ typeof( GMObject ), typeof( GMRoom ) ]"
		/// </summary>
		public Type[] editable
		{
			get;
			private set;
		}
		/// <summary>
		/// Object instance name. Eg. "GMObject", "GMRoom"
		/// </summary>
		public string name
		{
			get;
			private set;
		}
		/// <summary>
		/// Icon to use for this resource
		/// </summary>
		public string iconPath
		{
			get;
			private set;
		}
		/// <summary>
		/// Name to use when displaying. Eg "Object", "Room"
		/// </summary>
		public string localisedName
		{
			get;
			private set;
		}
		/// <summary>
		/// Init this editor
		/// </summary>
		/// <param name="_types">Eg "[ typeof( GMObject ), typeof( GMRoom ) ]"</param>
		/// <param name="_name">Object instance name. Eg. "GMObject", "GMRoom"</param>
		/// <param name="_iconPath">Path to an icon image for this resource.</param>
		/// <param name="_localisedName">Name to use when displaying. Eg "Object", "Room"</param>
		public ResourceEditorMetaData( Type[] _types, string _name, string _iconPath, string _localisedName )
		{
			this.editable = _types;
			this.name = _name;
			this.iconPath = _iconPath;
			this.localisedName = _localisedName;
		}
	}

	/// <summary>
	/// This is a serialisable pointer to a value within a resource.
	/// It is set up so it will serialise using reflection.
	/// It contains a anchor point - the resource it resides on
	/// And a breadcrumb property string like "property/property/index" which we can trace back to the object we're pointing.
	/// to. (This is kind of like how the XML serialiser works, but we store a link to a resource rather than the full directory)
	/// </summary>
	[DataContract]
	public class ResourceLocator
	{
		public const char SEPARATOR = '/';

		/// <summary>
		/// The resource this link is associated with. (Generally speaking this will likely be a GMRoom or a GMObject). 
		/// </summary>
		[DataMember] [JsonConverter( typeof( ResourceLinkConverter ) )] private readonly ResourceBase Anchor;

		/// <summary>
		/// Breadcrumbs pointing to the offending item within the resource.
		/// </summary>
		[DataMember] private readonly string Breadcrumbs;

		private object Object = null; // the object we're after

		/// <summary>
		/// Quickly get hold of the name of the anchor for use in log messages
		/// </summary>
		/// <returns>The name of the anchor.</returns>
		public string GetAnchorName()
		{
			return Anchor.name;
		}

		/// <summary>
		/// Get the anchor that we resolved from the path (seriously only here so we can do oe location checks for frame ownership).
		/// </summary>
		/// <returns>The anchor.</returns>
		internal ResourceBase GetAnchor()
		{
			return Anchor;
		}

		public ResourceBase GetResource()
		{
			// check for embedded classes, and find the actual resource
			//
			ResourceBase r = Anchor;
			// Walks up from the anchor until reaching the project or a container that holds real
			// children without sub resources, so an embedded class resolves to the resource that
			// owns it.
			while ( r.parent != r.project && r.parent != null ) {
				IResourceContainer container = r.parent as IResourceContainer;

				// break out if the container doesnt have children (or has sub resources, where children may be embedded classes)
				//
				if ( container != null && container.ContainsChildren() && !container.ContainsSubResources() )
					break;

				r = r.parent;
			}
			return r;
		}
		/// <summary>
		/// Return the full property path which allows us to find the value that this class is representing
		/// </summary>
		/// <returns>The property name.</returns>
		public string GetPropertyName() { return Breadcrumbs; }

		/// <summary>
		/// Returns the object that has the property we need to acces
		/// </summary>
		/// <returns>The property host object.</returns>
		public object GetObject()
		{
			if ( Object == null ) {
				// Every segment but the last is walked; the last one names the property on the
				// host, so "channels/2/points" yields the object at channels[2].
				String[] dirs = Breadcrumbs.Split( SEPARATOR );
				Array.Resize( ref dirs, dirs.Length - 1 );
				Object parent = Anchor;

				Type type = parent.GetType();
				int idx = 0;
				foreach ( String propertyName in dirs ) {
					// A numeric segment is an index into the current enumerable; an index past the
					// end leaves the parent unchanged rather than failing.
					if ( parent is IEnumerable && int.TryParse( propertyName, out idx ) ) {
						IEnumerator ie = ( parent as IEnumerable ).GetEnumerator();
						while ( ie.MoveNext() ) {
							if ( idx == 0 ) {
								parent = ie.Current;
								break;
							}
							idx--;
						}
					} else {
						// try to get the property
						//
						PropertyInfo prop = type.GetProperty( propertyName );
						if ( null != prop ) {
							parent = prop.GetValue( parent );
						} else {
							// if it's not a property, it may be a field
							//
							FieldInfo field = type.GetField( propertyName );
							if ( null != field ) {
								parent = field.GetValue( parent );
							}
						}
					}
					// Throws if a step resolved to null, because GetType is called on the new
					// parent.
					type = parent.GetType();
				}
				// The resolved host is cached, so later changes to the anchor's contents are not
				// seen by this locator.
				Object = parent;
			}

			return Object;
		}


		/// <summary>
		/// Gets the name of the property this locator is pointing at. Including arrays specifiers. 
		/// 
		/// Note: this doesn't point at the exact object, but really points at the object that owns the property in question.
		/// </summary>
		/// <returns>The prop name.</returns>
		public string GetPropName()
		{
			// Returns the final breadcrumb segment, or an empty string when there are no
			// breadcrumbs.
			String[] dirs = Breadcrumbs?.Split( SEPARATOR );
            if ( dirs == null || dirs.Length == 0 ) {
                return "";
            }

            return dirs[ dirs.Length - 1 ];
		}

		public Tuple<object, PropertyInfo> GetProperty()
		{
			object host = GetObject();
			if ( host == null )
                return null;
            
            String[] dirs = Breadcrumbs?.Split( SEPARATOR );
            string propertyName = dirs != null && dirs.Length > 0 ? dirs[ dirs.Length - 1 ] : "";

			if ( !string.IsNullOrWhiteSpace( propertyName ) ) {
				// Non-public instance properties are included so private backing members can be
				// located too.
				PropertyInfo prop = host.GetType().GetProperty( propertyName, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance );
				if ( prop == null )
                    return null;

				return Tuple.Create( host, prop );
			}

			return null;
		}

		public Tuple<object, FieldInfo> GetField()
		{
			object host = GetObject();
			if ( host == null )
                return null;
            
            String[] dirs = Breadcrumbs?.Split( SEPARATOR );
            string propertyName = dirs != null && dirs.Length > 0 ? dirs[ dirs.Length - 1 ] : "";

			if ( !string.IsNullOrWhiteSpace( propertyName ) ) {
				FieldInfo prop = host.GetType().GetField( propertyName, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance );
				if ( prop == null )
                    return null;

				return Tuple.Create( host, prop );
			}

			return null;
		}

		/// <summary>
		/// Returns a tuple containing the IList and the index if setting an element of an IList. Otherwise null
		/// </summary>
		public Tuple<IList, int > GetListIndex()
        {
            // Only applies when the host object is a list and the final segment parses as an
            // integer, as in "points/3".
            IList list = GetObject() as IList;
            if ( list == null )
                return null;

			String[] dirs = Breadcrumbs?.Split( SEPARATOR );
			string indexText = dirs != null && dirs.Length > 0 ? dirs[ dirs.Length - 1 ] : "";

			if ( !string.IsNullOrWhiteSpace( indexText ) ) {
				int idx = 0;
				if ( int.TryParse( indexText, out idx ) ) {
					return Tuple.Create( list, idx );
				}
			}

			return null;
		}

		/// <summary>
		/// Another blank constructor to keep the XML serialiser happy
		/// </summary>
		[JsonConstructor]
		private ResourceLocator()
		{
		}

		/// <summary>
		/// Generate a path to self using the object we've been given
		/// </summary>
		public ResourceLocator( IChangeable _object, string _property = "", bool _anchorObject = true )
		{
			// When the object is itself a resource it becomes the anchor and the property string
			// is used unchanged as the path.
			Anchor = _object as ResourceBase;

			if ( Anchor != null ) {
				Breadcrumbs = _property;
				Object = _anchorObject ? _object : null;
			} else {

				IChangeable parent = _object?.Owner;
				Object = _object;
				object current = _object;
				Breadcrumbs = _property;
				String path = _property;

				// Climbs the owner chain, prefixing one segment per level: an index inside
				// enumerables, otherwise the owner's type name, until a resource owns the current
				// object through a property.
				while ( parent != null ) {
					Anchor = parent as ResourceBase;

					if ( Anchor != null ) {
						PropertyInfo[] classProperties = parent.GetType().GetProperties();
						foreach ( PropertyInfo prop in classProperties ) {
							// Compares by reference, so the first property that holds the very
							// same instance wins.
							if ( prop.GetValue( parent ) == current ) {
								// Example: owner property "channels" with path "2/points" gives
								// "channels/2/points".
								path = prop.Name + ( string.IsNullOrWhiteSpace( path ) ? "" : ( "/" + path ) );
                                Breadcrumbs = path;
                                return;
							}
						}
					}

					if ( parent is IEnumerable ) {
						IEnumerator e = ( parent as IEnumerable ).GetEnumerator();
						int idx = 0;

						while ( e.MoveNext() ) {
							if ( current == e.Current ) {
								path = idx + ( string.IsNullOrWhiteSpace( path ) ? "" : ( "/" + path ) );
								break;
							}
							idx++;
						}
                    } else {
						// Uses the type name as a segment, which GetObject can only follow if a
						// property or field bears that name.
						path = parent.GetType().Name + ( string.IsNullOrWhiteSpace( path ) ? "" : ( "/" + path ) );
					}
					current = parent;
					parent = parent.Owner;
				}
			}
		}

		/// <summary>
		/// Create the path from the anchor to the object passed
		/// </summary>
		/// <param name="_object"></param>
		/// <param name="_property"></param>
		public ResourceLocator( IChangeable _object, ResourceBase _property )
		{
			// The anchor is the outermost resource directly under a folder or the project, or the
			// object itself if it has no parent.
			Anchor = FindAnchor( _object as ResourceBase );
			Object = _object;
			bool _isFound;
			// The anchor is seeded into the visited list so the recursion does not walk back into
			// it.
			Breadcrumbs = FindResource( Anchor, _property, out _isFound, new List<object> { Anchor } );
		}

		/// <summary>
		/// Find the resource that encompasses the object.
		/// </summary>
		private ResourceBase FindAnchor( ResourceBase _object )
		{
			// Stops at a parentless object; a null argument also returns null here.
			if ( _object?.parent == null ) {
				return _object;
			}

			if ( _object?.parent is GMFolder || _object?.parent is GMProject ) {
				return _object;
			}

			return FindAnchor( _object?.parent );
		}

		/// <summary>
		/// search all resources for a property that owns or contains this object
		/// </summary>
		private string FindResource( object _object, ResourceBase _property, out bool _isFound, List<object> _callstack, string _trail = "" )
		{
			PropertyInfo[] classProperties = _object?.GetType().GetProperties();
			ResourceBase ignore = _object as ResourceBase;
			if ( classProperties != null ) {
				foreach ( PropertyInfo prop in classProperties ) {
					// Direct properties are checked before any recursion, so a shallow match is
					// preferred over a deeper one.
					if ( typeof( ResourceBase ).IsAssignableFrom( prop.PropertyType ) && _property == ( prop.GetValue( _object ) as ResourceBase ) ) {
						_isFound = true;
						return ( !string.IsNullOrWhiteSpace( _trail ) ? _trail + "/" : "" ) + prop.Name;
					}
				}

				// search for IResource in any IChangeable property and any ResourceBase we happen to find...
				//
				foreach ( PropertyInfo prop in classProperties ) {
					if ( prop.PropertyType.IsGenericType ) {
						IEnumerable items = prop.GetValue( _object ) as IEnumerable;
						// A generic property that is not enumerable is searched as a single
						// object, guarded against cycles by the call stack list.
						if ( items == null ) {
							object item = prop.GetValue( _object );
							if ( !_callstack.Contains( item ) ) {
								_callstack.Add( item );
								string path = FindResource( item, _property, out _isFound, _callstack, ( !string.IsNullOrWhiteSpace( _trail ) ? _trail + "/" : "" ) + prop.Name );
								_callstack.Remove( item );
								if ( _isFound ) {
									return path;
								}
							}
						} else {
							IEnumerator e = items?.GetEnumerator();
							int idx = 0;
							// Null elements are skipped but still advance the index, so paths
							// match the list's real indices.
							while ( e.MoveNext() ) {
								if ( e.Current != null ) {
									string path = FindResource( e.Current, _property, out _isFound, _callstack,
										( !string.IsNullOrWhiteSpace( _trail ) ? _trail + "/" : "" ) + prop.Name + "/" + idx.ToString() );
									if ( _isFound ) {
										return path;
									}
								}
								idx++;
							}
						}
					} else if ( typeof( IChangeable ).IsAssignableFrom( prop.PropertyType ) ) {
						if ( prop.GetValue( _object ) is not IChangeable item )
							continue;

						// Skips the resource's parent so the search does not climb back up the
						// tree.
						if ( item != ignore?.parent && !_callstack.Contains( item ) ) {
							_callstack.Add( item );
							string path = FindResource( item, _property, out _isFound, _callstack, ( !string.IsNullOrWhiteSpace( _trail ) ? _trail + "/" : "" ) + prop.Name );
							_callstack.Remove( item );
							if ( _isFound ) {
								return path;
							}
						}
					}
				}
			}

			_isFound = false;
			// When nothing is found the trail so far is returned with the found flag cleared.
			return _trail;
		}
	}

	/// <summary>
	/// Meta data describing individual types of resources and its serialisation.
	/// </summary>
	public class ResourceMetaData : SerialiseMetaData
	{
		/// <summary>
		/// The type of adapter to use when adapting this resource type.
		/// </summary>
		public Type adapterType { get; private set; }

		/// <summary>
		/// User date specific to the type being serialised.
		/// </summary>
		public object userData { get; private set; }

		/// <summary>
		/// Returns true if this resource is a primary type. Primary types are ones that can be created at the top level in a project.
		/// </summary>
		public bool isPrimary { get; }

		/// <summary>
		/// Caste userData to the type you expect it to be
		/// </summary>
		public T GetUserData<T>() where T : class
		{
			return userData as T;
		}

		public void SetUserData( object _data )
		{
			userData = _data;
		}

		/// <summary>
		/// Callback to validate the name of this type.
		/// </summary>
		public ValidateResourceName nameValidator { get; set; }

		/// <summary>
		/// Callback to create a new instance of this resource type.
		/// </summary>
		public ResourceCreateCallback createResource { get; set; }

		private ResourceMetaData( Type _type, bool _isPrimary, string _name, string _iconPath, string _localisedName, JsonConverter _converter ) :
			base( _type, _name, _converter )
		{
			adapterType = null;

			// if this is a primary type, set the name validator to the default one
			//
			if ( _isPrimary ) {
				// Only primary types get the default name validator; others keep a null validator
				// unless set later.
				nameValidator = CoreValidation.DefaultNameValidator;
			}
			isPrimary = _isPrimary;

			// The default factory builds the type with no constructor arguments.
			createResource = delegate () { return ResourceActivator.CreateInstance( _type, null ) as ResourceBase; };
		}

		public static ResourceMetaData Create( bool _isPrimary, Type _type, string _iconPath, string _localisedName, JsonConverter _converter = null )
		{
			// The type's own name becomes the metadata name, and the default converter is used
			// when none is given.
			return new ResourceMetaData( _type, _isPrimary, _type.Name, _iconPath, _localisedName, _converter ?? DefaultConverter );
		}

		public void SetAdapterType( Type _type )
		{
			adapterType = _type;
		}

		public ResourceAdapter CreateAdapter( ResourceBase _resource )
		{
			// Types with no adapter registered produce no adapter rather than failing.
			if ( null == adapterType ) {
				return null;
			}
			return ResourceActivator.CreateInstance( adapterType, new object[] { _resource } ) as ResourceAdapter;
		}
	};
}
