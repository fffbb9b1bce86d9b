using System;
using System.IO;
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Linq;
using System.Diagnostics;
using System.Runtime.Serialization;
using System.Security.Cryptography;

// ConverterBase, ProjectConverter and ResourceLinkTarget, which ResourcesVERS0 lacks, taken from ResourcesLTS22/JSONConverter.cs.
namespace SolbeTec.Resources
{
    using static GMProject;

    /// <summary>
    /// Base converter for reading IJSONSerialise objects, upgrading them to the current version where needed
    /// </summary>
    public class ConverterBase : JsonConverter
    {
        public override bool CanRead => true;

        public override bool CanWrite => false;

        /// <summary>
        /// This converter is read only. CanWrite is false, so writing falls back to default
        /// serialisation and WriteJson is never reached.
        /// </summary>
        public override bool CanConvert(Type o) => typeof(IJSONSerialise).IsAssignableFrom(o);

        public override void WriteJson(JsonWriter _writer, object _value, JsonSerializer _serializer)
        {
            throw new NotSupportedException();
        }

        public SerialiseMetaData GetTypeMetaDataFromObject(JObject _object)
        {
            if (!_object.ContainsKey("resourceType"))
            {
                return null;
            }
            return SerialiseInfo.GetMetaData(_object["resourceType"].Value<string>());
        }

        public SerialiseVersion GetVersionFromObject(JObject _object)
        {
            if (!_object.ContainsKey("resourceVersion"))
            {
                return null;
            }
            return SerialiseVersion.Parse(_object["resourceVersion"].Value<string>()) ;
        }

        // Get a fully upgraded copy of the json, then populate the new object with the upgraded json.
        public IJSONSerialise UpgradeObject(IJSONSerialise _instance, JObject _object, JsonSerializer _serializer)
        {
            // Upgrade works on JSON text, so the JObject is written out with the default settings
            // and the upgraded text is populated into the same instance.
            string upgraded = _instance.Upgrade(JsonConvert.SerializeObject(_object, JSONSerialiseInfo.DefaultSettings));
            StreamingContext oldContext = _serializer.Context;
            _serializer.Context = new StreamingContext(StreamingContextStates.Other, _instance);

            TextReader reader = new StringReader(upgraded);
            _serializer.Populate(reader, _instance);
            reader.Dispose();

            _serializer.Context = oldContext;

            return _instance;
        }

