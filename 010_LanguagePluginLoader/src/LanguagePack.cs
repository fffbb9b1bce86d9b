/*
 * Pairs a language plugin with its resolved language file paths.
 */
using CorePlugins;

namespace LanguagePluginLoader
{
    public class LanguagePack
    {
        public required GmPlugin Plugin { get; init; }

        public required IReadOnlyList<string> Filepaths { get; init; }
    }
}
