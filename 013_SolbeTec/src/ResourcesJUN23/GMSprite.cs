/*
 * A serialisable sprite resource that holds collision-mask, texture, size and animation settings,
 * plus the lists of image layers and frames that make up its pixels. Most properties read through
 * GetValue and write through a SetValue helper, so edits raise change notifications. Playback
 * speed and origin are not stored here but forwarded to the attached sequence. After loading,
 * PostDeserialise re-parents layers, frames and the sequence, repairs texture groups and invalid
 * data, then normalises the collision kind. Duplicate and PostDuplicate relink the copy's frames
 * and images to its own layers, and the container methods expose layers and frames for lookup,
 * adding and removing.
 */
using Newtonsoft.Json;
using System.Runtime.Serialization;
using SolbeTec.Inspector23;
using System.Collections.Generic;
using System.Linq;
using GMSCLibrary23;
using SolbeTec.ResourcesJUN23.FastSerialisation;
using System;

namespace SolbeTec.ResourcesJUN23
{
	[DataContract]
	public class GMSprite : ResourceBase, IResourceContainer
	{
		#region Properites
		//
		// Collision Mask
		//
		#region Collision Mask
		private eBboxMode mBboxMode;
		[DataMember]
		[Inspectable("SpriteEditor_CollisionMode", null, 87,
			Category = "Inspector_Category_CollisionMask",
			Order = 300,
			AutoExpand = false)]
		public eBboxMode bboxMode { get { return GetValue(mBboxMode); } set { SetValueAndThrowChange(value, ref mBboxMode); } }

        /// <summary>
        /// Starts as Rectangle; FixCollisionKind may swap some kinds for SpineMesh when the sprite
        /// type is Spine.
        /// </summary>
        private eSpriteColKind mCollisionKind = eSpriteColKind.Rectangle;
        [DataMember]
        [Inspectable("SpriteEditor_CollisionType", null, 95,
            Category = "Inspector_Category_CollisionMask",
            Order = 310,
			CustomLayout = "Inspector_SpriteCollisionCombo")]
        public eSpriteColKind collisionKind { get { return GetValue(mCollisionKind); } set { SetValueAndThrowChange(value, ref mCollisionKind); } }

		private eGMSpriteType mType;
		[DataMember]
		[InspectableIgnore]
		public eGMSpriteType type { get { return GetValue(mType); } set { SetValueAndThrowChange(value, ref mType); } }
		
		private eOrigin mOrigin;
		[DataMember]
		[Inspectable("", null, 111, Category = "Inspector_Category_Properties", Order = 160)]
		// We want the origin to be on the properties panel and not the collision mask panel
		public eOrigin origin { get { return GetValue(mOrigin); } set { SetValueAndThrowChange(value, ref mOrigin); } }
		
		private bool mPreMultiplyAlpha;
		[DataMember]
		[Inspectable("SpriteEditor_Premultiply", null, 119,
			Category = "Inspector_Category_TextureSettings",
			Order = 230,
			SameLine = true)]
		public bool preMultiplyAlpha { get { return GetValue(mPreMultiplyAlpha); } set { SetValueAndThrowChange(value, ref mPreMultiplyAlpha); } }
		
		
		private bool mEdgeFiltering;
		[DataMember]
		[Inspectable("SpriteEditor_EdgeFiltering", null, 128,
			Category = "Inspector_Category_TextureSettings",
			Order = 240)]
		public bool edgeFiltering { get { return GetValue(mEdgeFiltering); } set { SetValueAndThrowChange(value, ref mEdgeFiltering); } }

		/// <summary>
		/// The inspector shows this as an integer slider from 0 to 255; the setter itself does not
		/// clamp the value.
		/// </summary>
		private uint mCollisionTolerance = 0;
		[DataMember]
		[InspectableRange(LocalisedName = "SpriteEditor_Tolerance", MinRange = 0, MaxRange = 255, Slider = true, DataType = eInspectorRangeType.Integer,
			Category = "Inspector_Category_CollisionMask", Order = 320)]
		public uint collisionTolerance { get { return GetValue(mCollisionTolerance); } set { SetValueAndThrowChange(value, ref mCollisionTolerance); } }

