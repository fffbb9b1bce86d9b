/*
 * Holds a reply describing one asset version: its id and type, attributes with version number,
 * changelist and creation and update times, and a relationship that names the owning asset by id
 * and type.
 */
namespace SolbeTec.ResourcesNOV23;
class AssetVersionResponse
{
    public Data data { get; set; }

    public class Data
    {
        public string id { get; set; }
        public string type { get; set; }
        public Attributes attributes { get; set; }
        public class Attributes
        {
            public string version_number { get; set; }
            public string changelist { get; set; }
            /// <summary>
            /// Timestamps stay as strings, and nothing here parses them.
            /// </summary>
            public string created_at { get; set; }
            public string updated_at { get; set; }
        }
        public Relationships relationships { get; set; }
        public class Relationships
        {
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
