/*
 * Holds data that a DataContract deserializer could not map onto known members, through the
 * IExtensibleDataObject round-trip, and lets model code query that data and reinterpret it.
 * ExtensionDataObject exposes no public member list, so every lookup reads its non-public
 * "Members" property and each member's "Name" and "Value" by reflection. ParseExtensionData
 * rebuilds the stored tree as a JSON string by hand. MembersToJSON writes objects, ItemsToJSON
 * writes collections, WriteValue writes leaf values and EmitTypeHint adds "__type" hints, and the
 * finished string is read back by DataContractJsonSerializer as the requested type. The whole path
 * depends on those non-public property names existing on the runtime's types.
 */
using System;
using System.IO;
using System.Collections;
using System.Globalization;
using System.Reflection;
using System.Text;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;
using Newtonsoft.Json;

namespace SolbeTec.MVC
{
    /// <summary>
    /// Class for store model-specific extended data
    /// </summary>
    [DataContract]
    public class MVCExtensionData : IExtensibleDataObject
    {
        /// <summary>
        /// Variable for storing extended data
        /// </summary>
        public ExtensionDataObject extensionDataObject_value;

        /// <summary>
        /// Implementation of IExtensibleDataObject.ExtensionData getter/setter
        /// </summary>
        public ExtensionDataObject ExtensionData
        {
            get
            {
                return extensionDataObject_value;

            }
            set
            {
                extensionDataObject_value = value;
            }
        }


        /// <summary>
        /// Check if extension data available
        /// </summary>
        /// <returns>True if any extension data available</returns>
        internal bool HasExtensionData()
        {
            // Null means no unknown members were captured, or the property was never set.
            if (ExtensionData == null)
            {
                return false;
            }

            // If the "Members" property is missing, GetProperty returns null and GetValue throws
            // NullReferenceException, which is caught here so the answer becomes false; other
            // exception types, such as a failed IList cast, still propagate.
            try
            {
                //Get the MemberList from the dataContractObject via reflection.
                IList memberList = (IList)typeof(ExtensionDataObject).GetProperty("Members", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Public).GetValue(ExtensionData, null);
                // An existing but empty member list counts as no extension data.
                if (memberList != null && memberList.Count != 0)
                {
                    return true;
                }
            }
            catch (NullReferenceException) { }
            catch (ArgumentException) { }

            return false;
        }

        /// <summary>
        /// Check if specific extension data available
        /// </summary>
        /// <param name="_propertyName">Name of property to search for in extended data</param>
        /// <returns>True if the extended data available with given property name</returns>
        internal bool HasExtensionData(string _propertyName)
        {
            if (ExtensionData == null)
            {
                return false;
            }

            // Stays false unless a name matches; the loop keeps scanning after a match, but
            // nothing resets retVal, so the result is the same.
            bool retVal = false;
            try
            {
                //Get the MemberList from the dataContractObject via reflection.
                IList memberList = (IList)typeof(ExtensionDataObject).GetProperty("Members", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Public).GetValue(ExtensionData, null);
                if (memberList != null)
                {
                    //Get the KeyValuePair<string, DataMember> from the member list via reflection.
                    foreach (Object member in memberList)
                    {
                        // Uses C# string equality, which is ordinal and case-sensitive, so "Width"
                        // does not match "width".
                        if ((string)member.GetType().GetProperty("Name", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Public).GetValue(member, null) == _propertyName)
                        {
                            //Set tag and break searching
                            retVal = true;
                        }
                    }
                }
            }
            catch (NullReferenceException) { }
            catch (ArgumentException) { }

            return retVal;
        }

        /// <summary>
        /// Function for converting extended data into JSON formatted object
        /// </summary>
        /// <param name="_destType">Type of object to convert extended data into</param>
        /// <param name="_sourceType">Type of object extended data came from</param>
        internal object ParseExtensionData(Type _destType, Type _sourceType)
        {
            // Unlike HasExtensionData, this path has no null guard: a null ExtensionData throws
            // inside ExtensionDataToJSON, so call it only when data is present.
            string json_string = ExtensionDataToJSON(ExtensionData);
            // The serializer targets _destType, and any "__type" hints written by EmitTypeHint let
            // it choose concrete types for nested objects.
            DataContractJsonSerializer jsonSerializer = new DataContractJsonSerializer(_destType);
            MemoryStream memoryStream = new MemoryStream(Encoding.UTF8.GetBytes(json_string));
            object obj = jsonSerializer.ReadObject(memoryStream);
            memoryStream.Close();
            return obj;
        }

        private static string ExtensionDataToJSON(ExtensionDataObject _dataObject)
        {
            // The root call passes no element, so the top-level object gets no type hint and its
            // type comes only from _destType.
            return MembersToJSON((IList)_dataObject.GetType().GetProperty("Members", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Public).GetValue(_dataObject, null));
        }

        // Converts anything that (may) have a "value" property, including primitive types
        private static string WriteValue(object _val)
        {
            // Leaf formatting: strings go through JsonConvert.ToString, so a string holding a"b
            // becomes the quoted, escaped literal "a\"b".
            if (_val == null)
            {
                return "null";
            }
            if (_val is string)
            {
                return JsonConvert.ToString(_val);
            }
            if (_val is bool)
            {
                // Written by hand because bool.ToString gives "True", which is not valid JSON.
                return string.Format("{0}", (bool)_val ? "true" : "false");
            }
            // A bare object with no ToString override is written as an empty JSON string.
            if (_val.ToString() == "System.Object")
            {
                return "\"\"";
            }
            // Other values such as numbers are written with their default ToString, using the
            // invariant culture.
            return string.Format(CultureInfo.InvariantCulture, "{0}", _val);
        }

