/*
 * Handles plugins of type "language", whose JSON is parsed into LanguageData. On load, each path
 * in the language path pairs is resolved against the directory of the plugin's metadata file and
 * must name an existing file. The resulting LanguagePack is announced through OnLanguageLoaded and
 * kept in LanguagePacks until UnloadPlugin removes it and raises OnLanguageUnloaded.
 */
using CorePlugins;
using CorePlugins.ErrorHandling;
using CorePlugins.ErrorHandling.Errors;
using CorePlugins.Loading.PluginLoaders;
using CorePlugins.PluginData;
using System.Text.Json;

namespace LanguagePluginLoader
{
    public class LanguagePluginLoader : IPluginLoader
    {
        public event LanguagePackEvent? OnLanguageLoaded;
        public event LanguagePackEvent? OnLanguageUnloaded;
        public List<LanguagePack> LanguagePacks = new();

        public delegate void LanguagePackEvent(LanguagePack languagePack);

        public string SupportedPluginType { get => "language"; }


        /// <summary>
        /// Fails on the first pair whose path is empty, cannot be resolved or names a missing file.
        /// Only the missing-file case queues its error here; resolution failures queue theirs in
        /// GetLanguageFile, and an empty path queues none.
        /// </summary>
        public bool IsPluginDataValid(GmPlugin? plugin, IPluginData? pluginData)
        {
            if (pluginData is not LanguageData data)
                return false;

            foreach (var pair in data.LanguagePathPairs)
            {
                FileInfo? file = GetLanguageFile(plugin!, pair.Value);
                if (file is null)
                    return false;

                if (!file.Exists)
                {
                    CorePlugins.CorePlugins.ErrorQueue.Enqueue(new LanguageFileNotFoundError(plugin, file));
                    return false;
                }
            }

            return true;
        }

        // use one of the TryParsePluginData methods provided by IPluginData implementations as basic validation
        public bool TryParsePluginData(JsonDocument json, out IPluginData? data)
            => LanguageData.TryFromJsonDocument(json, out data);

        /// <summary>
        /// Resolves a path relative to the metadata file's directory, e.g. MetadataPath
        /// plugins/fr/meta.json with fr.json gives plugins/fr/fr.json.
        /// </summary>
        private FileInfo? GetLanguageFile(GmPlugin plugin, string languageFilePath)
        {
            if (string.IsNullOrEmpty(languageFilePath))
                return null;

            string? metadataDirectory;
            try
            {
                metadataDirectory = Path.GetDirectoryName(plugin.MetadataPath);
            }
            catch (Exception)
            {
                CorePlugins.CorePlugins.ErrorQueue.Enqueue(new InvalidLanguageFileError(plugin, languageFilePath));
                return null;
            }

            string filepath = Path.Combine(metadataDirectory ?? string.Empty, languageFilePath);

            FileInfo file;
            try
            {
                file = new FileInfo(filepath);
            }
            catch (Exception)
            {
                CorePlugins.CorePlugins.ErrorQueue.Enqueue(new InvalidLanguageFileError(plugin, filepath));
                return null;
            }

            return file;
        }

        public bool LoadPlugin(GmPlugin plugin)
        {
            if (plugin.PluginData is not LanguageData data)
            {
                CorePlugins.CorePlugins.ErrorQueue.Enqueue(new Error($"Failed loading plugin {plugin.Name} - language data was missing"));
                return false;
            }

            if (!IsPluginDataValid(plugin, data))
                return false;

            List<string> languageFilePaths = new();
            // Repeats the combination from GetLanguageFile so the pack holds the paths that
            // validation just checked.
            data.LanguagePathPairs.ForEach(p => languageFilePaths.Add(Path.Combine(Path.GetDirectoryName(plugin.MetadataPath)!, p.Value)));

            LanguagePack languagePack = new LanguagePack { Plugin = plugin, Filepaths = languageFilePaths };

            // Handlers run before the pack is added, so LanguagePacks does not yet contain it.
            OnLanguageLoaded?.Invoke(languagePack);
            LanguagePacks.Add(languagePack);
            return true;
        }

        public void UnloadPlugin(GmPlugin plugin)
        {
            // Only the first matching pack is removed, and it leaves the list before handlers are
            // notified.
            var pack = LanguagePacks.FirstOrDefault(re => re.Plugin.Equals(plugin));
            if (pack != null!)
            {
                LanguagePacks.Remove(pack);
                OnLanguageUnloaded?.Invoke(pack);
            }
        }
    }
}
