/*
 * Wraps a loaded plugin together with its parsed GUI data, exposing each skin path resolved
 * against the directory that holds the plugin's metadata file.
 */
namespace LayoutPluginLoader;

public class GuiFiles
{
    public IEnumerable<string> Skins => FormatFiles(Data.Skins);
    
    public CorePlugins.GmPlugin Plugin { get; }

    private GuiPluginData Data { get; }

    public GuiFiles(CorePlugins.GmPlugin plugin, GuiPluginData data)
    {
        Plugin = plugin;
        Data = data;
    }

    private IEnumerable<string> FormatFiles(IEnumerable<string> files)
    {
        foreach (var f in files)
        {
            yield return ToAbsolute(f);
        }
    }

    private string ToAbsolute(string value)
    {
        // With no directory part, the empty fallback leaves the path unchanged, e.g. "a.skin"
        // stays "a.skin"; a rooted value also comes back unchanged.
        return Path.Combine(Path.GetDirectoryName(Plugin.MetadataPath) ?? "", value);
    }
}
