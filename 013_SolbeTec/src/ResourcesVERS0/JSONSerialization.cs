using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace SolbeTec.Resources
{
    /// <summary>
    /// Information on how objects are serialised
    /// </summary>
    public static class JSONSerialiseInfo
    {
        /// <summary>
        /// this tag is the one used to store the version of a resource
        /// </summary>
        public const string VERSION_STAMP = "resourceVersion";

        /// <summary>
        /// Name of the tag that records which type a resource was saved as. Nothing in this class
        /// reads it.
        /// </summary>
        public const string TYPENAME_STAMP = "resourceType";

        /// <summary>
        /// Name of the tag for an element type. Like the other stamps, it is only a shared constant
        /// here.
        /// </summary>
        public const string ELEMENTNAME_STAMP = "elementType";

        /// <summary>
        /// this is the default Json serialiser to use
        /// </summary>
        public static readonly JsonSerializer DefaultSerialiser;

        /// <summary>
        /// this is the default Json serialiser settings to use
        /// </summary>
        public static readonly JsonSerializerSettings DefaultSettings;

        /// <summary>
        /// this property specifies if we are serialising an earlier version of objects
        /// </summary>
        public static bool Downgrade;

        /// <summary>
        /// constructor to initialise static data
        /// </summary>
        static JSONSerialiseInfo()
        {
            // setup the serialiser options
            JSONSerialiseInfo.DefaultSettings = new JsonSerializerSettings {
                Formatting = Formatting.Indented,
                ObjectCreationHandling = ObjectCreationHandling.Replace,
                ConstructorHandling = ConstructorHandling.AllowNonPublicDefaultConstructor,
                ContractResolver = new OrderedContractResolver(),
            };

            // generate the converters
            JSONSerialiseInfo.DefaultSettings.Converters = (
                from x in SerialiseInfo.Infos.Values
                select x.jsonConverter
                ).Distinct().ToList();

            // generate the default serialiser
            JSONSerialiseInfo.DefaultSerialiser = JsonSerializer.CreateDefault(JSONSerialiseInfo.DefaultSettings);
        }
    }


    /// <summary>
    /// Puts properties in a fixed order, so the same object always saves to the same text. The
    /// TypeTag property is renamed to "$" plus the type name and moved to the front, unless
    /// Downgrade is set.
    /// </summary>
    public class OrderedContractResolver : DefaultContractResolver
    {
        /// <summary>
        /// Json.NET caches contracts per type, so this runs once per type. Flipping Downgrade after
        /// a type has been serialised does not change how that type is written.
        /// </summary>
        protected override IList<JsonProperty> CreateProperties(System.Type _type, MemberSerialization _memberSerialisation)
        {
            // get the base behaviour
            IList<JsonProperty> properties = base.CreateProperties(_type, _memberSerialisation);

            // test if we are meant to serialise an earlier version of objects
            if (JSONSerialiseInfo.Downgrade != true)
            {
                // find the typetag and shift in the ordering
                var typeTag = properties.Where(p => p.PropertyName == "TypeTag").FirstOrDefault();

                // Types without a TypeTag property are still sorted but keep their names as they
                // are.
                if (typeTag != null)
                {
                    // the names of generic types contain back ticks, e.g. Foo`1[System.String]. We need
                    // tofix up the output so that it is valid JSON, so that it can be converted back into
                    // an object
                    if (_type.GenericTypeArguments.Any())
                    {
                        // construct the type tag, including the first generic type argument
                        var typeName = _type.Name.Replace("`1", "<" + _type.GenericTypeArguments[0].Name + ">");
                        // Only a single-parameter generic is rewritten. For example, Foo`1 over
                        // String becomes "$Foo<String>". A name with `2 or more keeps its back
                        // tick and lists only the first argument.
                        typeTag.PropertyName = "$" + typeName;
                    }
                    else
                    {
                        // For example, a type named Sprite gets the key "$Sprite".
                        typeTag.PropertyName = "$" + _type.Name;
                    }

                    // this order makes it the first element in the class
                    typeTag.Order = -10538;
                }
            }

            // this class makes the rest of the properties alphabetically ordered based upon their name
            var newProperties = properties.ToList();
            // The comparison ignores case and does not look at Order. The -10538 set above
            // therefore does not move the tag to the front. Its place comes from the sort, and a
            // leading "$" sorts before letters and digits in ordinal order.
            newProperties.Sort(Comparer.Singleton);

            // A new sorted list is returned, so the list from the base class is left untouched.
            return newProperties;
        }

        /// <summary>
        /// Orders properties by name using ordinal comparison that ignores case. The result does
        /// not depend on culture, so the save order is the same on every machine.
        /// </summary>
        class Comparer : IComparer<JsonProperty>
        {
            public static Comparer Singleton = new Comparer();
            public int Compare(JsonProperty lhs, JsonProperty rhs)
            {
                // Two names that differ only in case compare as equal, and List.Sort is not
                // stable. Their relative order is therefore not fixed.
                return string.Compare(lhs.PropertyName, rhs.PropertyName, System.StringComparison.OrdinalIgnoreCase);
            }
        }
    }

}
