/*
 * Represents one sprite frame: a composite bitmap plus one image per layer, each image linked back
 * to this frame and to a layer. PostDeserialise does not keep the loaded images; it clears them
 * and creates a fresh bitmap for every non-folder layer of the parent sprite. For that, the parent
 * must already be a GMSprite whose layers were processed. As a container the frame exposes only
 * these per-layer images, looked up by name.
 */
using System;
using System.Linq;
using System.Runtime.Serialization;
using SolbeTec.Generators22LTS22;
using System.Collections.Generic;
using SolbeTec.Inspector23LTS22;
using SolbeTec.PririTix;
using SolbeTec.GMEditor22LTS22.DataModels;

namespace SolbeTec.ResourcesLTS22
{
    [DataContract]
    public class GMSpriteFrame : ResourceBase, IResourceContainer
    {
        private GMSpriteBitmap mCompositeImage = new GMSpriteBitmap();
        private ResourceList<GMSpriteImage> mImages = new ResourceList<GMSpriteImage>();

        public GMSpriteFrame()
        {
            // Each new frame gets a unique GUID string as its name, which GMSprite then uses for
            // the frame's composite file and its layers/<frame> folder.
            name = Guid.NewGuid().ToString();
            version = new SerialiseVersion(1, 1);
        }

        [InspectableIgnore] public GMSpriteBitmap compositeImage
        {
            get { return GetValue<GMSpriteBitmap>(mCompositeImage); }
            set { SetValueAndThrowChange(value, ref mCompositeImage); }
        }
        [InspectableIgnore] public ResourceList<GMSpriteImage> images
        {
            get { return GetValue<ResourceList<GMSpriteImage>>(mImages); }
            set { SetValueAndThrowChange(value, ref mImages); }
        }
        
        public override string GetPath(string _name = null)
        {
            return string.Empty;
        }

        public override void PostDeserialise(GMProject _project)
        {
            base.PostDeserialise(_project);

            // We need to add the appropriate link to this
            ResourceList<GMImageLayer> flatLayers = (parent as GMSprite).GetFlatLayers(false);
            // Existing images are discarded; for a sprite whose flattened layers are A and B (B
            // inside a folder), this builds two bitmaps linked to A and B in that order.
            images.Clear();
            for (int l = 0; l < flatLayers.Count; l++)
            {
                GMSpriteBitmap im = new GMSpriteBitmap();
                im.loadedVersion = new SerialiseVersion(1,0);
                im.parent = this;
                im.FrameId = this;
                im.LayerId = flatLayers[l];
                im.PostDeserialise(_project);
                images.Add(im);
            }
            // With at least one layer, the composite's FrameId is this frame, since
            // images[0].FrameId was just set to this; with no layers it is null.
            if (0 < images.Count)
                compositeImage.FrameId = images[0].FrameId;
            else
                compositeImage.FrameId = null; // That comp shouldn't be there

            // The composite belongs to no layer; it is parented to the frame and post-processed
            // after the images.
            compositeImage.LayerId = null;
            compositeImage.parent = this;
            compositeImage.PostDeserialise(_project);

            (parent as ResourceBase)?.m_refPatchList.AddRange(m_refPatchList);

            // Runs after this frame's m_refPatchList entries have been copied onto the parent
            // sprite's list.
            RemoveBadReferences();
        }

        protected override void SetIChangeableOwners()
        {
            // Only the image list gets an owner here; the composite image is left alone.
            if (mImages != null)
            {
                mImages.Owner = this;
            }
        }

        #region IResourceContainer
        public bool ContainsChildren()
        {
            return false;
        }

        public bool ContainsSubResources()
        {
            return true;
        }

        public IEnumerable<ResourceBase> GetResources(ContainerSortDelegate _sort, bool _recursive)
        {
            List<ResourceBase> _res = new List<ResourceBase>();
            foreach (GMSpriteImage image in images)
            {
                _res.Add(image);
            }
            // composite image isn't a resource
            return _sort(_res);
        }

        public bool AddResource(ResourceBase _res)
        {
            if (_res == this)
            {
                return false;
            }
            if (_res.parent == this)
            {
                return false;
            }
            // Follows the same rules as GMSprite.AddResource: the frame itself and
            // already-parented items are rejected, and the duplicate check is skipped while a
            // project is loading.
            if (_res is GMSpriteImage image && (ProjectInfo.Loading != null || !images.Contains(image)))
            {
                images.Add(image);
                return true;
            }
            return false;
        }

        public bool RemoveResource(ResourceBase _res)
        {
            return _res is GMSpriteImage image && images.Remove(image);
        }

        public bool GetResource(string _resourceName, string _resourcePath, bool _recursive, out ResourceBase _res)
        {
            // Ignores path and recursion; it checks the frame's own name, then its images in
            // order.
            if (_resourceName == name)
            {
                _res = this;
                return true;
            }
            foreach (GMSpriteImage image in images)
            {
                if (_resourceName == image.name)
                {
                    _res = image;
                    return true;
                }
            }
            _res = null;
            return false;
        }
        #endregion
    }

}
