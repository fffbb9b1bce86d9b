/*
 * Holds one animation frame of a sprite: a composite bitmap plus one image per non-folder layer of
 * the parent sprite. After load, PostDeserialise throws away whatever images the frame had and
 * rebuilds them from the parent's flat layer list, linking each to this frame and its layer. The
 * parent must already be set to a GMSprite whose layers are fixed up, or the cast's null result
 * throws. The container methods let the project add, remove and find the per-layer images by name.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using Newtonsoft.Json;
using SolbeTec.Inspector;

namespace SolbeTec.Resources
{
    [DataContract]
    public class GMSpriteFrame: ResourceBase, IResourceContainer
    {
        /// <summary>
        /// Created up front so PostDeserialise can relink the composite without a null check.
        /// </summary>
        private GMSpriteBitmap mCompositeImage = new GMSpriteBitmap();
        private ResourceList< GMSpriteImage > mImages = new ResourceList< GMSpriteImage >();

        /// <summary>
        /// Each frame gets a fresh GUID name, which is also its folder name on disk.
        /// </summary>
        public GMSpriteFrame()
        {
            name = Guid.NewGuid().ToString();
            version = new SerialiseVersion( 1, 1 );
        }

        [InspectableIgnore]
        public GMSpriteBitmap compositeImage
        {
            get { return GetValue( mCompositeImage ); }
            set { SetValueAndThrowChange(value, ref mCompositeImage ); }
        }

        [InspectableIgnore]
        public ResourceList<GMSpriteImage> images
        {
            get { return GetValue( mImages ); }
            set { SetValueAndThrowChange(value, ref mImages ); }
        }

        public override string GetPath(string _name = null)
        {
            // An empty path means frames have no file of their own; their images live inside the
            // sprite's folder.
            return string.Empty;
        }

        /// <summary>The frame's composite image file: sprites/SPRITE/FRAME.png in the project's folder.</summary>
        public string GetFullCompositePath() => FileIO.PathCombine(project?.pathToProjectFolder ?? "", parent?.GetDirectory() ?? "", name + ".png");

        public SolbeTec.ImageRef GetCompositeImage() => SolbeTec.Core.Utils.ImageManager.Load(GetFullCompositePath(), false);
        public override void PostDeserialise(GMProject _project)
        {
            // Base processing runs first; the image list is then rebuilt from scratch.
            base.PostDeserialise( _project );

            //Regenerate this from the sprite's current 
            ResourceList<GMImageLayer> layerList = ( parent as GMSprite ).GetFlatLayers( false );
            images.Clear();
            // One image per layer in the sprite's flat list, folders excluded; e.g. layers A and
            // folder F{B, C} give three images for A, B and C in that order.
            for (int i = 0; i < layerList.Count; ++i)
            {
                GMSpriteBitmap imagedata = new GMSpriteBitmap();
                // Each rebuilt image is marked as version 1.0 before its own PostDeserialise runs.
                imagedata.loadedVersion = new SerialiseVersion(1, 0);
                imagedata.parent = this;
                imagedata.FrameId = this;
                imagedata.LayerId = layerList[i];
                imagedata.PostDeserialise( _project );
                images.Add( imagedata );
            }

            // Points at this frame when the sprite has at least one layer, otherwise null.
            compositeImage.FrameId = images.Count > 0 ? images[0].FrameId : null;
            // The composite stands for the whole frame, so it belongs to no layer.
            compositeImage.LayerId = null;
            compositeImage.parent = this;
            compositeImage.loadedVersion = new SerialiseVersion( 1, 0 );
            compositeImage.PostDeserialise(_project);

            // Get auto ref props over
            parent?.m_refPatchList.AddRange( m_refPatchList );

            // Important
            RemoveBadReferences();
        }

        /// <summary>
        /// Only the image list gets this frame as owner; the composite image is not given one here.
        /// </summary>
        protected override void SetIChangeableOwners()
        {
            if (mImages != null)
            {
                mImages.Owner = this;
            }
        }


        #region IResourceContainer Interface

        public bool ContainsChildren()
        {
            // these are not managed by library
            return false;
        }

        public bool ContainsSubResources()
        {
            return true;
        }

        public IEnumerable<ResourceBase> GetResources( ContainerSortDelegate _sort, bool _recursive )
        {
            List<ResourceBase> subResources = new List<ResourceBase>();
            // The composite image is not listed, only the per-layer images.
            foreach (GMSpriteImage img in images)
            {
                subResources.Add( img );
            }

            return _sort( subResources );
        }

        public bool AddResource( ResourceBase _res )
        {
            if ( _res == this )
            {
                return false;
            }

            // An image already parented to this frame counts as already present and is refused.
            if ( _res.parent == this )
            {
                return false;
            }

            GMSpriteImage img = _res as GMSpriteImage;
            if (img != null)
            {
                // During load the duplicate check is skipped, so an image offered twice is added
                // twice.
                if ( ProjectInfo.IsLoading || !images.Contains( img ) )
                {
                    images.Add( img );
                    return true;
                }                
            }

            return false;
        }

        public bool RemoveResource( ResourceBase _res )
        {
            GMSpriteImage img = _res as GMSpriteImage;
            if ( img != null )
            {
                return images.Remove( img );
            }

            return false;
        }

        public bool GetResource( string _resourceName, string _resourcePath, bool _recursive, out ResourceBase _res )
        {
            // Unlike the sprite, no path check is made and the recursive flag has no effect.
            if ( _resourceName == name )
            {
                _res = this;
                return true;
            }

            // Only per-layer images are matched by name; the composite image is never returned.
            foreach ( GMSpriteImage img in images )
            {
                if ( _resourceName == img.name )
                {
                    _res = img;
                    return true;
                }
            }

            _res = null;
            return false;
        }
        #endregion
    }
}