		/// <summary>
		/// Serialised like the others but carries no inspector attribute.
		/// </summary>
		private float mSwfPrecision = 2.525f;
		[DataMember]
		public float swfPrecision { get { return GetValue(mSwfPrecision); } set { SetValueAndThrowChange(value, ref mSwfPrecision); } }
		/// <summary>
		/// The mask defaults are inclusive pixel edges: left and top 0, right and bottom 63, which
		/// spans the 64 pixels of the default 64 by 64 size.
		/// </summary>
		private int mBbox_left;
		[DataMember]
		[Inspectable("", null, 151,
			Category = "Inspector_Category_CollisionMask",
			FieldName = "Inspector_Field_Left",
			Order = 330)]
		public int bbox_left { get { return GetValue(mBbox_left); } set { SetValueAndThrowChange(value, ref mBbox_left); } }
		
		private int mBbox_right = 63;
		[DataMember]
		[Inspectable("", null, 159,
			Category = "Inspector_Category_CollisionMask",
			FieldName = "Inspector_Field_Right",
			SameLine = true,
			Order = 340)]
		public int bbox_right { get { return GetValue(mBbox_right); } set { SetValueAndThrowChange(value, ref mBbox_right); } }
		
		private int mBbox_top;
		[DataMember]
		[Inspectable("", null, 167,
			Category = "Inspector_Category_CollisionMask",
			FieldName = "Inspector_Field_Top",
			Order = 350)]
		public int bbox_top { get { return GetValue(mBbox_top); } set { SetValueAndThrowChange(value, ref mBbox_top); } }
		
		private int mBbox_bottom = 63;
		[DataMember]
		[Inspectable("", null, 175,
			Category = "Inspector_Category_CollisionMask",
			FieldName = "Inspector_Field_Bottom",
			Order = 360)]
		public int bbox_bottom { get { return GetValue(mBbox_bottom); } set { SetValueAndThrowChange(value, ref mBbox_bottom); } }
		#endregion

		//
		// Texture settings
		//
		#region Texture settings
		private bool mHTile;
		[DataMember]
		[Inspectable("SpriteEditor_TileHor", null, 183,
			Category = "Inspector_Category_TextureSettings",
			AutoExpand = false,
			Order = 200)]
		public bool HTile { get { return GetValue(mHTile); } set { SetValueAndThrowChange(value, ref mHTile); } }
		
		private bool mVTile;
		[DataMember]
		[Inspectable("SpriteEditor_TileVer", null, 191,
			Category = "Inspector_Category_TextureSettings",
			Order = 210,
			SameLine = true)]
		public bool VTile { get { return GetValue(mVTile); } set { SetValueAndThrowChange(value, ref mVTile); } }

		private bool mFor3D;
		[DataMember]
		[Inspectable("SpriteEditor_Use3D", null, 199,
			Category = "Inspector_Category_TextureSettings",
			Order = 220)]
		public bool For3D { get { return GetValue(mFor3D); } set { SetValueAndThrowChange(value, ref mFor3D); } }
		/// <summary>
		/// Shares Order 220 with For3D in the texture settings category.
		/// </summary>
		private bool mDynamicTexturePage;
		[DataMember]
		[Inspectable("SpriteEditor_DynamicTexturePage", null, 207,
			Category = "Inspector_Category_TextureSettings",
			Order = 220)]
		public bool DynamicTexturePage { get { return GetValue(mDynamicTexturePage); } set { SetValueAndThrowChange(value, ref mDynamicTexturePage); } }
		#endregion

		//
		// Properties
		//
		#region Properties
		private int mWidth = 64;
		/// <summary>
		/// Defaults to 64; PostDeserialise treats a width or height of zero or less as invalid,
		/// resets both to 64 and resets the sprite.
		/// </summary>
		[DataMember]
		[InspectableReadOnly(LocalisedName = "Inspector_Size", CustomLayout = "Inspector_SpriteResizePanel",
			Category = "Inspector_Category_Properties",
			FieldName = "Inspector_Field_WidthC",
			Order = 100)]
		public int width { get { return GetValue(mWidth); } set { SetValueAndThrowChange(value, ref mWidth); } }

