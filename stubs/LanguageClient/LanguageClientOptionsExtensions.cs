// Stands in for the logging setup of the language-server client package (not served); the options
// themselves (LanguageClientOptions: streams, handlers, capabilities, initialization options) are
// the served protocol package's.
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;

namespace OmniSharp.Extensions.LanguageServer.Client;

public static class LanguageClientOptionsExtensions
{
    /// <summary>Sets up the logging of the client's services (the JSON-RPC connection logs through them).</summary>
    public static LanguageClientOptions ConfigureLogging(this LanguageClientOptions options, Action<ILoggingBuilder> configure)
    {
        options.Services.AddLogging(configure);
        return options;
    }
}
