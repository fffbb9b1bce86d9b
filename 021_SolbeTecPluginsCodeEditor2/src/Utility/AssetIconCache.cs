/*
 * Caches a texture and source rectangle for each resource so the editor can draw its icon. A DnD
 * action or an event is resolved to its parent before the icon is chosen. The icon comes from the
 * IDE adapter's icon path, from a project's .png beside its .yyp, or from IDEAssetData for the
 * resource type. Font icons are rasterised at once. Image files load asynchronously, so callers
 * get false until the load callback fills in the texture. Sprites are watched so that a changed
 * icon path drops and rebuilds their entry.
 */
using System.Runtime.CompilerServices;
using Graphics;
using SolbeTec.Core.Utils;
using SolbeTec.Graphics;
using SolbeTec.GUI.Styles;
using SolbeTec.Plugins.CodeEditor2.GUI;
using SolbeTec.Resources;
using TextureRef = SolbeTec.Graphics.TextureRef;

namespace SolbeTec.Plugins.CodeEditor2.Utility;

public static class AssetIconCache
{
    private sealed record ResourceIcon
    {
        public ImageRef IconImageRef { get; set; }
        public TextureRef Texture { get; set; }
        public irect Region { get; set; }
    }

    /// <summary>
    /// Keyed by the resource passed in, which can be a DnD action or event even though its icon
    /// comes from a parent.
    /// </summary>
    private static readonly Dictionary<ResourceBase, ResourceIcon> ResourceIcons = new();

    /// <summary>
    /// Makes sure each sprite gets only one change subscription, since HashSet.Add returns false
    /// for a sprite already present.
    /// </summary>
    private static readonly HashSet<ResourceBase> WatchedSprites = new();

    public static bool TryGetOrCreate(ResourceBase key, out TextureRef texture, out irect region)
    {
        if (key == null)
        {
            texture = null;
            region = null;
            return false;
        }

        if (!ResourceIcons.TryGetValue(key, out var icon))
        {
            icon = new ResourceIcon();

            var resource = key;
            if (resource is GMDnDAction)
            {
                resource = resource.parent;
            }

            if (resource is GMEvent)
            {
                resource = resource.parent;
            }

            string imagePath = null;

            if (resource.adapter<IDEResourceAdapter>() is { } adapter)
            {
                imagePath = adapter.iconPath;

                if (resource is GMSprite && WatchedSprites.Add(resource))
                {
                    adapter.StartWatchingForChange((_sender, _property) =>
                    {
                        // Removes the entry keyed by the resolved sprite and rebuilds it at once,
                        // so the next lookup sees the new icon path.
                        ResourceIcons.Remove(resource);
                        TryGetOrCreate(resource, out _, out _);
                    }, nameof(IDEResourceAdapter.iconPath));
                }
                else if (resource is GMProject)
                {
                    var pngPath = FileAPIPath.ChangeExtension(resource.project.pathToYYP, ".png");

                    if (FileIO.CheckFileExists(pngPath))
                    {
                        imagePath = pngPath;
                    }
                }
            }
            else if (IDEAssetData.GetData(resource.GetType().Name) is { } data)
            {
                // A font icon string is preferred over the image path when both are set.
                imagePath = data.fontIcon ?? MacroExpansion.Expand(GUIStyle.ResolveGUIPath(data.iconPath));
            }

            var iconFont = IconTTF.FromString(imagePath);
            if (iconFont != null)
            {
                // Returns before Add, so nothing is cached and this check runs again on every call
                // for such a resource.
                if (key.parent is GMObject { spriteId: not null })
                {
                    texture = null;
                    region = null;
                    return false;
                }

                iconFont.FontSize = 24;
                var glyph = iconFont.GetGlyph();

                // The region is the glyph's slot inside its shared texture page.
                icon.Region = new irect(glyph.slot.loc.x, glyph.slot.loc.y, glyph.width, glyph.height, true);
                icon.Texture = TextureManager.Create(glyph.slot.TexturePage.GetActualTexture().ImageRef);
            }
            else
            {
                // The callback clears IconImageRef whether or not loading succeeded. If loading
                // fails, Texture stays null and the cached entry keeps returning false.
                icon.IconImageRef = ImageManager.Load(imagePath, (image, success) =>
                {
                    if (success && image != null)
                    {
                        icon.Region = new irect(0, 0, image.width, image.height, false);
                        icon.Texture = TextureManager.Create(image);
                    }

                    icon.IconImageRef = null;
                });
            }

            ResourceIcons.Add(key, icon);
        }

        // An image load is still pending, so the caller should try again on a later frame.
        if (icon.Texture == null && icon.IconImageRef != null)
        {
            texture = null;
            region = null;
            return false;
        }

        texture = icon.Texture;
        region = icon.Region;
        return texture != null;
    }
}
