using System;
using System.Collections;
using System.Collections.Generic;
using System.Dynamic;
using System.Reflection;
using System.Runtime.Serialization;

using Newtonsoft.Json;

namespace SolbeTec.ResourcesNOV23
{
    /// <summary>
    /// Finds a value inside a resource by an anchor resource plus a slash-separated path of member
    /// names and list indices, such as "views/16/x". Only the anchor and the path are serialised;
    /// the resolved object is rebuilt on demand.
    /// </summary>
    [DataContract]
    public class ResourceLocator
    {
        public const char SEPARATOR   = '/';
        [DataMember]
        [JsonConverter( typeof( ResourceLinkConverter ) )]
        readonly ResourceBase Anchor;
        [DataMember]
        readonly string Breadcrumbs;

        /// <summary>
        /// Cache for the object that owns the last path element. It is filled lazily by GetObject
        /// and never serialised.
        /// </summary>
        object Object;

        public string GetAnchorName()
        {
            return Anchor.name;
        }

        internal ResourceBase GetAnchor()
        {
            return Anchor;
        }

        /// <summary>
        /// Walks up from the anchor until the parent is the project or null. It stops early below a
        /// container whose children are not sub resources, so the result is the owning resource
        /// rather than the folder.
        /// </summary>
        public ResourceBase GetResource()
        {
            // we go up the tree while we don't have any children
            ResourceBase LastOne = Anchor;
            while(	LastOne.parent != LastOne.project &&
                    LastOne.parent != null )
            {
                IResourceContainer c = LastOne.parent as IResourceContainer;
                if(	c != null &&  
                    c.ContainsChildren() &&
                    !c.ContainsSubResources())
                {
                    break;
                }
                LastOne = LastOne.parent;
            }
            return LastOne;
        }

        public string GetPropertyName()
        {
            return Breadcrumbs;
        }

        public object GetObject()
        {
            // The result is cached: once resolved, later changes to the path's members are not
            // picked up.
            if(Object == null)
            {
                string[] path = Breadcrumbs.Split( SEPARATOR );
                // The last segment names the member itself and is read by GetProperty, GetField or
                // GetListIndex, so only the segments before it are walked. For "views/16/x" the
                // walk covers "views" and "16" and stops at the object that holds x.
                Array.Resize( ref path, path.Length-1 ); // remove the last element (we need it to GetField or GetProperty
                object LastOne = Anchor;
                Type T =LastOne.GetType();

                int foo=0;
                foreach(string propname in path)
                {
                    // Numeric segments are positions in an enumeration. For "16" the enumerator is
                    // advanced past 16 items and the 17th is taken; if the list is shorter, the
                    // current object stays unchanged.
                    if(LastOne is IEnumerable && int.TryParse(propname, out foo))
                    {
                        IEnumerator Enumerator = (LastOne as IEnumerable).GetEnumerator();
                        while(Enumerator.MoveNext()) 
                        {
                            if(foo==0 )
                            {
                                LastOne=Enumerator.Current;
                                break;
                            }
                            else
                                foo--;
                        }
                    }
                    else
                    {
                        // Public members only. A name that matches neither a property nor a field
                        // leaves the current object unchanged and moves on to the next segment.
                        PropertyInfo P = T.GetProperty(propname);
                        if(P != null)
                        {
                            LastOne = P.GetValue(LastOne);
                        }
                        else
                        {
                            FieldInfo F = T.GetField(propname);
                            if(F != null)
                            {
                                LastOne = F.GetValue(LastOne);
                            }
                        }
                    }

                    // The type is re-read after each step, so later segments resolve against the
                    // runtime type and not the declared one. A null member value throws here.
                    T = LastOne.GetType();
                }
                Object = LastOne;
            }

            return Object;
        }

        public string GetPropName()
        {
            // With no separator the whole path is the name; a null path gives "".
            string[] path = Breadcrumbs?.Split(SEPARATOR);

            if (path == null || path.Length == 0)
            {
                return "";
            }

            return path[path.Length - 1];
        }


