/*
 * Defines data shapes for JSON. An upload response and package metadata are marked for
 * DataContract serialisation, while the asset-version and error response models use nested classes
 * that mirror the document's nesting. The property names are used as written, in lowercase with
 * underscores.
 */
using System.Runtime;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;

namespace SolbeTec.ResourcesLTS22
{
	[DataContract]
	class UploadResponseData
	{
		[DataMember] public string status { get; set; }
		[DataMember] public string message { get; set; }
		[DataMember] public string email { get; set; }
		[DataMember] public string session { get; set; }
		[DataMember] public string asset_id { get; set; }
		[DataMember] public string version { get; set; }
		[DataMember] public string url { get; set; }
		[DataMember] public string signature { get; set; }
		[DataMember] public string public_key { get; set; }
	}

	/// <summary>
	/// The response nests data, then attributes and relationships, with the related asset's id and
	/// type under relationships.asset.data.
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

	/// <summary>
	/// Models an errors array whose entries each carry status, title, detail and code as strings.
	/// </summary>
	class ErrorResponse
	{
		public Error[] errors { get; set; }

		public class Error
		{
			public string status { get; set; }
			public string title { get; set; }
			public string detail { get; set; }
			public string code { get; set; }
		}
	}

	[DataContract]
	class PackageMetaData
	{
		/// <summary>
		/// ProjectManager deletes a file of this same name from a tutorial project after opening
		/// it.
		/// </summary>
		public const string Filename = "metadata.json";

		[DataMember] public string package_id { get; set; }
		[DataMember] public string display_name { get; set; }
		[DataMember] public string version { get; set; }
		[DataMember] public string package_type { get; set; }
		[DataMember] public string ide_version { get; set; }
	}
}
