using System.Reflection;

namespace SolbeTec.Resources
{
    // The UI room types (GMRUIContainer, GMRoomUI) are in the 013 model (ResourcesVERS0/GMRoomUI.cs).
    /// <summary>A resource to copy into the current project, and the folder path to put it in.</summary>
    public sealed record DuplicationItem(ResourceBase Resource, string TargetFolderPath);

    public static class DuplicationExtensions
    {
        extension(GMProject project)
        {
            /// <summary>
            /// Copies each item's resource (from another project) into this project under its target
            /// folder; references of the copies to a key of replacementMap are pointed at its value.
            /// </summary>
            public List<ResourceBase> DuplicateInto(IEnumerable<DuplicationItem> items, Action<ResourceBase> onDuplicated, IReadOnlyDictionary<ResourceBase, ResourceBase> replacementMap)
            {
                var copies = new List<ResourceBase>();
                foreach (DuplicationItem item in items)
                {
                    ResourceBase copy = item.Resource.Duplicate(true);
                    copy.name = item.Resource.name;
                    copy.project = project;
                    copy.PostDuplicate(item.Resource);
                    if (replacementMap != null)
                        foreach (PropertyInfo property in copy.GetType().GetProperties().Where(p => p.CanWrite && typeof(ResourceBase).IsAssignableFrom(p.PropertyType)))
                            if (property.GetValue(copy) is ResourceBase target && replacementMap.TryGetValue(target, out ResourceBase replacement))
                                property.SetValue(copy, replacement);
                    IResourceContainer folder = project.FindResourceByName(item.TargetFolderPath ?? "", typeof(GMFolder)) as GMFolder as IResourceContainer ?? project;
                    folder.AddResource(copy);
                    if (!project.StorageContains(copy))
                        project.AddResourceToStorage(copy, true);
                    onDuplicated?.Invoke(copy);
                    copies.Add(copy);
                }
                return copies;
            }
        }
    }
}

namespace SolbeTec.Core.Utils
{
    public static class ColourHelper
    {
        /// <summary>A colour from hue (degrees), saturation and value (0 to 1).</summary>
        public static Colour HsvToRgb(float hue, float saturation, float value)
        {
            float c = value * saturation, h = (hue % 360 + 360) % 360 / 60f, x = c * (1 - Math.Abs(h % 2 - 1)), m = value - c;
            (float r, float g, float b) = (int)h switch { 0 => (c, x, 0f), 1 => (x, c, 0f), 2 => (0f, c, x), 3 => (0f, x, c), 4 => (x, 0f, c), _ => (c, 0f, x) };
            return new Colour((int)Math.Round((r + m) * 255), (int)Math.Round((g + m) * 255), (int)Math.Round((b + m) * 255), 255);
        }
    }
}
