using SolbeTec.Resources;

namespace BrivaVel.Utility;

/// <summary>
/// Text that Feather's rewrites produced for resources, kept until it is written out. The server
/// loads the project read-only, so writing goes through FileIO's (disabled) write hook.
/// </summary>
public static class FileCache
{
    private static readonly Dictionary<ResourceBase, (string Path, string Content)> pending = new();

    public static void Remove(ResourceBase resource)
    {
        lock (pending) pending.Remove(resource);
    }

    public static void Clear()
    {
        lock (pending) pending.Clear();
    }

    public static void ProcessContentToSave()
    {
        List<(string Path, string Content)> toSave;
        lock (pending)
        {
            toSave = pending.Values.ToList();
            pending.Clear();
        }
        foreach (var (path, content) in toSave)
            FileIO.WriteTextFile(path, content);
    }
}