        public Tuple<object, PropertyInfo> GetProperty()
        {
            object obj = GetObject();
            if(obj == null)
                return null;

            string[] path = Breadcrumbs?.Split(SEPARATOR);
            string name = (path != null && path.Length> 0) ? path[path.Length - 1] : "";

            if (string.IsNullOrWhiteSpace(name) == false)
            {
                // Non-public properties are matched here, unlike the walk in GetObject, which sees
                // public members only.
                PropertyInfo pInfo = obj.GetType().GetProperty(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                if (pInfo == null)
                    return null;

                return Tuple.Create(obj, pInfo);
            }

            return null;
        }

        public Tuple<object, FieldInfo> GetField()
        {
            object obj = GetObject();
            if (obj == null)
                return null;

            string[] path = Breadcrumbs?.Split(SEPARATOR);
            string name = (path != null && path.Length > 0) ? path[path.Length - 1] : "";

            if (string.IsNullOrWhiteSpace(name) == false)
            {
                FieldInfo fInfo = obj.GetType().GetField(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                if (fInfo == null)
                    return null;

                return Tuple.Create(obj, fInfo);
            }
            return null;
        }

        public Tuple<IList, int> GetListIndex()
        {
            IList list = GetObject() as IList;
            if (list == null)
                return null;

            string[] path = Breadcrumbs?.Split(SEPARATOR);
            string name = (path != null && path.Length > 0) ? path[path.Length - 1] : "";

            if (string.IsNullOrWhiteSpace(name) == false)
            {
                int i = 0;
                // Only a numeric last segment gives a list index. The index is not checked against
                // the list's count.
                if (int.TryParse(name, out i) == true)
                {
                    return Tuple.Create(list, i);
                }
            }

            return null;

        }

        [JsonConstructor]
        ResourceLocator() {}

        /// <summary>
        /// This constructor creates a resource locator for an IChangeable, the Anchor is the
        /// owning resource (or the provided resource if it is one) Property is the name of the 
        /// path to the details.eg  views/16/x or childoptions With 'x' begin a public Property of 'view' 
        /// and 'childoptions' as a direct field member
        /// </summary>
        /// <param name="_object"></param>
        /// <param name="_property"></param>
        public ResourceLocator(IChangeable _object, string _property = "", bool _anchorObject = true)
        {
            // The path consists of the resource name followed by the property path with the
            // amount of items in a list identified by a number.

            // first see if this is a resource
            Anchor = _object as ResourceBase;
            // A resource anchors itself. The path is kept as given, and the object is cached only
            // when asked for.
            if (Anchor != null)
            {
                Breadcrumbs = _property;
                Object = _anchorObject ? _object : null;
                return;
            }
            // Now we need to find the anchor for the custom object and track back the
            // property so that it can be 'found again'.
            IChangeable Parent = _object?.Owner;
            Object = _object;
            object Child = _object;
            Breadcrumbs = _property;

            string tmp = _property;

            // Climbs through the owners, prefixing a segment for each level, until it reaches a
            // resource that exposes the current object as a property. If no owner is a resource,
            // Anchor ends up null.
            while (Parent != null)
            {
                // first check if Parent is a resource
                Anchor = Parent as ResourceBase;
                if (Anchor != null)
                {
                    // it's a resource, can we find this?
                    // loop over the resource members to find a property we currently have
                    foreach (var prop in Parent.GetType().GetProperties())
                    {
                        // Matching is by reference, so a value-type property or an object held
                        // only through a copy is never found.
                        if (prop.GetValue(Parent) == Child)
                        {
                            // Only here is the built path stored. If the climb ends without a
                            // match, Breadcrumbs keeps the original property path.
                            tmp = prop.Name + ((string.IsNullOrWhiteSpace(tmp) == false) ? "/" + tmp : "");
                            Breadcrumbs = tmp;
                            // we're done!
                            return;
                        }
                    }

                }

                // A list contributes the item's position. Position is found by reference equality,
                // and when the item is missing no segment is added.
                if (Parent is System.Collections.IEnumerable)
                {
                    // it's a list of something so let's see if we can find this (will only work with a ResourceList)
                    // We can't find things in a List as there is no reference
                    IEnumerator Enumerator = ((Parent as IEnumerable).GetEnumerator());
                    int i = 0;
                    while (Enumerator.MoveNext())
                    {
                        if (Child == Enumerator.Current)
                        {
                            tmp = i.ToString() + ((string.IsNullOrWhiteSpace(tmp) == false) ? "/" + tmp : "");
                            break;
                        }
                        else
                            i++;
                    }
                }
                else
                {
                    // A plain owner adds its type name as a segment, and GetObject later looks
                    // that segment up as a member name.
                    tmp = Parent.GetType().Name + ((string.IsNullOrWhiteSpace(tmp) == false) ? "/" + tmp : "");
                }
                Child = Parent;
                Parent = Parent.Owner;
            }
        }

        // this is used to locate a resource referenced in another resource
        public ResourceLocator(IChangeable _object, ResourceBase _property)
        {
            Anchor = FindAnchor(_object as ResourceBase);
            Object = _object;
            bool isfound=false;

            // The anchor itself is seeded in the visited list so the search cannot loop back into
            // it.
            Breadcrumbs = FindResource(Anchor, _property, out isfound, new List<Object> { Anchor } );
        }

        /// <summary>
        /// Climbs to the nearest ancestor that sits directly in a folder or the project, or to the
        /// root when there is no parent.
        /// </summary>
        ResourceBase FindAnchor(ResourceBase _object )
        {
            if(_object?.parent == null)
            {
                return _object;
            }
            else if(_object?.parent is GMFolder || _object?.parent is GMProject)
            {
                return _object;
            }
            else
            {
                return FindAnchor(_object?.parent);
            }
        }



        /// <summary>
        /// Depth-first search for the first property path from _object that ends at _property.
        /// Direct resource-typed properties are tried before any descent, so a shallow reference
        /// wins over a deeper one. When nothing matches, it returns the incoming trail with
        /// _isFound false.
        /// </summary>
        string FindResource(Object _object, ResourceBase _property, out bool _isFound, List<Object> _callstack, string _trail = "")
        {
            System.Reflection.PropertyInfo[] properties = _object?.GetType().GetProperties();
            ResourceBase res = _object as ResourceBase;
            if (properties != null)
            {
                // first we try a direct search for a property, for a resource this is fairly trivial
                // these will be references to other resources, no sub resources here
                foreach (System.Reflection.PropertyInfo propInfo in properties)
                {
                    // skip unless we have a resource
                    if (typeof(ResourceBase).IsAssignableFrom(propInfo.PropertyType) == false)
                        continue;

                    ResourceBase resRef = propInfo.GetValue(_object) as ResourceBase;
                    if (_property == resRef)
                    {
                        // IT'S A MATCH!!! 
                        _isFound = true;
                        return ((!string.IsNullOrWhiteSpace(_trail)) ? _trail + "/" : "") + propInfo.Name;
                    }
                }

                // Compound items are a little trickier, we have to go looking in any objects that are compound that are more complext than in a map
                foreach (System.Reflection.PropertyInfo propInfo in properties)
                {
                    string res2;
                    bool isfound;
                    // Enumerable generic properties are searched item by item, with each item's
                    // position added to the path. Items are not checked against the visited list,
                    // and null items are skipped without taking a position.
                    if (propInfo.PropertyType.IsGenericType == true)
                    {
                        IEnumerable lst = propInfo.GetValue(_object) as IEnumerable;
                        if (lst != null)
                        {
                            // we're a list so search the list deeper
                            int i = 0;
                            foreach (object obj in lst)
                            {
                                if (obj == null)
                                {
                                    i++;
                                    continue;
                                }

                                res2 = FindResource(obj, _property, out isfound, _callstack, (!string.IsNullOrWhiteSpace(_trail) ? _trail + "/" : "") + propInfo.Name + "/" + i.ToString());
                                if (isfound == true)
                                {
                                    _isFound = isfound;
                                    return res2;
                                }

                                i++;
                            }
                        }
                        else
                        {
                            object so = propInfo.GetValue(_object);
                            // The visited list guards against reference cycles. Entries are
                            // removed on the way back, so the same object can still be reached
                            // along another branch.
                            if (_callstack.Contains(so) == false)
                            {
                                // we're possibly a generic type
                                _callstack.Add(so);
                                res2 = FindResource(so, _property, out isfound, _callstack, (!string.IsNullOrWhiteSpace(_trail) ? _trail + "/" : "") + propInfo.Name);
                                _callstack.Remove(so);
                                if (isfound == true)
                                {
                                    _isFound = isfound;
                                    return res2;
                                }
                            }
                        }
                    }
                    else
                    {
                        // this may get a bit scary, identify if we have a predefined type we can search within
                        if (typeof(IChangeable).IsAssignableFrom(propInfo.PropertyType) == true)
                        {
                            IChangeable c = propInfo.GetValue(_object) as IChangeable;
                            // The owning resource's parent is skipped so that the search never
                            // climbs back up the tree.
                            if (c != res?.parent && _callstack.Contains(c) == false)
                            {
                                _callstack.Add(c);
                                res2 = FindResource(c, _property, out isfound, _callstack, (!string.IsNullOrWhiteSpace(_trail) ? _trail + "/" : "") + propInfo.Name);
                                _callstack.Remove(c);
                                if (isfound == true)
                                {
                                    _isFound = isfound;
                                    return res2;
                                }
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
