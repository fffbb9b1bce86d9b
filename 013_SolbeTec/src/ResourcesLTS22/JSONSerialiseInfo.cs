/*
 * Builds the shared Json.NET settings and serializer once, on first use of the class. The
 * converter list comes from the resource metadata registry at that moment, so the registry must
 * already be filled; types registered later get no converter in these settings.
 */
using System.Linq;
using Newtonsoft.Json;

namespace SolbeTec.ResourcesLTS22
{
	public static class JSONSerialiseInfo
	{
		public const string VERSION_STAMP = "resourceVersion";
		public const string TYPENAME_STAMP = "resourceType";
		public const string ELEMENTNAME_STAMP = "elementType";
		public static readonly JsonSerializer DefaultSerialiser;
		public static readonly JsonSerializerSettings DefaultSettings;
		static JSONSerialiseInfo()
		{
			DefaultSettings = new JsonSerializerSettings()
			{
				 Formatting = Formatting.Indented,
				 ObjectCreationHandling = ObjectCreationHandling.Replace,
				 ConstructorHandling = ConstructorHandling.AllowNonPublicDefaultConstructor,
			};
			// Distinct keeps one copy of a converter that several metadata entries share, so it is
			// not added to the list more than once.
			DefaultSettings.Converters = SerialiseInfo.Infos.Values.Select( x => x.jsonConverter).Distinct().ToList();
			DefaultSerialiser = JsonSerializer.CreateDefault(DefaultSettings);
		}

	}
}
