using DalroMex.Feather.Config;
using OmniSharp.Extensions.LanguageServer.Protocol.Models;

namespace BrivaVel;

/// <summary>
/// The client's settings: the initialization options (or a workspace/didChangeConfiguration) keys
/// Feather, RuntimeDirectory, RuntimeVersion, Platforms, Modules and PrefabLibraryPath, plus the
/// initialize request they came with.
/// </summary>
public sealed class ClientConfiguration
{
    public FeatherSettings Feather { get; set; }
    public string RuntimeDirectory { get; set; }
    public string RuntimeVersion { get; set; }
    public List<string> Platforms { get; set; }
    public List<string> Modules { get; set; }
    public string PrefabLibraryPath { get; set; }

    [Newtonsoft.Json.JsonIgnore]
    public InitializeParams InitializationParameters { get; set; }
}