		private int mHeight = 64;
		[DataMember]
		[InspectableReadOnly(LocalisedName = "Inspector_Size", CustomLayout = "Inspector_Label",
			Category = "Inspector_Category_Properties",
			FieldName = "Inspector_Field_HeightC",
			Order = 110)]
		public int height { get { return GetValue(mHeight); } set { SetValueAndThrowChange(value, ref mHeight); } }
		#endregion

		//
		// Sprite data
		//
		#region Sprite data
		private GMTextureGroup mTextureGroup;
		[DataMember]
		[Inspectable("SpriteEditor_TextureGroup", null, 232,
			CustomLayout = "Inspector_TexGroupGadget",
			Category = "Inspector_Category_TextureSettings",
			Order = 250)]
        [GMSCSymbolicLink(typeof(TextureGroupsSymbolicLink))]
        [JsonConverter(typeof(ResourceLinkConverter))]
        public GMTextureGroup textureGroupId { 
			// Unlike the plain properties, the texture group goes through the config-aware getter
			// and a reference-updating setter, and serialises as a resource link through
			// ResourceLinkConverter.
			get { return GetConfigValue(mTextureGroup); } 
			set { UpdateConfigResourceReference(value, ref mTextureGroup); } 
		}

		private ResourceList<uint> mSwatchColours;
		[DataMember]
		[InspectableIgnore]
		public ResourceList<uint> swatchColours { get { return GetValue(mSwatchColours); } set { SetValueAndAlwaysThrowChange(value, ref mSwatchColours); } }

		private int mGridX;
		[DataMember]
		[InspectableIgnore]
		public int gridX { get { return GetValue(mGridX); } set { SetValueAndThrowChange(value, ref mGridX); } }

		private int mGridY;
		[DataMember]
		[InspectableIgnore]
		public int gridY { get { return GetValue(mGridY); } set { SetValueAndThrowChange(value, ref mGridY); } }

		private ResourceList<GMSpriteFrame> mFrames = new ResourceList<GMSpriteFrame>();
		[DataMember]
		[InspectableIgnore]
		public ResourceList<GMSpriteFrame> frames { get { return GetValue(mFrames); } set { SetValueAndAlwaysThrowChange(value, ref mFrames); 
				// Replacing the whole frame list while in a project makes the watcher drop and
				// re-add this sprite so it picks up the new frame set.
				if (project != null) {
					project.Watcher.DeleteResource(this);
					project.Watcher.AddResource(this);
				}
			}
		}

		private GMSequence mSequence;
		[DataMember]
		[InspectableIgnore]
		public GMSequence sequence { get { return GetValue(mSequence); } set { SetValueAndThrowChange(value, ref mSequence); } }
		
		private bool mFrameCountIsLength = true;
		[InspectableIgnore]
		public bool frameCountIsLength {
			get {
				return mFrameCountIsLength;
			}
			set {
			}
		}

		private bool mUserSetLength = false;
		[InspectableIgnore]
		public bool userSetLength {
			get {
				return mUserSetLength;
			}
			set {
			}
		}

		private ResourceList<GMImageLayer> mLayers = new ResourceList<GMImageLayer>();
		[DataMember]
		[InspectableIgnore]
		public ResourceList<GMImageLayer> layers { get { return GetValue(mLayers); } set { SetValueAndAlwaysThrowChange(value, ref mLayers); } }

		private GMNineSliceData mNineSlice;
		[DataMember]
		public GMNineSliceData nineSlice { 
			get { return GetValue(mNineSlice); } 
			set { 
				SetValueAndAlwaysThrowChange(value, ref mNineSlice);
				// When used as a subresource, the parenting gets mangled on duplication. This fixes it.
				if(nineSlice != null)
				{
					nineSlice.Owner = this;
				}
			} 
		}
		#endregion
		#endregion

		#region API

