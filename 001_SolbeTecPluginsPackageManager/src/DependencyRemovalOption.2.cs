using System.Text.Json;
using System.Text.Json.Serialization;

namespace SolbeTec.Plugins.PackageManager;

/// Describes what options are available when removing dependencies.
[JsonConverter(typeof(DependencyRemovalOptionJsonConverter))]
public enum DependencyRemovalOption
{
    /// Always leave dependencies installed
    Never,
    
    /// Always remove dependencies
    Always,
    
    /// Check with the user about whether to delete dependencies
    Confirm
}
