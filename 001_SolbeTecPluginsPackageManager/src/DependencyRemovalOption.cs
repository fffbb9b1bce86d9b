/*
 * Three-way dependency removal setting, serialized through DependencyRemovalOptionJsonConverter.
 */
using System.Text.Json;
using System.Text.Json.Serialization;

namespace SolbeTec.Plugins.PackageManager
{
    [JsonConverter(typeof(DependencyRemovalOptionJsonConverter))]
    public enum DependencyRemovalOption
    {
        Never,
        Always,
        Confirm,
    }
}