		/// <summary>
		/// Not serialised here: the value lives on the sequence. With no sequence it reads
		/// FramesPerGameFrame and writes are ignored without a change notification.
		/// </summary>
		[Inspectable("Inspector_TimeUnits", null, 336,
			Category = "Inspector_Category_Properties",
			Order = 120)]
		public eAnimSpeedType sequencePlaybackSpeedType
		{
			get
			{
				if (sequence == null)
				{
					return eAnimSpeedType.FramesPerGameFrame;
				}

				return sequence.playbackSpeedType;
			}
			set
			{
				if (sequence != null)
				{
					sequence.playbackSpeedType = value;
					// The notification is raised under this property's name, since the sprite's
					// own stored fields do not change.
					Throw_Change(nameof(sequencePlaybackSpeedType));
				}
			}
		}

		/// <summary>
		/// Forwarded to the sequence like the speed type; reads 1 with no sequence, and the
		/// inspector limits it to 0 through 999.
		/// </summary>
		[InspectableRange(LocalisedName = "Sequence_Speed_Label", Category = "Inspector_Category_Properties", MinRange = 0f, MaxRange = 999f, Order = 130)]
		public float sequenceSpeed
		{
			get
			{
				if (sequence == null)
				{
					return 1f;
				}

				return sequence.playbackSpeed;
			}
			set
			{
				if (sequence != null)
				{
					sequence.playbackSpeed = value;
					Throw_Change(nameof(sequenceSpeed));
				}
			}
		}

		/// <summary>
		/// The origin point is kept on the sequence, not on the sprite; with no sequence both
		/// coordinates read 0 and writes are dropped.
		/// </summary>
		[Inspectable("Inspector_Origin", null, 363,
			Category = "Inspector_Category_Properties",
			FieldName = "Inspector_Field_X",
			Order = 140)]
		public int xorigin
		{
			get
			{
				if (sequence == null)
				{
					return 0;
				}

				return sequence.xorigin;
			}
			set
			{
				if (sequence != null)
				{
					sequence.xorigin = value;
					Throw_Change(nameof(xorigin));
				}
			}
		}

		[Inspectable("Inspector_Origin", null, 377,
			Category = "Inspector_Category_Properties",
			FieldName = "Inspector_Field_Y",
			Order = 150)]
		public int yorigin
		{
			get
			{
				if (sequence == null)
				{
					return 0;
				}

				return sequence.yorigin;
			}
			set
			{
				if (sequence != null)
				{
					sequence.yorigin = value;
					Throw_Change(nameof(yorigin));
				}
			}
		}

		#endregion

		public override string GetDirectory(string _name = null)
		{
			// Falls back from the argument to the sprite's own name and then to an empty string,
			// so a sprite named spr_a gives sprites combined with spr_a.
			return FileIO.PathCombine("sprites", (_name ?? name ?? string.Empty));
		}

		/// <summary>
		/// Gives one composite image path per frame, in frame order, named after the frame that the
		/// composite image points to.
		/// </summary>
		public List<string> GetCompositePaths(string _name = null)
		{
			List<string> subdirectories = new List<string>();
			foreach (var frame in frames)
			{
				// If the composite image or its FrameId is null, the name part becomes empty and
				// the file name is just .png.
				subdirectories.Add(FileIO.PathCombine(GetDirectory(_name), frame.compositeImage?.FrameId?.name + ".png"));
			}
			return subdirectories;
		}

		public string GetFramePath(int layer, int frame)
		{
			// Builds a path relative to the sprite directory: for layer 1 and frame 0 it is
			// layers, then frame 0's name, then layer 1's name with .png.
			return FileIO.PathCombine("layers", frames[frame]?.name, layers[layer]?.name + ".png");
		}

		/// <summary>
		/// Deletes the files of one frame: its per-layer image folder and its composite image. A
		/// frame not in the list is ignored.
		/// </summary>
		public void DeleteFrameData(GMSpriteFrame _frame)
		{
			int frameIndex = frames.IndexOf(_frame);
			if (-1 == frameIndex)
			{
				return;
			}

			// The watcher ignores this sprite while its own files are removed and is unignored at
			// the end; this needs project to be set.
			project.Watcher.IgnoreResource(this);
			string projectPath = FileIO.FolderName(ProjectInfo.GetProjectPath(project));

			for (int layerIndex = 0; layerIndex < layers.Count; ++layerIndex)
			{
				// Every layer path of this frame sits in the same layers/frame-name folder, so
				// each pass targets that one folder.
				string framePath = GetFramePath(layerIndex, frameIndex);
				FileIO.DeleteFolder(FileIO.FolderName(FileIO.PathCombine(projectPath, GetDirectory(null), framePath)));
			}

			FileIO.DeleteFile(FileIO.PathCombine(projectPath, GetDirectory(null), _frame.name + ".png"));

			project.Watcher.UnignoreResource(this);
		}