        // Create an instance appropriate to this object, first trying the resource type, then checking the current type metadata 
        // (for enough things that happen to not have resource type i'm keeping this in)
        public virtual IJSONSerialise CreateObject(JObject _object, Type _objectType, object _existing, JsonSerializer _serializer)
        {
            if (_existing == null)
            {
                SerialiseMetaData typemeta = GetTypeMetaDataFromObject(_object);
                // Sometimes there are things which HAVE a resource type, but it's not in our directory (e.g. old converters, moved resource types etc.)
                if (typemeta == null)
                {
                    string typeName = "NO TYPENAME STAMP DETECTED";
                    if (_object.ContainsKey("resourceType"))
                    {
                        typeName = _object["resourceType"].Value<string>();
                    }
                    // With no metadata, the declared property type is used to create the object.
                    Console.WriteLine("Cannot find metadata for object of type: " + typeName + " going to assume it's " + _objectType.Name);

                    // Create an instance from it's reflected type. Needed if there is no resource version but the resource type is (as with font & room)
                    try
                    {
                        _existing = ResourceActivator.CreateInstance(_objectType);
                    }
                    catch (Exception Ex)
                    {
                        Console.WriteLine("Exception creating instance of: " + typeName + " - " + Ex.Message);
                        _existing = null;
                    }
                    // Bad, couldn't find anything to populate from, means we dont live in the directory!
                    if (_existing == null)
                    {
                        Console.WriteLine("Unrecognised Resource Type: " + typeName + ", Using Dummy Resource instead.");
                        _existing = new DummyResource();
                        _serializer.Populate(_object.CreateReader(), _existing);
                        // Store the original type, since it's been junked!
                        (_existing as DummyResource).originalType = typeName;
                        return _existing as IJSONSerialise;
                    }
                }
                else
                {
                    string elementTypeList = "";
                    if (_object.ContainsKey("elementType"))
                    {
                        elementTypeList = _object["elementType"].Value<string>();
                    }
                    if (!String.IsNullOrWhiteSpace(elementTypeList))
                    {
                        string[] myarrayElementTypes = elementTypeList.Split(new string[] { "," }, StringSplitOptions.RemoveEmptyEntries);
                        List<Type> typeListStart = new List<Type>();
                        foreach (string element in myarrayElementTypes)
                        {
                            // Each element name is tried as a System type first (for example
                            // "Int32" becomes System.Int32), then as a registered resource type,
                            // then as a type in this namespace. Any name that resolves to none of
                            // these makes the whole object come back as null.
                            Type t = Type.GetType("System." + element);
                            if (null == t)
                            {
                                t = SerialiseInfo.GetMetaData(element)?.type;
                            }
                            if (null == t)
                            {
                                t = Type.GetType("SolbeTec.Resources." + element);
                                if (null == t)
                                {
                                    MessageIO.ShowError("Cannot find Undo Command Element type: " + element);
                                    return null;
                                }
                            }
                            typeListStart.Add(t);
                        }
                        Type baseType = typemeta.type;
                        List<Type> typeListEnd = new List<Type>();
                        if (typeListStart.Any())
                        {
                            for (int index = 0; index < typeListStart.Count; index++)
                            {
                                Type t = typeListStart[index];
                                // Gnarly needs to process this loop so we can have recursive Generic Types (if we dont we get wrong number of types requested for nested generic)
                                if (t.IsGenericType)
                                {
                                    Type tt = typeListStart[index];
                                    List<Type> innerList = new List<Type>();
                                    index++;
                                    // The element list is flat: a generic entry is followed by as
                                    // many entries as it has type parameters, and those entries
                                    // become its arguments. For example, a one-parameter generic
                                    // followed by Int32 becomes that generic closed over Int32,
                                    // and the loop ends after consuming both entries.
                                    for (int iIndex = index, iMaxIndex = index + tt.GetGenericArguments().Length; iIndex < iMaxIndex; ++iIndex)
                                    {
                                        innerList.Add(typeListStart[iIndex]);
                                        index++;
                                    }
                                    // Step back one so the outer loop increment lands on the next entry.
                                    index--;
                                    typeListEnd.Add(tt.MakeGenericType(innerList.ToArray()));
                                }
                                else
                                {
                                    typeListEnd.Add(typeListStart[index]);
                                }
                            }
                            // typemeta.type must be an open generic definition with exactly one
                            // type parameter per entry in typeListEnd, otherwise MakeGenericType
                            // throws.
                            baseType = typemeta.type.MakeGenericType(typeListEnd.ToArray());
                        }
                        _existing = ResourceActivator.CreateInstance(baseType);
                    }
                    else
                    {
                        // When the metadata names another converter, creation goes to it so that
                        // converter's CreateObject override applies; _existing is still null here.
                        if (this != typemeta.jsonConverter)
                        {
                            return (typemeta.jsonConverter as ConverterBase).CreateObject(_object, _objectType, _existing, _serializer);
                        }
                        _existing = ResourceActivator.CreateInstance(typemeta.type);
                    }
                }
            }

            IJSONSerialise ret = _existing as IJSONSerialise;
            if (ret != null)
            {
                // Store what version we're being loaded as.
                ret.loadedVersion = GetVersionFromObject(_object);

                StreamingContext oldContext = _serializer.Context;
                // The context carries the instance being filled, so nested link converters record
                // it as the owner of each link.
                _serializer.Context = new StreamingContext(StreamingContextStates.Other, ret);

                // There are three cases. If the version matches, the json is populated as is. If
                // the loaded version is older, it is upgraded before populating. If it is newer,
                // an upgrade is tried and a DummyResource is used if that fails.
                if (ret.loadedVersion == ret.resourceVersion)
                {
                    _serializer.Populate(_object.CreateReader(), ret);
                }
                else if (ret.loadedVersion > ret.resourceVersion)
                {
                    MessageIO.ShowInfo(ret.resourceType + " Resource version is newer than supported version in CoreResources: " + ret.loadedVersion + " > " + ret.resourceVersion);
                    try
                    {
                        UpgradeObject(ret, _object, _serializer);
                    }
                    catch (Exception Ex)
                    {
                        // hmm, there could be an issue if we upgrade it and fail, then populate it...
                        MessageIO.onShowError(Ex.Message);
                        // After a failed upgrade the caller gets a DummyResource stamped with the
                        // expected resourceType, not ret.
                        _existing = new DummyResource();
                        _serializer.Populate(_object.CreateReader(), _existing);
                        // Store the original type, since it's been junked!
                        (_existing as DummyResource).originalType = ret.resourceType;
                    }
                    _serializer.Context = oldContext;
                    // This branch returns early, so it restores the context itself.
                    return _existing as IJSONSerialise;
                }
                else
                {
                    UpgradeObject(ret, _object, _serializer);
                }

                // Reset the old context. Strictly speaking we don't need to for this one, but good practice!
                _serializer.Context = oldContext;
            }

            return ret;
        }

