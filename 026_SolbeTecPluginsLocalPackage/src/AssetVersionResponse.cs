/*
 * Plain classes whose property names mirror the keys of a version response, so it deserializes
 * into a nested tree. data holds an id and a type, attributes with the version number, changelist
 * and timestamps, and relationships.
 */
namespace SolbeTec.Plugins.LocalPackage
{
    /// <summary>
    /// For deserialization
    /// </summary>
    class AssetVersionResponse
    {
        public Data data { get; set; }

        public class Data
        {
            public string id { get; set; }
            public string type { get; set; }
            public Attributes attributes { get; set; }
            public Relationships relationships { get; set; }

            public class Attributes
            {
                public string version_number { get; set; }
                public string changelist { get; set; }
                public string created_at { get; set; }
                public string updated_at { get; set; }
            }

            public class Relationships
            {
                /// <summary>
                /// Links the version to its asset, whose data carries only the asset's id and type.
                /// The timestamps above are kept as unparsed strings.
                /// </summary>
                public Asset asset { get; set; }

                public class Asset
                {
                    public AssetData data { get; set; }

                    public class AssetData
                    {
                        public string id { get; set; }
                        public string type { get; set; }
                    }
                }
            }
        }
    }
}