		/// <summary>
		/// Lists the sprite's own path first, then the composite images, then every layer image in
		/// layer-major order; with 2 layers and 3 frames that is 1 + 3 + 6 = 10 paths.
		/// </summary>
		public override List<string> GetAllFilePaths()
		{
			List<string> paths = new List<string> { path };
			int layersCount = layers.Count;
			int framesCount = frames.Count;
			// Frame and composite images
			if ( frames.Count == 0 ) {
				// With no frames there are no composite or layer images, so only the sprite's own
				// path is returned.
				return paths;
			}
			paths.AddRange(GetCompositePaths());
			for (int layer = 0; layer < layersCount; ++layer)
			{
				for (int frame = 0; frame < framesCount; ++frame)
				{
					paths.Add(FileIO.PathCombine(GetDirectory(), GetFramePath(layer, frame)));
				}
			}
			return paths;
		}


		/// <summary>
		/// Steps run in a set order: texture group, layers, frames, size check, then either a reset
		/// or a sequence fixup, then the base step, reference cleanup and the collision kind fix
		/// last.
		/// </summary>
		public override void PostDeserialise(GMProject _project)
		{
			bool fix = false;
			if (textureGroupId == null)
			{
				// A missing texture group is reported and replaced with the project's first group;
				// one from another project is replaced without a message.
				MessageIO.ShowInfo("TextureGroup missing for Sprite - " + name + " - resetting to Default Texture Group");
				textureGroupId = _project.TextureGroups.FirstOrDefault();
				SetDirty();
			}
			else if (textureGroupId.project != _project)
			{
				textureGroupId = _project.TextureGroups.FirstOrDefault();
				SetDirty();
			}
			// The sprite registers itself with whichever group it ends up with, if any.
			textureGroupId?.AddReference(this);

			if (layers != null)
			{
				foreach (var layer in layers)
				{
					// Each layer and frame gets its parent before its own PostDeserialise; a frame
					// rebuilds its images from this sprite's flat layers through that parent.
					layer.parent = this;
					layer.PostDeserialise(_project);
				}
			}
			else
			{
				MessageIO.ShowInfo("Sprite - " + this.name + " - has missing layers; resetting to default Sprite.");
				fix = true;
			}

			if (frames != null)
			{
				foreach (var frame in frames)
				{
					frame.parent = this;
					frame.PostDeserialise(_project);
				}
			}
			else
			{
				MessageIO.ShowInfo("Sprite - " + this.name + " - has missing frames; resetting to default Sprite.");
				fix = true;
			}

            if (width <= 0 || height <= 0)
            {
                MessageIO.ShowInfo("Sprite - " + this.name + " - has zero width/height; resetting to default Sprite.");
                width = height = 64;
                fix = true;
            }

            // Missing layers, missing frames or a bad size drop layers, frames and the sequence
            // together, then hand the sprite to AddedToProject.
            if (fix)
			{
				mLayers = null;
				mFrames = null;
				mSequence = null;
				AddedToProject(_project);
			}
			else
			{
				if (sequence != null)
				{
					sequence.parent = this;
					sequence.spriteId = this;
					sequence.PostDeserialise(_project);
					// Sprite sequences are forced to Loop playback; the sequence is marked dirty
					// only when this actually changes it.
					if (eSequencePlayback.Loop != sequence.playback)
					{
						sequence.playback = eSequencePlayback.Loop;
						sequence.SetDirty();
					}
				}
			}

			base.PostDeserialise(_project);
			RemoveBadReferences();
			// Runs after all other fixes so it sees the final sprite type.
			FixCollisionKind();
		}

