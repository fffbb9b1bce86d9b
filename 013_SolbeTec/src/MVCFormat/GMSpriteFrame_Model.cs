/*
 * Model for one sprite frame. It owns a composite image and a list of per-layer images, all
 * GMSpriteImage_Model, and records the owning sprite's id. Most overrides visit the composite
 * first, then each non-null list entry, passing the same lifecycle step to them (listing,
 * deleting, destroying, disposing, dirty checks, registration, config deltas, finalising).
 * Finalise replaces children of frames older than 1.1 with GMSpriteBitmap_Model before finalising
 * them. Layer lookups and paths find the sprite through IDE.ms_ModelManager by SpriteId, and
 * images remove themselves from this frame's list through their SelfDisposed hook.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using SolbeTec;
using SolbeTec.Core;
using SolbeTec.MVC;
using SolbeTec.Inspector;
using SolbeTec.Resources;
using System.Runtime.Serialization;

/// 
/// WARNING: THIS IS AN MVC 1.1 MODEL
///

namespace SolbeTec.MVCFormat
{
    [DataContract]
    public class GMSpriteFrame_Model : ModelBase
    {
        #region Properties
        
		/// <summary>
		/// Finalise compares m_mvcversion with this value, so frames loaded with an older or
		/// missing version have their images upgraded.
		/// </summary>
		internal static new MVCVersion LatestMVCVersion => MVCVersion.Parse("1.1");
        
		GMSpriteFrame_Controller m_Controller => m_controller as GMSpriteFrame_Controller;
		public    GMSpriteFrame_Controller         controller
		{
			get
			{
				// The first read builds the controller through CreateAccess and later reads reuse
				// it.
				if (m_controller == null) CreateController();
				return m_Controller;
			}
		}

		GMSpriteFrame_View m_View => m_view as GMSpriteFrame_View;
		public    GMSpriteFrame_View         view
		{
			get
			{
				if (m_view == null) CreateView();
				return m_View;
			}
		}


		#region Parent access

		public    System.Type parentType => typeof(ModelBase);
		public    ModelBase         parent => this;

		#endregion

        #region images

		GMSpriteImage_Model m_compositeImage;
		[DataMember]
		public GMSpriteImage_Model compositeImage
		{
			// Reads go through GetConfigProperty with the backing field. Listing, reference
			// handling, dirty checks, registration and finalising read m_compositeImage directly,
			// while the config forwarding methods use this property.
			get { return (GMSpriteImage_Model) GetConfigProperty("compositeImage", m_compositeImage); }
			set {
				if (m_locked || m_deleted)             return;
				if (ComparePropertyValue(value, compositeImage)) return;
				this.SetConfigProperty("compositeImage", value, ref m_compositeImage);
				Throw_OnChange("compositeImage");
			}
		}

        #endregion

        #region layers

		List<GMSpriteImage_Model> m_images;
		[DataMember]
		public List<GMSpriteImage_Model> images
		{
			// This setter has no equality check, so assigning the same list instance still raises
			// a change event. AddLayerImage and SelfDisposed mutate the list and then assign it
			// back, and that is what makes their edits announce themselves.
			get { return (List<GMSpriteImage_Model>) GetConfigProperty("images", m_images); }
			set {
				if (m_locked || m_deleted)          return;
				this.SetConfigProperty("images", value, ref m_images);
				Throw_OnChange("images");
			}
		}

        #endregion

        #region SpriteId

		Guid m_SpriteId;
		[DataMember]
		public Guid SpriteId
		{
			// GMSprite_Model lookups in this class all use this id, so it must match a registered
			// sprite for layer paths and layer creation to work.
			get { return (Guid)GetConfigProperty("SpriteId", m_SpriteId); }
			set {
				if (m_locked || m_deleted)           return;
				if (ComparePropertyValue(value, SpriteId)) return;
				this.SetConfigProperty("SpriteId", value, ref m_SpriteId);
				Throw_OnChange("SpriteId");
			}
		}

		#endregion

		#endregion

		#region Constructors

        public GMSpriteFrame_Model()
		{
			m_modelName  = "GMSpriteFrame";
			m_mvcversion = LatestMVCVersion;
		}

		public GMSpriteFrame_Model(Guid _id, ModelManager _pModelManager) 
            : base(_id, _pModelManager)
        {
            m_modelName  = "GMSpriteFrame";
			m_mvcversion = LatestMVCVersion;
		}

		public GMSpriteFrame_Model(Guid _id, ModelManager _pModelManager, GMSpriteFrame_Model _cloneModel) 
            : base(_id, _pModelManager, _cloneModel)
        {
            m_modelName = "GMSpriteFrame";
		}
		#endregion

		#region Copy

		public override void Copy(ModelBase _copyModel, bool _sendEvents=true)
        {
            // Only SpriteId is copied in this method; compositeImage and images are not. The field
            // is written directly, and the event fires only when the value differed and
            // _sendEvents is true.
            base.Copy(_copyModel, _sendEvents);

            GMSpriteFrame_Model copyModel = _copyModel as GMSpriteFrame_Model;
			if (copyModel != null)
			{
				if (m_SpriteId                  != copyModel.m_SpriteId)
                {
					m_SpriteId = copyModel.m_SpriteId;
					if (_sendEvents) Throw_OnChange("SpriteId");
				}
			}
		}
		
        internal override void OverwriteWithModel(ModelBase _copyModel, List<ModelPropertyChange> _changeList)
        {
            base.OverwriteWithModel(_copyModel, _changeList);

            // Uses the same comparison as Copy, but a difference is recorded in _changeList
            // instead of raised. A source that is not a frame leaves SpriteId untouched.
            GMSpriteFrame_Model copyModel = _copyModel as GMSpriteFrame_Model;
            if (copyModel != null)
            {
				if (m_SpriteId                  != copyModel.m_SpriteId)
                {
					m_SpriteId = copyModel.m_SpriteId;
					_changeList.Add(new ModelPropertyChange(this, "SpriteId"));
				}
			}
		}

		#endregion

		#region Serialisation and deserialisation

		public override List<ModelBase> AllSubMVCModels()
        {
            var models = base.AllSubMVCModels();

            // Each child is added before its own sub-models, the composite first and then images
            // in list order, skipping null entries. Example: a composite plus layers L1 and L2
            // gives the base list, then composite, composite's subs, L1, L1's subs, L2, L2's subs.
            if (m_compositeImage != null)
            {
                models.Add(m_compositeImage);
                models.AddRange(m_compositeImage.AllSubMVCModels());
            }

            if (m_images != null)
            {
                foreach (var o in m_images)
                {
                    if (o != null)
                    {
                        models.Add(o);
                        models.AddRange(o.AllSubMVCModels());
                    }
                }
            }

            return models;
        }

		protected override void CreateController()
        {
            m_controller = (GMSpriteFrame_Controller)CreateAccess(typeof(GMSpriteFrame_Controller));
        }

		protected override void CreateView()
		{
			m_view = (GMSpriteFrame_View)CreateAccess(typeof(GMSpriteFrame_View));
		}

		#endregion

		#region MVCObject references

		internal override void DeleteMVCObjectReferences()
        {
            if (m_compositeImage != null) m_compositeImage.Delete();

            if (m_images != null)
            {
                foreach (var o in m_images)
                {
                    if (o != null) o.Delete();
                }
            }
        }

        internal override void DestroyMVCObjectReferences()
        {
            if (m_compositeImage != null) m_compositeImage.Destroy();

            if (m_images != null)
            {
                // Iterates over a copy so the loop keeps working if m_images changes while
                // children are destroyed.
                foreach (var o in new List<GMSpriteImage_Model>(m_images))
                {
                    if (o != null) o.Destroy();
                }
            }
        }

        internal override void DisposeMVCObjectReferences()
        {
            if (m_compositeImage != null) m_compositeImage.Dispose();

            if (m_images != null)
            {
                // Iterates over a copy because SelfDisposed, registered on each image's OnDispose,
                // may remove the image from this frame's images list during the loop.
                foreach (var o in new List<GMSpriteImage_Model>(m_images))
                {
                    if (o != null) o.Dispose();
                }
            }
        }

        #endregion

        #region Configs

		#region Collections

		protected override List<string> CollectionsWithDeltaChanges(string _configName)
		{
			List<string> changedCollections = new List<string>();
			// Only images is checked for list deltas, because compositeImage is a single reference
			// rather than a collection.
			if(ListHasDeltaChanges( images, _configName)) { changedCollections.Add("images"); }

			return changedCollections;
		}

		internal override void PushConfig_Collections(string _configName)
		{
			ConfigDelta delta;
			// Applies the list changes stored for this config to images before the base push. A
			// config with no stored delta leaves images as it is.
			if(ConfigDeltas.TryGetValue(_configName, out delta))
			{
					delta.RestoreListChanges(images, "images");
			}

			base.PushConfig_Collections(_configName);
		}

		internal override void PopConfig_Collections()
		{
			// An empty stack returns before the base pop. Otherwise the top delta is taken off
			// only so its images changes can be enumerated, then pushed back, so the base pop sees
			// the same stack.
			if(ConfigStack.Count == 0) { return; }

			ConfigDelta delta = ConfigStack.Pop();
			delta.EnumerateListChanges(images, "images");

			ConfigStack.Push(delta);

			base.PopConfig_Collections();
		}

		#endregion

		protected override void MVCConfigsFunction(MethodBase _method, object[] _params)
        {
            // Through reflection, runs the same method with the same arguments on the composite
            // and on every non-null layer image.
            if (compositeImage != null) _method.Invoke(compositeImage, _params);

            if (images != null)
            {
                foreach (var o in images)
                {
                    if (o != null) _method.Invoke(o, _params);
                }
            }
        }

		protected override void AddSubMVCDeltas(Dictionary<string, Dictionary< Guid, ConfigDelta>> _configDeltas)
        {
            if (compositeImage != null) compositeImage.AbsorbConfigDeltas(_configDeltas);

            if (images != null)
            {
                foreach (var o in images)
                {
                    if (o != null) o.AbsorbConfigDeltas(_configDeltas);
                }
            }
        }

        #endregion

        #region Dirty

		protected override bool CheckSubMVCDirty()
        {
            // Returns true as soon as any child reports dirty, checking the composite first. The
            // base check runs only when no child is dirty.
            if (m_compositeImage != null)
            {
                if (m_compositeImage.CheckDirty())
                {
                    return true;
                }
            }

            if (m_images != null)
            {
                foreach (var o in m_images)
                {
                    if (o != null)
                    {
                        if (o.CheckDirty())
                        {
                            return true;
                        }
                    }
                }
            }

            return base.CheckSubMVCDirty();
        }

        protected override void SetSubMVCDirty(bool _dirty)
        {
            // Children are marked with true as the second SetDirty argument, and the base call
            // comes after all of them.
            if (m_compositeImage != null) m_compositeImage.SetDirty(_dirty, true);

            if (m_images != null)
            {
                foreach (var o in m_images)
                {
                    if (o != null) o.SetDirty(_dirty, true);
                }
            }

            base.SetSubMVCDirty(_dirty);
        }

        #endregion

        #region Registration

		public override void RegisterSubMVCModels()
        {
            if (m_compositeImage != null)
            {
                // Each child is registered before its own sub-models, and the base registration
                // runs last.
                ModelManager.RegisterObject(m_compositeImage);
                m_compositeImage.RegisterSubMVCModels();
            }

            if (m_images != null)
            {
                foreach (var o in m_images)
                {
                    if (o != null)
                    {
                        ModelManager.RegisterObject(o);
                        o.RegisterSubMVCModels();
                    }
                }
            }

            base.RegisterSubMVCModels();
        }

        internal override void ReregisterSubMVCModels()
        {
            if (m_compositeImage != null)
            {
                ModelManager.ReregisterObject(m_compositeImage);
                m_compositeImage.ReregisterSubMVCModels();
            }

            if (m_images != null)
            {
                foreach (var o in m_images)
                {
                    if (o != null)
                    {
                        ModelManager.ReregisterObject(o);
                        o.ReregisterSubMVCModels();
                    }
                }
            }

            base.ReregisterSubMVCModels();
        }

        #endregion
        
		#region Config deltas

		protected override void ClearSubMVCConfigDeltas(string _config)
        {
            if (compositeImage != null) compositeImage.ClearConfigDelta(_config);

            if (images != null)
            {
                foreach (var o in images)
                {
                    if (o != null) o.ClearConfigDelta(_config);
                }
            }

            base.ClearSubMVCConfigDeltas(_config);
        }
		
        #endregion

		#region Loading and Saving

		public override void Finalise()
		{
			// Frames saved before 1.1, or with no version, have every image replaced by the
			// GMSpriteBitmap_Model that UpgradeToBitmap returns, which keeps the old model's id,
			// FrameId and LayerId. Null entries stay null, so list positions hold. Example: [A,
			// null, B] becomes [A', null, B'], where A' and B' carry A's and B's ids.
			if(null == m_mvcversion || m_mvcversion < "1.1")
			{
				if (images != null)
				{
					List<GMSpriteImage_Model> upgradedImages = new List<GMSpriteImage_Model>();
					// ToList takes a snapshot because UpgradeToBitmap deletes and destroys the old
					// image, which can change images while it is being walked.
					foreach (var i in images.ToList())
                    {
                        upgradedImages.Add(i != null ? (GMSpriteImage_Model)i.UpgradeToBitmap() : null);
                    }
					// Assigning through the setter records the new list in config and raises a
					// change event.
					images = upgradedImages;
				}

                if (compositeImage != null)
                {
                    compositeImage = compositeImage.UpgradeToBitmap();
                }
			}

			// Children are finalised after any upgrade, so the new bitmap models are the ones
			// finalised, and the base Finalise runs last.
			if (m_compositeImage != null) m_compositeImage.Finalise();

			if (m_images != null)
			{
				foreach (var o in m_images)
				{
                    if (o != null) o.Finalise();
				}
			}

			base.Finalise();
		}

		#endregion

		#region Clone

		public new GMSpriteFrame_Model Clone()
		{
			return (GMSpriteFrame_Model)base.Clone();
		}

		#endregion

        #region MVC events

		public void compositeChanged(object _sender, string _property)
		{
			// Only the exact string "imageref" triggers the mask refresh on the sprite found by
			// SpriteId.
			if (_property == "imageref")
			{
				// Update the mask data in the sprite model when the composite image changes
				GMSprite_Model spriteModel = IDE.ms_ModelManager.FindObject<GMSprite_Model>(this.SpriteId);
                spriteModel.AutoFixMask();
			}
		}

        #endregion

        #region Public Methods;
        
        public void AddLayerImage(Guid _layerId, bool _createImage = true)
        {
            GMSprite_Model modelForGMSprite = IDE.ms_ModelManager.FindObject<GMSprite_Model>(SpriteId);

            // Starts a new list when images is null and adds a fresh GMSpriteBitmap_Model tagged
            // with the layer id and this frame's id. It then assigns the list back so the change
            // is recorded and announced.
            List<GMSpriteImage_Model> newImages = images ?? new List<GMSpriteImage_Model>();
            GMSpriteImage_Model newLayer = IDE.ModelManager.CreateObject<GMSpriteBitmap_Model>("GMSpriteBitmap");
            newLayer.LayerId = _layerId;
            newLayer.FrameId = id;
            newImages.Add(newLayer);
            images = newImages;
        }
		
		public GMSpriteImage_Model GetLayerImageModel(Guid _layerId)
		{
			// Gives the first image whose LayerId matches, or null when none does. If several
			// images share a layer id, the earliest in list order wins.
			return images.FirstOrDefault(_i => _i.LayerId == _layerId);
		}

        public string GetLayerDirectory()
        {
            return Core.Utils.FileAPIPath.GetDirectoryName(ResourceManager.GetImagePath(SpriteId, id, id, null, false));
        }
        
        public string GetLayerPath(Guid _layerId)
        {
            GMSprite_Model sprite = IDE.ms_ModelManager.FindObject<GMSprite_Model>(SpriteId);

            // Only Bitmap and Vector sprites get a per-layer file path. SWF, Spine and any other
            // type give null.
            switch (sprite.type)
            {
                default:
                    return null;
                
                case eGMSpriteType.Bitmap:
                case eGMSpriteType.Vector:
                    return ResourceManager.GetImagePath(sprite.id, _layerId, id, null, false);
                    
                case eGMSpriteType.SWF:
                case eGMSpriteType.Spine:
                    return null;
            }
        }

        public List<string> GetAssociatedFilePath(eSpriteAssociatedFile _file)
        {
            GMSprite_Model sp = IDE.ms_ModelManager.FindObject<GMSprite_Model>(SpriteId);
            return ResourceManager.GetAssociatedImagePath(_file, sp, id, null);
        }

        public string GetCompositePath()
        {
            // The composite resolves its path through its own FrameId and LayerId. After
            // CreateCompositeImage, that LayerId is Guid.Empty.
            return compositeImage.GetFilePath();
        }

        #region Public helper methods to return gmspriteimage_controller
            
        public GMSpriteImage_Controller GetLayerImage(Guid _layerId)
        {
            // Turns the model lookup into that model's controller, which is created on demand, and
            // passes null through when the layer has no image.
            GMSpriteImage_Model model = GetLayerImageModel(_layerId);
            
            if (model != null) return model.controller;

            return null;
        }

        public GMSpriteImage_Controller GetCompositeImage()
        {
            return compositeImage.controller;
        }

        #endregion
        
        public void CreateCompositeImage(eGMSpriteType _type)
        {
            // Replaces any existing composite with a new GMSpriteBitmap_Model belonging to this
            // frame, with Guid.Empty as its LayerId, and flags it dirty.
            compositeImage = IDE.ModelManager.CreateObject<GMSpriteBitmap_Model>("GMSpriteBitmap");
            compositeImage.FrameId = id;
            compositeImage.LayerId = Guid.Empty;
            compositeImage.SetDirty(true, false);
        }

        #endregion
    }
}
