using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.Serialization;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace SolbeTec.ResourcesAUG23
{
	/// <summary>
	/// Points at a changed member as an anchor resource plus a '/'-separated path of member names
	/// and list indices, e.g. "channels/2/colour".
	/// </summary>
	[DataContract]
	public class ResourceLocator
	{
        public const char SEPARATOR = '/';
        [DataMember,JsonConverter(typeof(ResourceLinkConverter))]
        private readonly ResourceBase Anchor;
        [DataMember]
		private readonly string Breadcrumbs;
        private object Object;


        public string GetAnchorName()
        {
            return Anchor.name;
        }

        internal ResourceBase GetAnchor()
        {
            return Anchor;
        }

        /// <summary>
        /// Returns the Resource that owns the property associated with this ResouceLocator
        /// </summary>
        /// <returns>owning resource</returns>
        public ResourceBase GetResource()
        {
            // Climbs the parents until just below the project, stopping early at a container that
            // holds children but not sub-resources, so the owner is the nearest resource that can
            // stand on its own.
            ResourceBase owner = Anchor;
            while (owner.parent != owner.project && owner.parent != null)
            {
                ResourceBase parenttoo = owner.parent;
                IResourceContainer parent = parenttoo as IResourceContainer;
                if (parent != null && parent.ContainsChildren() && !parent.ContainsSubResources()) break;
                owner = owner.parent;
            }
            return owner;
        }



        /// <summary>
        /// returns name of the property this ResouceLocator refers to
        /// </summary>
        /// <returns>string name of property</returns>
        public string GetPropertyName()
        {
            return Breadcrumbs;
        }


        /// <summary>
        /// returns the changed object which was the target of the change.  Not to be confused with GetAnchor()
        /// </summary>
        /// <returns></returns>
        public object GetObject()
        {
            // The result is cached in Object; a null result is not cached, so the walk runs again
            // on the next call.
            if (Object == null)
            {
                // Every segment except the last names a container to walk through; the last one
                // names the member read off the result.
                string[] objectNamesNoLast = Breadcrumbs.Split('/');

                // remove the last property name
                System.Array.Resize(ref objectNamesNoLast, objectNamesNoLast.Length - 1);

                object obj = Anchor;
                Type ty = obj.GetType();
                int index = 0;
                foreach (string name in objectNamesNoLast)
                {
                    // A numeric segment is a position in an enumerable, counted from zero; an
                    // index past the end leaves obj on the previous container.
                    if (obj is IEnumerable && int.TryParse(name, out index))
                    {
                        IEnumerator enumerator = (obj as IEnumerable).GetEnumerator();
                        while (enumerator.MoveNext())
                        {
                            if (index == 0)
                            {
                                obj = enumerator.Current;
                                break;
                            }
                            index--;
                        }
                    }
                    else
                    {
                        // Public properties are tried before public fields; a segment that matches
                        // neither leaves obj unchanged and the walk carries on.
                        var prop = ty.GetProperty(name);
                        if (null != prop)
                        {
                            obj = prop.GetValue(obj);
                        }
                        else
                        {
                            var field = ty.GetField(name);
                            if (null != field)
                            {
                                obj = field.GetValue(obj);
                            }
                        }
                    }
                    // This throws if a property or field on the path holds null.
                    ty = obj.GetType();
                }
                Object = obj;
            }
            return Object;
        }


        /// <summary>
        /// Returns the last member name of the property path
        /// </summary>
        /// <returns>Returns the member name, or an empty string.</returns>
        public string GetPropName()
        {
            // A null Breadcrumbs gives "", and so does an empty one, since Split returns one empty
            // element.
            string[] objectNames = Breadcrumbs?.Split('/');

            // last item is the member of GetObject()
            return (objectNames?.Length > 0) ? objectNames[objectNames.Length - 1] : "";
        }

        /// <summary>
        /// Attempts to resolve the property name string into actual changed target
        /// </summary>
        /// <returns>Returns a tuple of the target object and property info.</returns>
        public Tuple<object, PropertyInfo> GetProperty()
        {
            object obj = GetObject();
            if (obj == null)
                return null;

            string[] objectNames = Breadcrumbs?.Split('/');

            // last item is the member of GetObject()
            var propName = (objectNames?.Length > 0) ? objectNames[objectNames.Length - 1] : "";

            if(!string.IsNullOrWhiteSpace(propName))
            { 
                var ty = obj.GetType();
                // Unlike the walk in GetObject, this lookup also finds non-public members.
                var prop = ty.GetProperty(propName, BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance);
                return prop == null ? null : Tuple.Create<object, PropertyInfo>(obj, prop);
            }
            return null;
        }

        /// <summary>
        /// Attempts to resolve the property name string into actual changed target
        /// </summary>
        /// <returns>Returns a tuple of the target object and field info.</returns>
        public Tuple<object, FieldInfo> GetField()
        {
            object obj = GetObject();
            if (obj == null)
                return null;

            string[] objectNames = Breadcrumbs?.Split('/');

            // last item is the member of GetObject()
            var propName = (objectNames?.Length > 0) ? objectNames[objectNames.Length - 1] : "";

            if (!string.IsNullOrWhiteSpace(propName))
            {
                var ty = obj.GetType();
                var prop = ty.GetField(propName, BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance);
                return prop == null ? null : Tuple.Create<object, FieldInfo>(obj, prop);
            }
            return null;
        }

        /// <summary>
        /// Used when the last segment is a list index, e.g. "points/3" gives (points, 3); the index
        /// is not checked against Count.
        /// </summary>
        public Tuple<IList, int> GetListIndex()
        {
            IList list = GetObject() as IList;
            if (list == null)
                return null;

            string[] objectNames = Breadcrumbs?.Split('/');

            // last item is the member of GetObject()
            var propName = (objectNames?.Length > 0) ? objectNames[objectNames.Length - 1] : "";

            if (!string.IsNullOrWhiteSpace(propName))
            {
                int index = 0;
                if(int.TryParse(propName, out index))
                    return Tuple.Create<IList, int>(list, index);
            }
            return null;
        }

        [JsonConstructor]
        private ResourceLocator()
        {}

        /// <summary>
        /// With a resource, that resource is the anchor and _property is the whole path. Otherwise
        /// the Owner chain is climbed and a segment is put in front of the path at each step until
        /// a ResourceBase holding the current object in one of its properties is found.
        /// </summary>
        public ResourceLocator(IChangeable _object, string _property = "", bool _anchorObject = true)
        {
            // attempt to see if we can cast to resource base
            //
            Anchor = _object as ResourceBase;
            if (Anchor != null)
            {
                // it's a resource, so that's the anchor
                //
                Breadcrumbs = _property;
                // With _anchorObject false, Object stays null, so GetObject resolves it from the
                // path.
                Object = _anchorObject ? _object : null;
                return;
            }

            // try and find which resource the property belongs to
            //
            IChangeable owner = _object?.Owner;
            Object = _object;
            object current = _object;
            Breadcrumbs = _property;
            string trail = _property;
            while (owner != null)
            {
                Anchor = owner as ResourceBase;
                if(Anchor != null)
                {
                    // test for any properties, a match to target means we don't
                    // need any more breadcrumbs.
                    //
                    PropertyInfo[] properties = owner.GetType().GetProperties();
                    foreach (PropertyInfo propInfo in properties)
                    {
                        // This compares references, so a boxed value type never matches.
                        if(propInfo.GetValue(owner) == current)
                        {
                            trail = propInfo.Name + (!string.IsNullOrWhiteSpace(trail) ? "/" + trail : "");
                            Breadcrumbs = trail;
                            return;
                        }
                    }
                }
                // A list contributes its index, e.g. element 2 with trail "x" becomes "2/x"; if
                // the element is not found, no segment is added.
                if (owner is IEnumerable)
                {
                    // is in a list, need the index in the list
                    IEnumerator enumerator = (owner as IEnumerable).GetEnumerator();
                    int index = 0;
                    while (enumerator.MoveNext())
                    {
                        if(current == enumerator.Current)
                        {
                            trail = index.ToString() + (!string.IsNullOrWhiteSpace(trail) ? "/" + trail : "");
                            break;
                        }
                        index++;
                    }
                }
                else
                {
                    // else needs the name of the property that holds the current object
                    //
                    foreach (PropertyInfo propInfo in owner.GetType().GetProperties())
                    {
                        if (propInfo.GetValue(owner) == current)
                        {
                            trail = propInfo.Name + (!string.IsNullOrWhiteSpace(trail) ? "/" + trail : "");
                            break;
                        }
                    }
                }

                // The owner becomes the object to look for one level up.
                current = owner;
                // If the chain ends without a matching resource, Anchor is left null and
                // Breadcrumbs holds only what was set before the loop.
                owner = owner.Owner;
            }


        }

        public ResourceLocator(IChangeable _object, ResourceBase _property)
        {
            // The anchor is the topmost resource below a folder or the project; the path is
            // searched from there down to _property.
            Anchor = FindAnchor(_object as ResourceBase);
            Object = _object;

            bool test = false;
            Breadcrumbs = FindResource(Anchor, _property, out test, new List<object> { Anchor });
        }



        private ResourceBase FindAnchor(ResourceBase _object)
        {
            // stop recursion if hit root
            if (_object?.parent == null)
                return _object;

            if (_object?.parent is GMFolder || _object?.parent is GMProject)
                return _object;
            return FindAnchor(_object?.parent);
        }

        /// <summary>
        /// Depth-first search for the path from _object to _property. _callstack holds the objects
        /// on the current path so cycles are not followed, and _isFound reports a hit.
        /// </summary>
        private string FindResource(object _object, ResourceBase _property, out bool _isFound, List<object> _callstack, string _trail = "")
        {
            PropertyInfo[] properties = _object?.GetType().GetProperties();
            ResourceBase res = _object as ResourceBase;
            if (properties != null)
            {
                // do a first pass seeing if we can find property as reference by value
                //
                foreach (PropertyInfo propInfo in properties)
                {
                    // Direct references are checked before any recursion, so the shortest path at
                    // this level is preferred.
                    if (typeof(ResourceBase).IsAssignableFrom(propInfo.PropertyType) && 
                        (_property == propInfo.GetValue(_object) as ResourceBase))
                    {
                        _isFound = true;
                        return (!string.IsNullOrWhiteSpace(_trail) ? _trail + "/" : "") + propInfo.Name;
                    }
                }

                // second pass tries to find the references in any sub properties
                //
                foreach (PropertyInfo propInfo in properties)
                {
                    // A generic type that is not enumerable is searched as a single object.
                    if (propInfo.PropertyType.IsGenericType)
                    {
                        IEnumerable collection = propInfo.GetValue(_object) as IEnumerable;
                        if(collection == null)
                        {
                            object subobj = propInfo.GetValue(_object);
                            if (!_callstack.Contains(subobj))
                            {
                                _callstack.Add(subobj);
                                string newtrail = FindResource(subobj, _property, out _isFound, _callstack, (!string.IsNullOrWhiteSpace(_trail) ? _trail + "/" : "") + propInfo.Name);
                                _callstack.Remove(subobj);

                                if (_isFound)
                                {
                                    _isFound = true;
                                    return newtrail;
                                }
                            }
                        }
                        else
                        { 
                            IEnumerator enumerator = collection != null ? collection.GetEnumerator() : null;
                            int index = 0;
                            while (enumerator.MoveNext())
                            {
                                if (enumerator.Current != null)
                                {
                                    // Null items are not searched, but still advance index, so an
                                    // index here matches the item's list position.
                                    string newtrail = FindResource(enumerator.Current, _property, out _isFound, _callstack, (!string.IsNullOrWhiteSpace(_trail) ? _trail + "/" : "") + propInfo.Name + "/" + index.ToString());

                                    if (_isFound)
                                    {
                                        _isFound = true;
                                        return newtrail;
                                    }
                                }
                                index++;
                            }
                        }

                    }
                    else if (typeof(IChangeable).IsAssignableFrom(propInfo.PropertyType))
                    {
                        // don't recurse back into the parent resource
                        //
                        IChangeable changeable = propInfo.GetValue(_object) as IChangeable;
                        // Skipping the parent stops the search from climbing back up the tree.
                        if (changeable != res?.parent)
                        {
                            bool isInCallStack = _callstack.Contains(changeable);
                            if (isInCallStack)
                            {
                                // we already want through this object
                                continue;
                            }
                            _callstack.Add(changeable);
                            string newtrail = FindResource(changeable, _property, out _isFound, _callstack, (!string.IsNullOrWhiteSpace(_trail) ? _trail + "/" : "") + propInfo.Name);
                            _callstack.Remove(changeable);
                            if (_isFound)
                            {
                                _isFound = _isFound;
                                return newtrail;
                            }

                        }
                    }


                }
            }
            _isFound = false;
            return _trail;   
        }

    }
}