		public override void PostImport(GMProject _project)
		{
			base.PostImport(_project);

			// A null group also qualifies here, because null?.project is null and never equals a
			// non-null project, so an imported sprite with no group gets the first group.
			if (textureGroupId?.project != _project)
			{
				textureGroupId = _project.TextureGroups.FirstOrDefault();
				textureGroupId?.AddReference(this);
				SetDirty();
			}

			FixCollisionKind();
		}

		/// <summary>
		/// Sets this sprite as Owner of each child list and of the nine-slice data, skipping
		/// whichever is null.
		/// </summary>
		protected override void SetIChangeableOwners()
		{
			if (swatchColours != null)
			{
				swatchColours.Owner = this;
			}
			if (frames != null)
			{
				frames.Owner = this;
			}
			if (layers != null)
			{
				layers.Owner = this;
			}
			if (nineSlice != null)
			{
				nineSlice.Owner = this;
			}
		}

		/// <summary>
		/// Used on a fresh copy: points every frame, composite image and layer image back at this
		/// sprite, and rebinds each image's layer by name to one of this sprite's non-folder
		/// layers.
		/// </summary>
		private void FixFrameLayerIds()
		{
			var layerList = GetFlatLayers(false);
			foreach (GMSpriteFrame frame in frames)
			{
				frame.parent = this;
				frame.compositeImage.FrameId = frame;

				foreach (GMSpriteImage sprImage in frame.images)
				{
					sprImage.parent = this;
					sprImage.FrameId = frame;
					GMImageLayer layer = layerList.Find(_layer => _layer.name == sprImage.LayerId?.name);
					sprImage.LayerId = layer;
				}
			}

			// fix sequence
			if (sequence != null)
			{
				sequence.spriteId = this;
			}
		}

		private void FixCollisionKind()
		{
			// Only Spine sprites change: the listed kinds become SpineMesh, while any kind not
			// listed, such as Rectangle, is kept.
			if ( type == eGMSpriteType.Spine ) {
				switch ( collisionKind ) {
					case (eSpriteColKind.Precise):
					case (eSpriteColKind.Ellipse):
					case (eSpriteColKind.Diamond):
					case (eSpriteColKind.PrecisePerFrame):
					case (eSpriteColKind.RotatedRectangle):
						collisionKind = eSpriteColKind.SpineMesh;
						break;
				}
			}
		}


		public override ResourceBase Duplicate(bool _deferPostDuplicate = false)
		{
			// The base copy is made with PostDuplicate deferred so the copy's links are fixed
			// first; PostDuplicate then runs on the copy with this sprite as its source unless the
			// caller defers it too.
			var newResource = base.Duplicate(_deferPostDuplicate: true);
			(newResource as GMSprite).FixFrameLayerIds();
			if (!_deferPostDuplicate)
			{
				newResource.PostDuplicate(this);
			}

			return newResource;
		}

		#region PostDuplicate
		/// <summary>
		/// Runs on the copy. Re-parenting and PostDeserialise with no project make each frame
		/// rebuild its images against this sprite's layers.
		/// </summary>
		public override void PostDuplicate(ResourceBase _from)
		{
			if (layers != null)
			{
				foreach (var layer in layers)
				{
					layer.parent = this;
					layer.PostDeserialise(null);
				}
			}

			if (frames != null)
			{
				foreach (var frame in frames)
				{
					frame.parent = this;
					frame.PostDeserialise(null);
				}
			}

			base.PostDuplicate(_from);
			// Takes the source sprite's texture group, or the project's first group when the
			// source has none, which needs project to be set.
			textureGroupId = (_from as GMSprite)?.textureGroupId ?? project.TextureGroups.FirstOrDefault();
		}
		#endregion

		//
		// IContainer
		//
		#region IContainer
		public ResourceList<GMImageLayer> GetFlatLayers(bool _includeFolders)
		{
			// Folder layers are left out unless asked for, but their contents are always flattened
			// in.
			return RetrieveSubLayers(layers, _includeFolders);
		}

