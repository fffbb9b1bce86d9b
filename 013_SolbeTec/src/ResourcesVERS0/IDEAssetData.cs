namespace SolbeTec.Resources
{
    /// <summary>How the IDE shows a kind of resource (no file declares the class; written from its callers).</summary>
    public class ResourceAssetData
    {
        /// <summary>The icon (a path in the skin's icon folder).</summary>
        public string fontIcon { get; set; }
    }

    public static class IDEAssetData
    {
        public static ResourceAssetData GetData<T>() where T : ResourceBase => new ResourceAssetData { fontIcon = ResourcesHelper.IconPath(typeof(T)) };
    }
}
