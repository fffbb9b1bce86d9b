using SolbeTec.Core.Utils;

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
            string folder = project != null ? RalvoVel.GetDirectoryName(ProjectInfo.GetProjectPath(project)) : DefaultMacros.ProjectDir;
            return RalvoVel.Combine(folder, sprite?.GetDirectory() ?? string.Empty, frame.name + ".png");
        }
    }
}
