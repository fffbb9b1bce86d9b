using System.Collections.Generic;
using System.IO;
using System.Linq;
using SolbeTec.Core.Utils;
using SolbeTec.MVCFormat;

namespace SolbeTec.Resources
{
    /// <summary>
    /// The IDE's adapter of a resource (no file declares it; written from its callers): the icon the resource tree
    /// shows for it (a file of the icon cache) and the tree's request for that icon.
    /// </summary>
    public class IDEResourceAdapter : ResourceAdapter
    {
        public string iconFile;
        public virtual string iconPath { get; set; }

        /// <summary>Raised when the resource tree wants the resource's icon.</summary>
        public WeakEvent<EmptyCallback> OnIconRequested { get; } = new WeakEvent<EmptyCallback>();

        public IDEResourceAdapter(ResourceBase _resource) : base(_resource)
        {
        }
    }

    /// <summary>The IDE's adapter of a sprite.</summary>
    public class GMSpriteAdapter : IDEResourceAdapter
    {
        public GMSpriteAdapter(ResourceBase _resource) : base(_resource)
        {
        }

        /// <summary>
        /// Makes the sprite's preview (its frames as the sprite editor's renderer draws them); headless there is no
        /// renderer, so none is made and false tells the caller to take the first frame's image instead.
        /// </summary>
        public bool GeneratePreview(bool _force)
        {
            return false;
        }
    }

    /// <summary>The IDE's adapter of a sprite's frame: where its composite image (all layers) is kept.</summary>
    public class GMSpriteFrameAdapter : IDEResourceAdapter
    {
        public GMSpriteFrameAdapter(ResourceBase _resource) : base(_resource)
        {
        }

        /// <summary>The full path of the frame's composite image: the sprite's folder, the frame's name, .png.</summary>
        public string GetCompositePath()
        {
            var frame = (GMSpriteFrame)Resource;
            var sprite = frame.parent as GMSprite;
            var project = frame.project ?? sprite?.project;
            string folder = project != null ? FileAPIPath.GetDirectoryName(ProjectInfo.GetProjectPath(project)) : DefaultMacros.ProjectDir;
            return FileAPIPath.Combine(folder, sprite?.GetDirectory() ?? string.Empty, frame.name + ".png");
        }

        /// <summary>The full paths of the frame's file of that kind beside its image in the sprite's folder
        /// (FRAME.swf, .json, .atlas, .svg, the Spine textures; its own image for Undefined).</summary>
        public List<string> GetAssociatedFilePath(eSpriteAssociatedFile _file)
        {
            string image = GetCompositePath();
            string folder = Path.GetDirectoryName(image);
            switch (_file)
            {
                case eSpriteAssociatedFile.SWF: return new List<string> { Path.ChangeExtension(image, ".swf") };
                case eSpriteAssociatedFile.Json: return new List<string> { Path.ChangeExtension(image, ".json") };
                case eSpriteAssociatedFile.Atlas: return new List<string> { Path.ChangeExtension(image, ".atlas") };
                case eSpriteAssociatedFile.Svg: return new List<string> { Path.ChangeExtension(image, ".svg") };
                case eSpriteAssociatedFile.SpineTexture:
                    return Directory.Exists(folder) ? Directory.GetFiles(folder, "*.png").Where(_f => _f != image).ToList() : new List<string>();
                default: return new List<string> { image };
            }
        }
    }

    /// <summary>The IDE's adapter of a sound (no file declares the class; written from its callers): its sound file.</summary>
    public class GMSoundAdapter : IDEResourceAdapter
    {
        public GMSoundAdapter(ResourceBase _resource) : base(_resource)
        {
        }

        public string GetSoundPath() => ((GMSound)Resource).GetFullSoundPath();
    }
}