        /// <summary>
        /// Builds one JSON object from a member collection. Each member's Value is a node: if the
        /// node has its own non-null Value it is a leaf, otherwise its Items list and then its
        /// Members collection are written, recursing as needed. _element is the node that owns
        /// these members and supplies the type hint.
        /// </summary>
        private static string MembersToJSON(ICollection _members, object _element = null)
        {
            string json_string = "{";
            json_string += EmitTypeHint(_element);
            // c counts members written so far; with 3 members, commas follow only the first and
            // second, which is why _members must be an ICollection with a Count.
            int c = 0;
            foreach (Object member in _members)
            {
                string key = (string)member.GetType().GetProperty("Name", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Public).GetValue(member, null);

                json_string += string.Format("\"{0}\":", key);

                // Objects wrap things in a "DataMember" class which has a "value", "items" and "members" property
                object value = member.GetType().GetProperty("Value", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Public).GetValue(member, null);

                // A member without a node is written as JSON null.
                if (value != null)
                {
                    object subvalue = value.GetType().GetProperty("Value", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Public).GetValue(value, null);
                    if (subvalue != null)
                    {
                        json_string += WriteValue(subvalue);
                    }
                    else
                    {
                        // Items
                        PropertyInfo items_prop = value.GetType().GetProperty("Items", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Public);
                        if (items_prop != null)
                        {
                            IList items = items_prop.GetValue(value) as IList;
                            json_string += ItemsToJSON(items);
                        }

                        // Members
                        PropertyInfo members_prop = value.GetType().GetProperty("Members", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Public);
                        if (members_prop != null)
                        {
                            object mems = members_prop.GetValue(value);
                            if (mems != null)
                            {
                                // The owning node is passed along so the nested object can carry
                                // its own "__type" hint.
                                json_string += MembersToJSON(mems as ICollection, value);
                            }
                            else
                            {
                                json_string += "null";
                            }
                        }
                    }
                }
                else
                {
                    json_string += "null";
                }
                if (c++ < _members.Count - 1)
                {
                    json_string += ",";
                }
            }
            json_string += "}";
            return json_string;
        }

        /// <summary>
        /// Returns an empty string unless the node exposes both a non-null DataContractName and a
        /// non-null DataContractNamespace.
        /// </summary>
        private static string EmitTypeHint(object _element)
        {
            string type_hint = "";
            if (_element != null)
            {
                PropertyInfo type_name_prop = _element.GetType().GetProperty("DataContractName", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Public);
                PropertyInfo type_namespace_prop = _element.GetType().GetProperty("DataContractNamespace", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Public);
                if (type_name_prop != null && type_namespace_prop != null)
                {
                    var type_name = type_name_prop.GetValue(_element);
                    var type_namespace = type_namespace_prop.GetValue(_element);
                    if (type_name != null && type_namespace != null)
                    {
                        // Keeps only the part after the last slash of the namespace, so
                        // "ns/Foo.Bar" becomes "Foo.Bar" in the "Name:#Foo.Bar" form that the JSON
                        // serializer reads.
                        type_namespace = Path.GetFileName(type_namespace.ToString());
                        // The trailing comma assumes member pairs follow in the same object.
                        type_hint += "\"__type\": \"" + type_name + ":#" + type_namespace + "\",";
                    }
                }
            }
            return type_hint;
        }

        /// <summary>
        /// Builds a JSON array; a null list gives "[]". For each item, a non-null Value is written
        /// as a leaf; otherwise its Members and then its nested Items are written, recursing
        /// through MembersToJSON and ItemsToJSON.
        /// </summary>
        private static string ItemsToJSON(IList _items)
        {
            string json_string = "[";

            if (_items != null)
            {
                for (int i = 0; i < _items.Count; i++)
                {
                    object item = _items[i];
                    object value = item.GetType().GetProperty("Value", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Public).GetValue(item, null);
                    if (value != null)
                    {
                        // Value
                        json_string += WriteValue(value);
                    }
                    else
                    {
                        // Members
                        PropertyInfo members_prop = item.GetType().GetProperty("Members", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Public);
                        if (members_prop != null)
                        {
                            object mems = members_prop.GetValue(item);
                            if (mems != null)
                            {
                                json_string += MembersToJSON(mems as ICollection, item);
                            }
                            else
                            {
                                json_string += "null";
                            }
                        }

                        // Items
                        PropertyInfo items_prop = item.GetType().GetProperty("Items", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Public);
                        if (items_prop != null)
                        {
                            object nested_items = items_prop.GetValue(item);
                            if (nested_items != null)
                            {
                                json_string += ItemsToJSON(nested_items as IList);
                            }
                            else
                            {
                                json_string += "null";
                            }
                        }
                    }

                    // Commas go between elements by index, so there is none after the last item.
                    if (i < _items.Count - 1)
                    {
                        json_string += ",";
                    }
                }
            }

            json_string += "]";
            return json_string;
        }
    }
}