		/// <summary>
		/// Depth-first, with each folder ahead of its contents: for layers A and folder F holding B
		/// and C, false gives A, B, C and true gives A, F, B, C. A null list gives an empty result.
		/// </summary>
		private ResourceList<GMImageLayer> RetrieveSubLayers(ResourceList<GMImageLayer> _layers, bool _includeFolders)
		{
			var layerList = new ResourceList<GMImageLayer>();

			if (_layers != null)
			{
				foreach (GMImageLayer layer in _layers)
				{
					if (!(layer is GMImageFolderLayer) || _includeFolders)
					{
						layerList.Add(layer);
					}

					if (layer is GMImageFolderLayer folderLayer)
					{
						layerList.AddRange(RetrieveSubLayers(folderLayer.layers, _includeFolders));
					}
				}
			}

			return layerList;
		}
		#endregion

		//
		// IResourceContainer
		//
		#region IResourceContainer
		public bool ContainsChildren()
		{
			// Layers and frames count as sub-resources, not children.
			return false;
		}

		public bool ContainsSubResources()
		{
			return true;
		}

		/// <summary>
		/// Collects top-level layers, then frames, then with recursion the contents of each
		/// top-level folder layer, which recurses on its own; the sort delegate is applied once to
		/// the combined list.
		/// </summary>
		public IEnumerable<ResourceBase> GetResources(ContainerSortDelegate _sort, bool _recursive)
		{
			List<ResourceBase> subresources = new List<ResourceBase>();
			if (layers != null)
			{
				foreach (GMImageLayer layer in layers)
				{
					subresources.Add(layer);
				}
			}

			if (frames != null)
			{
				foreach (GMSpriteFrame frame in frames)
				{
					subresources.Add(frame);
				}
			}

			if (_recursive && layers != null)
			{
				foreach (GMImageLayer layer in layers)
				{
					if (layer is GMImageFolderLayer folderLayer)
					{
						subresources.AddRange(folderLayer.GetResources(ContainerSorting.None, _recursive));
					}
				}
			}

			return _sort(subresources);
		}

		/// <summary>
		/// Rejects the sprite itself and anything already parented here. Layers and frames are
		/// appended if not already listed; while a project is loading the duplicate check is
		/// skipped. Any other type gives false.
		/// </summary>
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

			if (_res is GMImageLayer layer)
			{
				if (ProjectInfo.IsLoading || !layers.Contains(layer))
				{
					layers.Add(layer);
					return true;
				}
			}

			if (_res is GMSpriteFrame frame)
			{
				if (ProjectInfo.IsLoading || !frames.Contains(frame))
				{
					frames.Add(frame);
					return true;
				}
			}

			return false;
		}

		public bool RemoveResource(ResourceBase _res)
		{
			if (_res is GMImageLayer layer)
			{
				// Returns whatever the list's Remove reports.
				return layers.Remove(layer);
			}

			if (_res is GMSpriteFrame frame)
			{
				return frames.Remove(frame);
			}

			return false;
		}
		public bool GetResource(string _resourceName, string _resourcePath, bool _recursive, out ResourceBase _res)
		{
			// A non-blank path that differs from this sprite's hosted file fails at once; a blank
			// or null path skips the check.
			if (!string.IsNullOrWhiteSpace(_resourcePath) && _resourcePath != GetHostedFilePath())
			{
				_res = null;
				return false;
			}

			// The first match wins, in this order: the sprite itself, top-level layers, frames,
			// then each folder layer searched through its own GetResource.
			if (_resourceName == this.name)
			{
				_res = this;
				return true;
			}

			if (layers != null)
			{
				foreach (GMImageLayer layer in layers)
				{
					if (_resourceName == layer.name)
					{
						_res = layer;
						return true;
					}
				}
			}

			if (frames != null)
			{
				foreach (GMSpriteFrame frame in frames)
				{
					if (_resourceName == frame.name)
					{
						_res = frame;
						return true;
					}
				}
			}

			if (_recursive && layers != null)
			{
				foreach (GMImageLayer layer in layers)
				{
					if (layer is GMImageFolderLayer folderLayer
						&& folderLayer.GetResource(_resourceName, _resourcePath, _recursive, out _res))
					{
						return true;
					}
				}
			}

			_res = null;
			return false;
		}
		#endregion
	}
}
