/*
 * Describes where an object lives relative to a resource: an Anchor resource plus a
 * slash-separated breadcrumb path of property names, field names and list indices. The
 * constructors build this path either by walking Owner links upward from an IChangeable, or by
 * searching an anchor's properties downward for a target resource. GetObject replays every
 * breadcrumb except the last by reflection, starting at the anchor, and caches the object it
 * reaches. GetProperty, GetField and GetListIndex then read the last breadcrumb against that
 * object. Only Anchor and Breadcrumbs are serialised, so a deserialised locator rebuilds its
 * object when first asked for it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using Newtonsoft.Json;

namespace SolbeTec.ResourcesLTS22
{
    [DataContract]
    public class ResourceLocator
    {
        #region Static markers

        public const char SEPARATOR = '/';

        #endregion

        #region Variables

        [DataMember]
        [JsonConverter(typeof(ResourceLinkConverter))]
        private readonly ResourceBase Anchor;
        [DataMember]
        private readonly string       Breadcrumbs;

        /// <summary>
        /// Cached result of GetObject. It is not serialised, and it is filled either by a
        /// constructor or by the first GetObject call that finds it null.
        /// </summary>
        private object Object;

        #endregion

        #region Accessors

        public string GetAnchorName() => Anchor.name;

        /// <summary>
        /// Gets the ResourceBase that encapsulates the object the locator defines,
        /// making sure to resolve any intermediate locators.
        /// </summary>
        /// <returns></returns>
        public ResourceBase GetResource()
        {
            ResourceBase result = Anchor;
            // Climbs parents until the next parent is the project, is null, or is a container that
            // has children but no sub-resources. For example, a channel climbs to its curve and
            // keeps going upward until one of these conditions stops it.
            while (result.parent != result.project && result.parent != null)
            {
                if (result.parent is IResourceContainer container)
                {
                    if (container.ContainsChildren() && !container.ContainsSubResources())
                        break;
                }
                result = result.parent;
            }

            return result;
        }

        /// <summary>
        /// Gets the property name from the locator.
        /// </summary>
        /// <returns></returns>
        public string GetPropertyName()
        {
            // Returns the whole breadcrumb path, not only its last step.
            return Breadcrumbs;
        }
        
        /// <summary>
        /// Gets the object the locator defines.
        /// </summary>
        /// <returns></returns>
        public object GetObject()
        {
            if (Object == null)
            {
                string[] breadcrumbs = Breadcrumbs.Split(SEPARATOR);
                // The last crumb names the member on the target object, so it is dropped here. For
                // example, channels/0/colour walks channels and then 0, leaving colour for
                // GetProperty or GetField. An empty path splits into one empty element, so nothing
                // is walked and the anchor itself is returned.
                Array.Resize(ref breadcrumbs, breadcrumbs.Length - 1);
                object o = Anchor;
                Type t = o?.GetType();
                int i = 0;
                foreach (string c in breadcrumbs)
                {
                    // A numeric crumb selects the item at that position in the current enumerable;
                    // if the collection is too short, o stays on the collection itself.
                    if (int.TryParse(c, out i))
                    {
                        IEnumerator enumerator = (o as IEnumerable)?.GetEnumerator();
                        while (enumerator?.MoveNext() == true)
                        {
                            if (i == 0)
                            {
                                o = enumerator.Current;
                                break;
                            }
                            i--;
                        }
                    }
                    else
                    {
                        // Any other crumb is tried first as a public property and then as a public
                        // field; if neither exists, o is left unchanged and the walk goes on from
                        // it.
                        PropertyInfo info = t?.GetProperty(c);
                        if (info != null)
                            o = info.GetValue(o);
                        else
                        {
                            FieldInfo fieldInfo = t?.GetField(c);
                            if (fieldInfo != null)
                                o = fieldInfo.GetValue(o);
                        }
                    }
                    t = o?.GetType();
                }
                // The walk is repeated only while the cached value is null, so a non-null result
                // is reused even if the objects along the path have since changed.
                Object = o;
            }

            return Object;
        }

        public Tuple<object, PropertyInfo> GetProperty()
        {
            object o = GetObject();
            if (o == null)
                return null;

            string[] breadcrumbs = Breadcrumbs?.Split(SEPARATOR);
            // Unlike the walk in GetObject, the last crumb is looked up here as an instance
            // property that may be public or non-public.
            string last = (breadcrumbs?.Length ?? 0) == 0 ? "" : breadcrumbs[breadcrumbs.Length - 1];
            if (!string.IsNullOrWhiteSpace(last))
            {
                PropertyInfo info = o.GetType().GetProperty(last, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                if (info == null)
                    return null;

                return new Tuple<object, PropertyInfo>(o, info);
            }

            return null;
        }

        public Tuple<object, FieldInfo> GetField()
        {
            object o = GetObject();
            if (o == null)
                return null;

            string[] breadcrumbs = Breadcrumbs?.Split(SEPARATOR);
            string last = (breadcrumbs?.Length ?? 0) == 0 ? "" : breadcrumbs[breadcrumbs.Length - 1];
            if (!string.IsNullOrWhiteSpace(last))
            {
                // Uses the same last-crumb rule as GetProperty, but looks for an instance field
                // that may be public or non-public.
                FieldInfo info = o.GetType().GetField(last, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                if (info == null)
                    return null;

                return new Tuple<object, FieldInfo>(o, info);
            }

            return null;
        }

        /// <summary>
        /// Given that the locator is within a list, returns the list and index of the item
        /// inside the list.
        /// </summary>
        /// <returns></returns>
        public Tuple<IList, int> GetListIndex()
        {
            // Applies only when the walked object is a list and the last crumb parses as an
            // integer. For example, channels/2 gives the channels list and index 2; the index is
            // not checked against the list's length.
            IList o = GetObject() as IList;
            if (o == null)
                return null;

            string[] breadcrumbs = Breadcrumbs?.Split(SEPARATOR);
            string last = (breadcrumbs?.Length ?? 0) == 0 ? "" : breadcrumbs[breadcrumbs.Length - 1];
            if (!string.IsNullOrWhiteSpace(last))
            {
                int i = 0;
                if (int.TryParse(last, out i))
                    return new Tuple<IList, int>(o, i);
            }

            return null;
        }

        #endregion

        #region Constructor

        [JsonConstructor]
        private ResourceLocator()
        {
        }

        public ResourceLocator(IChangeable _object, string _property = "", bool _anchorObject = true)
        {
            // When the object is itself a resource, it becomes the anchor and _property is the
            // whole path. With _anchorObject false, nothing is cached, so GetObject walks from the
            // anchor instead.
            Anchor = _object as ResourceBase;
            if (Anchor != null)
            {
                Breadcrumbs = _property;
                Object = _anchorObject ? _object : null;
            }
            else
            {
                // Otherwise the code climbs Owner links, adding a crumb at the front for each
                // level, until a resource ancestor exposes the current object through one of its
                // public properties. If no ancestor matches, Breadcrumbs stays as _property, and
                // Anchor holds the last ancestor cast to ResourceBase, which may be null.
                IChangeable parent = _object?.Owner;
                Object = _object;
                object current = _object;
                Breadcrumbs = _property;
                string key = _property;
                while (parent != null)
                {
                    Anchor = parent as ResourceBase;
                    if (Anchor != null)
                    {
                        foreach (PropertyInfo pInfo in parent.GetType().GetProperties())
                        {
                            // Compares by reference; the name of the first matching property
                            // becomes the leading crumb, and the locator is complete.
                            if (pInfo.GetValue(parent) == current)
                            {
                                key = pInfo.Name + (!string.IsNullOrWhiteSpace(key) ? "/" + key : "");
                                Breadcrumbs = key;
                                return;
                            }
                        }
                    }

                    // A level that is not a resource, or a resource that did not match, adds a
                    // crumb: the current object's index when the owner is enumerable, or else the
                    // owner's type name. For example, an item at index 3 of a list that is not
                    // itself a resource, held in a property named points, with _property x, gives
                    // points/3/x.
                    if (parent is IEnumerable)
                    {
                        IEnumerator i = (parent as IEnumerable).GetEnumerator();
                        int enumIndex = 0;
                        while (i.MoveNext())
                        {
                            if (current == i.Current)
                            {
                                key = enumIndex.ToString() + (!string.IsNullOrWhiteSpace(key) ? "/" + key : "");
                                break;
                            }
                            enumIndex++;
                        }
                    }
                    else
                        key = parent.GetType().Name + (!string.IsNullOrWhiteSpace(key) ? "/" + key : "");

                    current = parent;
                    parent = parent.Owner;
                }
            }
        }

        public ResourceLocator(IChangeable _object, ResourceBase _property)
        {
            // Anchors at the nearest ancestor whose parent is null, a folder or the project, then
            // searches downward from there for _property. Whether the search succeeded is ignored,
            // so an unfound resource leaves an empty path.
            Anchor = FindAnchor(_object as ResourceBase);
            Object = _object;
            bool isFound = false;
            Breadcrumbs = FindResource(Anchor, _property, out isFound, new List<object>() { Anchor });
        }

        #endregion

        #region Operations

        private ResourceBase FindAnchor(ResourceBase _object)
        {
            // Recurses up through parents. For example, a channel in a curve whose parent is a
            // folder anchors at the curve.
            if (_object?.parent == null)
                return _object;

            if (_object?.parent is GMFolder || _object?.parent is GMProject)
                return _object;

            return FindAnchor(_object?.parent);
        }
        
        /// <summary>
        /// Depth-first search through public properties. It first looks for a property that holds
        /// _property by reference, then descends into generic-typed and IChangeable properties,
        /// appending each step to _trail. _callstack holds the objects on the current path so that
        /// cycles are not followed again; items reached through collections are not added to it.
        /// </summary>
        private string FindResource(object _object, ResourceBase _property, out bool _isFound, List<object> _callstack, string _trail = "")
        {
            PropertyInfo[] properties = _object?.GetType().GetProperties();
            ResourceBase rb = _object as ResourceBase;

            if (properties != null)
            {
                // Look for exact matches first.
                foreach (PropertyInfo pInfo in properties)
                {
                    if (typeof(ResourceBase).IsAssignableFrom(pInfo.PropertyType) && _property == pInfo.GetValue(_object) as ResourceBase)
                    {
                        _isFound = true;
                        return (!string.IsNullOrWhiteSpace(_trail) ? _trail + "/" : "") + pInfo.Name;
                    }
                }

                // Otherwise, look for any IChangeables.
                foreach (PropertyInfo pInfo in properties)
                {
                    // A generic-typed property whose value is not enumerable, including a null
                    // value, is searched as a single object.
                    if (pInfo.PropertyType.IsGenericType)
                    {
                        IEnumerable enumerable = pInfo.GetValue(_object) as IEnumerable;
                        if (enumerable == null)
                        {
                            bool found;
                            object obj = pInfo.GetValue(_object);
                            if (!_callstack.Contains(obj))
                            {
                                _callstack.Add(obj);
                                string result = FindResource(obj, _property, out found, _callstack, (!string.IsNullOrWhiteSpace(_trail) ? _trail + "/" : "") + pInfo.Name);
                                _callstack.Remove(obj);
                                if (found)
                                {
                                    _isFound = found;
                                    return result;
                                }
                            }
                            continue;
                        }

                        IEnumerator i = enumerable?.GetEnumerator();
                        int enumIndex = 0;
                        while (i?.MoveNext() == true)
                        {
                            // Null items are not searched, but the index still advances, so it
                            // matches the list position.
                            if (i.Current != null)
                            {
                                bool isEnumFound;
                                // Each item's index joins the trail. For example, a match on a
                                // property of the third channel, starting from an empty trail,
                                // returns channels/2/ followed by that property's name.
                                string enumResult = FindResource(i.Current, _property, out isEnumFound, _callstack, (!string.IsNullOrWhiteSpace(_trail) ? _trail + "/" : "") + pInfo.Name + "/" + enumIndex);
                                if (isEnumFound)
                                {
                                    _isFound = isEnumFound;
                                    return enumResult;
                                }
                            }
                            enumIndex++;
                        }
                    }
                    else if (typeof(IChangeable).IsAssignableFrom(pInfo.PropertyType))
                    {
                        bool found;
                        IChangeable innerIChangeable = pInfo.GetValue(_object) as IChangeable;
                        // The resource's own parent is skipped, so the search does not climb back
                        // out of the resource it is inside.
                        if (innerIChangeable != rb?.parent && !_callstack.Contains(innerIChangeable))
                        {
                            _callstack.Add(innerIChangeable);
                            string result = FindResource(innerIChangeable, _property, out found, _callstack, (!string.IsNullOrWhiteSpace(_trail) ? _trail + "/" : "") + pInfo.Name);
                            _callstack.Remove(innerIChangeable);
                            if (found)
                            {
                                _isFound = found;
                                return result;
                            }
                        }
                    }
                }
            }
            // On failure the trail comes back unchanged with _isFound false; at the top-level call
            // that trail is the empty string.
            _isFound = false;
            return _trail;
        }

        #endregion
    }
}