        // Just redirects to the generic 
        public override object ReadJson(JsonReader _reader, Type _objectType, object _existingValue, JsonSerializer _serializer)
        {
            // This could be null
            if (JsonToken.Null == _reader.TokenType)
            {
                return null;
            }
            JObject jObject = JObject.Load(_reader);

            return CreateObject(jObject, _objectType, _existingValue, _serializer);
        }
    }


    public sealed class ResourceLinkTarget
    {
        public string name;
        public string path;
        public string link;
    }

    public class ProjectConverter : ConverterBase
    {
        // Create a project instance appropriate to this object, first trying the resource type, then checking the current type metadata 
        // (for enough things that happen to not have resource type i'm keeping this in)
        public override IJSONSerialise CreateObject(JObject _object, Type _objectType, object _existing, JsonSerializer _serializer)
        {
            // Create a new project and override whatever was passed in
            GMProject ret = new GMProject();
            // This is set before any population, so it already refers to this project while its
            // fields are read.
            ProjectInfo.Loading = ret;

            // Load semver from json and put it inside ret
            ret.loadedVersion = GetVersionFromObject(_object);

            StreamingContext oldContext = _serializer.Context;
            _serializer.Context = new StreamingContext(StreamingContextStates.Other, ret);

            // Remove Options as they're long gone, no point bothering since we're not saving it out again
            _object.Remove("Options");
            _object.Remove("options");

            if (ret.loadedVersion == ret.resourceVersion)
            {
                // In the same-version path, an error stops an attached debugger and is logged.
                // Loading then continues with whatever was populated.
                try
                {
                    _serializer.Populate(_object.CreateReader(), ret);
                }
                catch (Exception Ex)
                {
                    Debugger.Break();
                    Console.WriteLine("Deserialisation error: " + Ex.Message);
                }
            }
            else
            {
                string upgraded = ret.Upgrade(JsonConvert.SerializeObject(_object, JSONSerialiseInfo.DefaultSettings));
                JsonTextReader jsonTextReader = new JsonTextReader(new StringReader(upgraded));
                _serializer.Populate(jsonTextReader, ret);
                jsonTextReader.Close();
                // The object is re-parsed from the upgraded text, so the resource scan below reads
                // the current format.
                _object = JObject.Parse(upgraded);
            }

            // Sort resources by order
            Dictionary<string, int> sortedResources = new Dictionary<string, int>();
            // The resources array must be present in the json.
            List<JToken> jsonResources = _object["resources"].ToList();
            foreach (JToken resourceToken in jsonResources)
            {
                JToken idToken = resourceToken["id"];
                JToken orderToken = resourceToken["order"];
                // Entries without an id path are skipped, a missing order counts as 0, and for a
                // duplicate path the last order wins.
                string pathStr = idToken["path"]?.ToString();
                if (!String.IsNullOrWhiteSpace(pathStr))
                {
                    int order = orderToken != null ? orderToken.Value<int>() : 0;
                    sortedResources[pathStr] = order;
                }
            }
            // Go through all resources created, we're going to trash the resources array and recreate it properly!
            _object.Remove("resources");
            jsonResources.Clear();
            foreach (JToken jsonres in jsonResources)
            {
                string pathStr = jsonres["path"]?.ToString();
                if (!String.IsNullOrWhiteSpace(pathStr))
                {
                    sortedResources[pathStr] = 0;
                }
            }

            // null out broken texture groups
            foreach (GMTextureGroup group in ret.TextureGroups.ToArray())
            {
                if (group == null)
                {
                    ret.TextureGroups.Remove(group);
                }
            }

            // null our broken audio groups
            foreach (GMAudioGroup audio in ret.AudioGroups.ToArray())
            {
                if (audio == null)
                {
                    ret.AudioGroups.Remove(audio);
                }
            }


            // Populate our new resource array order.  
            ret.ResourcePathsToLoad.AddRange(sortedResources);

            // A project always ends up with at least one texture group and one audio group. Adding
            // a default group marks the project dirty.
            if (ret.TextureGroups.Count == 0)
            {
                GMTextureGroup texGroup = new GMTextureGroup();
                texGroup.name = GMTextureGroup.DefaultGroupName;
                ret.TextureGroups.Add(texGroup);
                texGroup.project = ret;
                ret.SetDirty();
            }
            if (ret.AudioGroups.Count == 0)
            {
                GMAudioGroup audioGroup = new GMAudioGroup();
                audioGroup.name = GMAudioGroup.DefaultGroupName;
                ret.AudioGroups.Add(audioGroup);
                audioGroup.project = ret;
                ret.SetDirty();
            }

            _serializer.Context = oldContext;

            return ret;
        }
    }
}
