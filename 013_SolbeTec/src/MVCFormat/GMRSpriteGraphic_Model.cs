/*
 * Holds the editable settings of a sprite placed in a room: the sprite reference, head position,
 * colour, rotation, scale, flip and animation speed. Each settings getter reads parentItem's value
 * while inheritItemSettings is on. Each setter ignores writes that are locked, deleted or
 * unchanged, turns inheritance off, stores the value and raises a change by property name.
 * scaleX/flipX and scaleY/flipY keep each other's sign in step, and animationFPS and
 * animationSpeedType follow the sprite until userdefined_animFPS is set. Copy, CopyParent and
 * OverwriteWithModel write the backing fields directly and skip all of these setter rules.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Xml.Serialization;
using SolbeTec.Core.Utils;
using SolbeTec.MVC;
using SolbeTec.Resources;

namespace SolbeTec.MVCFormat
{
	[DataContract]
	public class GMRSpriteGraphic_Model : GMRItem_Model
	{
		#region OriginalFormat
		
		/// <summary>
		/// FixDeprecatedValues parses extension data into this shape to read the deprecated
		/// frameIndex value.
		/// </summary>
		[DataContract]
		internal class OriginalFormat
		{
			[DataMember]
			internal int frameIndex { get; set; }
			
			public OriginalFormat() { }
		}
		
		#endregion
		
		// Properties
		private GMSprite_View m_sprView = null;
		/// <summary>
		/// m_spriteId and m_sprView form a pair: the sprView setter derives the id from the view,
		/// while Copy, OverwriteWithModel and Finalise look the view up again from the id.
		/// </summary>
		private Guid          m_spriteId = Guid.Empty;
		private Colour        m_colour = new Colour("#ffffffff");

		private float m_headPosition = 0f;
		private float m_rotation = 0f;
		private float m_scaleX = 1f;
		private float m_scaleY = 1f;

		private bool  m_flipX = false;
		private bool  m_flipY = false;
		
		/// <summary>
		/// Stored FPS, which the getter returns only when userdefined_animFPS is on or no sprite is
		/// set; otherwise the sprite's sequenceSpeed is returned.
		/// </summary>
		private float         m_animationFPS = 30f;
		private eAnimSpeedType m_animationSpeedType;
		
		private bool m_userdefined_animFPS = false;
		
		
		/// <summary>
		/// Stamped on new models by the two non-clone constructors.
		/// </summary>
		internal static MVCVersion LatestMVCVersion => MVCVersion.Parse("1.0");
		
		/// <summary>
		/// Created lazily through CreateController on first access; the cast gives null if the base
		/// field holds some other type.
		/// </summary>
		public GMRSpriteGraphic_Controller controller
		{
			get
			{
				if (m_controller == null)
					CreateController();
				return m_controller as GMRSpriteGraphic_Controller;
			}
		}
		
		/// <summary>
		/// Created lazily through CreateView on first access.
		/// </summary>
		public GMRSpriteGraphic_View view
		{
			get
			{
				if (m_view == null)
					CreateView();
				return m_view as GMRSpriteGraphic_View;
			}
		}
		
		
		public Type parentType => typeof (GMRItem_Model);
		
		/// <summary>
		/// This object typed as GMRItem_Model, so parent.parentItem reaches the base class property
		/// that parentItem here hides.
		/// </summary>
		public GMRItem_Model parent => this;
		
		public GMRSpriteGraphic_View parentItem
		{
			// Gives null when the base parent is not a GMRSpriteGraphic_View.
			get => parent.parentItem as GMRSpriteGraphic_View;
			set
			{
				if (m_locked || m_deleted || ComparePropertyValue(value, parentItem))
					return;
				
				parent.parentItem = value;
			}
		}
		
		public GMSprite_View sprView
		{
			// While inheriting from an existing parent, this reads the parent's sprite; otherwise
			// it reads GetConfigProperty, given m_sprView. Every settings getter below follows the
			// same pattern.
			get => inheritItemSettings && parentItem != null ? parentItem.sprView : (GMSprite_View)GetConfigProperty(nameof(sprView), m_sprView);
			
			set
			{
				if (m_locked || m_deleted || ComparePropertyValue(value, sprView))
					return;
				
				// An explicit write detaches this item from its parent's settings, so later reads
				// come from its own values.
				if (inheritItemSettings)
					inheritItemSettings = false;
				
				m_sprView = value;
				// spriteId is kept in step with the view; a null view stores Guid.Empty.
				m_spriteId = value?.id ?? Guid.Empty;
				// Unlike the other setters this writes the fields directly, so the change is not
				// stored through SetConfigProperty.
				Dirty = true;
				Throw_OnChange(nameof(sprView));
				
				// With a user-defined FPS the sprite no longer drives animationFPS, so no FPS
				// change is announced; otherwise the new sprite's sequenceSpeed becomes the
				// reported FPS.
				if (userdefined_animFPS)
					return;
				
				Throw_OnChange(nameof(animationFPS));
			}
		}
		
		/// <summary>
		/// Re-raises a sprite change under a prefixed name, such as "sprView.sequenceSpeed", unless
		/// this item is deleted.
		/// </summary>
		private void sprViewChanged(object _sender, string _property)
		{
			if (m_deleted)
				return;
			
			Throw_OnChange(nameof (sprView) + "." + _property);
		}

		/// <summary>
		/// Deleting the sprite deletes the item that shows it.
		/// </summary>
		private void sprViewDeleted(object _sender)
		{
			DeleteItem();
		}
		
		[DataMember]
		public Guid spriteId
		{
			get => inheritItemSettings && parentItem != null ? parentItem.spriteId : (Guid)GetConfigProperty(nameof (spriteId), m_spriteId);
			
			set
			{
				if (m_locked || m_deleted || ComparePropertyValue(value, spriteId))
					return;
				
				if (inheritItemSettings)
					inheritItemSettings = false;
				
				// Only the id is stored here; m_sprView is looked up from the id in Finalise, Copy
				// and OverwriteWithModel, not in this setter.
				SetConfigProperty(nameof (spriteId), value, ref m_spriteId);
				Throw_OnChange(nameof (spriteId));
			}
		}

		[DataMember]
		public float headPosition
		{
			get => inheritItemSettings && parentItem != null ? parentItem.headPosition : (float)GetConfigProperty(nameof (headPosition), m_headPosition);
			
			set
			{
				if (m_locked || m_deleted || ComparePropertyValue(value, headPosition))
					return;
				
				if (inheritItemSettings)
					inheritItemSettings = false;
				
				SetConfigProperty(nameof (headPosition), value, ref m_headPosition);
				Throw_OnChange(nameof (headPosition));
			}
		}

		[DataMember]
		public Colour colour
		{
			get => inheritItemSettings && parentItem != null ? parentItem.colour : (Colour)GetConfigProperty(nameof (colour), m_colour);
			
			set
			{
				if (m_locked || m_deleted || ComparePropertyValue(value, colour))
					return;
				
				if (inheritItemSettings)
					inheritItemSettings = false;
				
				SetConfigProperty(nameof (colour), value, ref m_colour);
				Throw_OnChange(nameof (colour));
			}
		}

		[DataMember]
		public float rotation
		{
			get => inheritItemSettings && parentItem != null ? parentItem.rotation : (float)GetConfigProperty(nameof (rotation), m_rotation);
			
			set
			{
				if (m_locked || m_deleted || ComparePropertyValue(value, rotation))
					return;
				
				if (inheritItemSettings)
					inheritItemSettings = false;
				
				SetConfigProperty(nameof (rotation), value, ref m_rotation);
				Throw_OnChange(nameof (rotation));
			}
		}

		[DataMember]
		public float scaleX
		{
			get => inheritItemSettings && parentItem != null ? parentItem.scaleX : (float)GetConfigProperty(nameof (scaleX), m_scaleX);
			
			set
			{
				if (m_locked || m_deleted || ComparePropertyValue(value, scaleX))
					return;
				
				if (inheritItemSettings)
					inheritItemSettings = false;
				
				SetConfigProperty(nameof (scaleX), value, ref m_scaleX);
				Throw_OnChange(nameof (scaleX));
				
				// The sign drives the flip: scaleX = -2 sets flipX true, while zero or a positive
				// value sets it false. Math.Sign throws ArithmeticException for NaN.
				flipX = Math.Sign(value) < 0;
			}
		}

		[DataMember]
		public float scaleY
		{
			get => inheritItemSettings && parentItem != null ? parentItem.scaleY : (float)GetConfigProperty(nameof (scaleY), m_scaleY);
			
			set
			{
				if (m_locked || m_deleted || ComparePropertyValue(value, scaleY))
					return;
				
				if (inheritItemSettings)
					inheritItemSettings = false;
				
				SetConfigProperty(nameof (scaleY), value, ref m_scaleY);
				Throw_OnChange(nameof (scaleY));
				
				flipY = Math.Sign(value) < 0;
			}
		}
		
		public bool flipX
		{
			get => inheritItemSettings && parentItem != null ? parentItem.flipX : (bool)GetConfigProperty(nameof (flipX), m_flipX);
			
			set
			{
				if (m_locked || m_deleted || ComparePropertyValue(value, flipX))
					return;
				
				if (inheritItemSettings)
					inheritItemSettings = false;
				
				SetConfigProperty(nameof (flipX), value, ref m_flipX);
				Throw_OnChange(nameof (flipX));
				
				// Example with scaleX at 1.5: flipX = true stores true, sees sign -1 against 1 and
				// sets scaleX to -1.5. That setter then sets flipX = true again, which is
				// unchanged and returns, so the two setters stop after one round.
				if (Math.Sign(value ? -1 : 1) != Math.Sign(scaleX))
					scaleX = -scaleX;
			}
		}

		public bool flipY
		{
			get => inheritItemSettings && parentItem != null ? parentItem.flipY : (bool)GetConfigProperty(nameof (flipY), m_flipY);

			set
			{
				if (m_locked || m_deleted || ComparePropertyValue(value, flipY))
					return;

				if (inheritItemSettings)
					inheritItemSettings = false;

				SetConfigProperty(nameof (flipY), value, ref m_flipY);
				Throw_OnChange(nameof (flipY));

				// Same coupling as flipX, applied to scaleY.
				if (Math.Sign(value ? -1 : 1) != Math.Sign(scaleY))
					scaleY = -scaleY;
			}
		}
		
		[DataMember]
		public float animationFPS
		{
			get
			{
				// Precedence is the parent first, then the sprite's speed while the FPS is not
				// user-defined, then the stored value. Example: with sprite speed 15 and stored
				// 30, this returns 15 while the flag is off and 30 while it is on.
				if (inheritItemSettings && parentItem != null)
					return parentItem.animationFPS;
				
				if (!userdefined_animFPS && sprView != null)
					return sprView.sequenceSpeed;
				
				return (float)GetConfigProperty(nameof (animationFPS), m_animationFPS);
			}
			
			set
			{
				// The comparison uses the effective value, so writing the sprite's current speed
				// while the FPS follows the sprite does nothing. Any other value is stored, but it
				// stays hidden behind the sprite's speed until userdefined_animFPS is turned on.
				if (m_locked || m_deleted || ComparePropertyValue(value, animationFPS))
					return;
				
				if (inheritItemSettings)
					inheritItemSettings = false;
				
				SetConfigProperty(nameof (animationFPS), value, ref m_animationFPS);
				Throw_OnChange(nameof (animationFPS));
			}
		}
		
		[DataMember]
		public eAnimSpeedType animationSpeedType
		{
			get
			{
				if (inheritItemSettings && parentItem != null)
					return parentItem.animationSpeedType;
				
				// Uses the same precedence as animationFPS and is switched by the same flag.
				if (!userdefined_animFPS && sprView != null)
					return sprView.sequencePlaybackSpeedType;
				
				return (eAnimSpeedType)GetConfigProperty(nameof (animationSpeedType), m_animationSpeedType);
			}
			
			set
			{
				if (m_locked || m_deleted || ComparePropertyValue(value, animationSpeedType))
					return;
				
				if (inheritItemSettings)
					inheritItemSettings = false;
				
				SetConfigProperty(nameof (animationSpeedType), value, ref m_animationSpeedType);
				Throw_OnChange(nameof (animationSpeedType));
			}
		}
		
		[DataMember]
		public bool userdefined_animFPS
		{
			get => inheritItemSettings && parentItem != null ? parentItem.userdefined_animFPS :
					(bool)GetConfigProperty(nameof (userdefined_animFPS), m_userdefined_animFPS);
			
			set
			{
				if (m_locked || m_deleted || ComparePropertyValue(value, userdefined_animFPS))
					return;
				
				if (inheritItemSettings)
					inheritItemSettings = false;
				
				SetConfigProperty(nameof (userdefined_animFPS), value, ref m_userdefined_animFPS);
				Throw_OnChange(nameof (userdefined_animFPS));
				
				// Turning the flag on copies the sprite's current speed into the stored FPS, so
				// the reported value does not jump. Example: stored 30 and sprite 15 gives a
				// stored 15, still reported as 15. Turning the flag off raises animationFPS
				// because the getter goes back to the sprite's speed.
				if (userdefined_animFPS && sprView != null)
				{
					animationFPS = sprView.sequenceSpeed;
					return;
				}
				
				if (!userdefined_animFPS)
					Throw_OnChange(nameof (animationFPS));
			}
		}


		/// <summary>
		/// The two non-clone constructors set the name and latest version and call LinkProperties;
		/// the clone constructor below sets only the name.
		/// </summary>
		public GMRSpriteGraphic_Model(GMRoom_View _ownerRoom) : base(_ownerRoom)
		{
			m_modelName = "GMRSpriteGraphic";
			m_mvcversion = LatestMVCVersion;
			
			LinkProperties();
		}
		
		public GMRSpriteGraphic_Model(Guid _id, ModelManager _pModelManager, GMRoom_View _ownerRoom) : base(_id, _pModelManager, _ownerRoom)
		{
			m_modelName = "GMRSpriteGraphic";
			m_mvcversion = LatestMVCVersion;
			
			LinkProperties();
		}
		
		public GMRSpriteGraphic_Model(Guid _id, ModelManager _pModelManager, GMRSpriteGraphic_Model _cloneModel) : base(_id, _pModelManager, _cloneModel)
		{
			m_modelName = "GMRSpriteGraphic";
		}

		/// <summary>
		/// The base copy runs first; a source of another type gets nothing more. For a sprite
		/// graphic, each differing field is copied and raises a change only when _sendEvents is
		/// set. Because fields are written directly, lock and delete checks, detaching from the
		/// parent and the flip/scale coupling do not apply.
		/// </summary>
		public override void Copy(ModelBase _copyModel, bool _sendEvents = true)
		{
			base.Copy(_copyModel, _sendEvents);

			if (_copyModel is not GMRSpriteGraphic_Model _source)
				return;

			// Copy Properties
			if (m_spriteId != _source.m_spriteId)
			{
				m_spriteId = _source.m_spriteId;
				// The view is looked up again from the copied id rather than taken from the
				// source, and the event raised is spriteId, not sprView.
				m_sprView = SolbeTec.MVC.ResourceManager.RetrieveResourceView<GMSprite_View>(m_spriteId);
				if (_sendEvents)
					Throw_OnChange(nameof (spriteId));
			}

			if (m_headPosition != _source.m_headPosition)
			{
				m_headPosition = _source.m_headPosition;
				if (_sendEvents)
					Throw_OnChange(nameof (headPosition));
			}

			if (m_colour != _source.m_colour)
			{
				m_colour = _source.m_colour;
				if (_sendEvents)
					Throw_OnChange(nameof (colour));
			}

			if (m_rotation != _source.m_rotation)
			{
				m_rotation = _source.m_rotation;
				if (_sendEvents)
					Throw_OnChange(nameof (rotation));
			}

			if (m_scaleX != _source.m_scaleX)
			{
				m_scaleX = _source.m_scaleX;
				if (_sendEvents)
					Throw_OnChange(nameof (scaleX));
			}

			if (m_scaleY != _source.m_scaleY)
			{
				m_scaleY = _source.m_scaleY;
				if (_sendEvents)
					Throw_OnChange(nameof (scaleY));
			}

			if (m_flipX != _source.m_flipX)
			{
				m_flipX = _source.m_flipX;
				if (_sendEvents)
					Throw_OnChange(nameof (flipX));
			}

			if (m_flipY != _source.m_flipY)
			{
				m_flipY = _source.m_flipY;
				if (_sendEvents)
					Throw_OnChange(nameof (flipY));
			}
			
			if (m_animationFPS != _source.m_animationFPS)
			{
				m_animationFPS = _source.m_animationFPS;
				if (_sendEvents)
					Throw_OnChange(nameof (animationFPS));
			}

			if (m_animationSpeedType != _source.m_animationSpeedType)
			{
				m_animationSpeedType = _source.m_animationSpeedType;
				if (_sendEvents)
					Throw_OnChange(nameof (animationSpeedType));
			}
			
			if (m_userdefined_animFPS != _source.m_userdefined_animFPS)
			{
				m_userdefined_animFPS = _source.m_userdefined_animFPS;
				if (_sendEvents)
					Throw_OnChange(nameof (userdefined_animFPS));
			}
		}
		
		/// <summary>
		/// Runs only while inheriting from an existing parent, and copies the parent's effective
		/// values into this item's own fields. Because it reads the parent's getters, the parent's
		/// animationFPS may be its sprite's sequenceSpeed, and that derived value is what gets
		/// stored here.
		/// </summary>
		public override void CopyParent(bool _sendEvents = true)
		{
			base.CopyParent(_sendEvents);

			if (parentItem == null || !inheritItemSettings)
				return;

			// Copy Properties
			if (m_sprView != parentItem.sprView)
			{
				m_sprView = parentItem.sprView;
				if (_sendEvents)
					Throw_OnChange(nameof (sprView));
			}
			
			if (m_spriteId != parentItem.spriteId)
			{
				m_spriteId = parentItem.spriteId;
				if (_sendEvents)
					Throw_OnChange(nameof (spriteId));
			}

			if (m_headPosition != parentItem.headPosition)
			{
				m_headPosition = parentItem.headPosition;
				if (_sendEvents)
					Throw_OnChange(nameof (headPosition));
			}

			if (m_colour != parentItem.colour)
			{
				m_colour = parentItem.colour;
				if (_sendEvents)
					Throw_OnChange(nameof (colour));
			}

			if (m_rotation != parentItem.rotation)
			{
				m_rotation = parentItem.rotation;
				if (_sendEvents)
					Throw_OnChange(nameof (rotation));
			}

			if (m_scaleX != parentItem.scaleX)
			{
				m_scaleX = parentItem.scaleX;
				if (_sendEvents)
					Throw_OnChange(nameof (scaleX));
			}

			if (m_scaleY != parentItem.scaleY)
			{
				m_scaleY = parentItem.scaleY;
				if (_sendEvents)
					Throw_OnChange(nameof (scaleY));
			}

			if (m_flipX != parentItem.flipX)
			{
				m_flipX = parentItem.flipX;
				if (_sendEvents)
					Throw_OnChange(nameof (flipX));
			}

			if (m_flipY != parentItem.flipY)
			{
				m_flipY = parentItem.flipY;
				if (_sendEvents)
					Throw_OnChange(nameof (flipY));
			}
			
			if (m_animationFPS != parentItem.animationFPS)
			{
				m_animationFPS = parentItem.animationFPS;
				if (_sendEvents)
					Throw_OnChange(nameof (animationFPS));
			}

			if (m_animationSpeedType != parentItem.animationSpeedType)
			{
				m_animationSpeedType = parentItem.animationSpeedType;
				if (_sendEvents)
					Throw_OnChange(nameof (animationSpeedType));
			}
			
			if (m_userdefined_animFPS != parentItem.userdefined_animFPS)
			{
				m_userdefined_animFPS = parentItem.userdefined_animFPS;
				if (_sendEvents)
					Throw_OnChange(nameof (userdefined_animFPS));
			}
		}

		/// <summary>
		/// Copies the same fields as Copy but raises no events; each differing field is added to
		/// _changeList as a ModelPropertyChange for the caller.
		/// </summary>
		internal override void OverwriteWithModel(ModelBase _copyModel, List<ModelPropertyChange> _changeList)
		{
			base.OverwriteWithModel(_copyModel, _changeList);

			if (_copyModel is not GMRSpriteGraphic_Model _source)
				return;

			if (m_spriteId != _source.m_spriteId)
			{
				m_spriteId = _source.m_spriteId;
				m_sprView = SolbeTec.MVC.ResourceManager.RetrieveResourceView<GMSprite_View>(m_spriteId);
				_changeList.Add(new ModelPropertyChange(this, nameof (spriteId)));
			}

			if (m_headPosition != _source.m_headPosition)
			{
				m_headPosition = _source.m_headPosition;
				_changeList.Add(new ModelPropertyChange(this, nameof (headPosition)));
			}

			if (m_colour != _source.m_colour)
			{
				m_colour = _source.m_colour;
				_changeList.Add(new ModelPropertyChange(this, nameof (colour)));
			}

			if (m_rotation != _source.m_rotation)
			{
				m_rotation = _source.m_rotation;
				_changeList.Add(new ModelPropertyChange(this, nameof (rotation)));
			}

			if (m_scaleX != _source.m_scaleX)
			{
				m_scaleX = _source.m_scaleX;
				_changeList.Add(new ModelPropertyChange(this, nameof (scaleX)));
			}

			if (m_scaleY != _source.m_scaleY)
			{
				m_scaleY = _source.m_scaleY;
				_changeList.Add(new ModelPropertyChange(this, nameof (scaleY)));
			}

			if (m_flipX != _source.m_flipX)
			{
				m_flipX = _source.m_flipX;
				_changeList.Add(new ModelPropertyChange(this, nameof (flipX)));
			}

			if (m_flipY != _source.m_flipY)
			{
				m_flipY = _source.m_flipY;
				_changeList.Add(new ModelPropertyChange(this, nameof (flipY)));
			}
			
			if (m_animationFPS != _source.m_animationFPS)
			{
				m_animationFPS = _source.m_animationFPS;
				_changeList.Add(new ModelPropertyChange(this, nameof (animationFPS)));
			}

			if (m_animationSpeedType != _source.m_animationSpeedType)
			{
				m_animationSpeedType = _source.m_animationSpeedType;
				_changeList.Add(new ModelPropertyChange(this, nameof (animationSpeedType)));
			}
			
			if (m_userdefined_animFPS != _source.m_userdefined_animFPS)
			{
				m_userdefined_animFPS = _source.m_userdefined_animFPS;
				_changeList.Add(new ModelPropertyChange(this, nameof (userdefined_animFPS)));
			}
		}

		/// <summary>
		/// These overrides pass straight to the base; this type adds no collection or sub-model
		/// handling of its own.
		/// </summary>
		public override List<ModelBase> AllSubMVCModels()
		{
			return base.AllSubMVCModels();
		}

		protected override void CreateController()
		{
			m_controller = this.CreateAccess(typeof (GMRSpriteGraphic_Controller));
		}

		protected override void CreateView()
		{
			m_view = this.CreateAccess(typeof (GMRSpriteGraphic_View));
		}

		internal override void DeleteMVCObjectReferences()
		{
			base.DeleteMVCObjectReferences();
		}

		internal override void DestroyMVCObjectReferences()
		{
			base.DestroyMVCObjectReferences();
		}

		internal override void DisposeMVCObjectReferences()
		{
			base.DisposeMVCObjectReferences();
		}

		internal override void PushConfig_Collections(string _configName)
		{
			base.PushConfig_Collections(_configName);
		}

		internal override void PopConfig_Collections()
		{
			base.PopConfig_Collections();
		}

		/// <summary>
		/// Left empty, so this model contributes nothing when configs are applied.
		/// </summary>
		protected override void MVCConfigsFunction(System.Reflection.MethodBase _method, object[] _params)
		{
			
		}
		
		/// <summary>
		/// Left empty, so this model adds no sub-model deltas.
		/// </summary>
		protected override void AddSubMVCDeltas(Dictionary<string, Dictionary<Guid, ConfigDelta>> _configDeltas)
		{
			
		}

		/// <summary>
		/// Looks up m_sprView from the effective spriteId, which is the parent's while inheriting,
		/// before base finalisation runs. LinkProperties runs here only when m_loaded is false.
		/// </summary>
		public override void Finalise()
		{
			m_sprView = SolbeTec.MVC.ResourceManager.RetrieveResourceView<GMSprite_View>(spriteId);
			
			if (!m_loaded)
				LinkProperties();
			
			base.Finalise();
		}

		public override void FixDeprecatedValues()
		{
			// Converts a deprecated frameIndex into headPosition through the sprite. This needs
			// m_sprView already resolved, as Finalise does; without it the old value is left
			// unconverted. The write goes through the headPosition setter, so it detaches the item
			// from its parent and is ignored while locked.
			if (HasExtensionData(nameof (OriginalFormat.frameIndex)) && m_sprView != null)
			{
				OriginalFormat _format = ParseExtensionData(typeof (OriginalFormat), GetType()) as OriginalFormat;
				headPosition = m_sprView.GetHeadAtFrameIndex(_format.frameIndex);
			}
			
			base.FixDeprecatedValues();
		}

		private void LinkProperties()
		{
		}

		public GMRSpriteGraphic_Model Clone() => (GMRSpriteGraphic_Model)base.Clone();

		/// <summary>
		/// While the FPS follows the sprite, a change to sequenceSpeed or sequencePlaybackSpeedType
		/// changes the reported animationFPS or animationSpeedType. In that case the item is marked
		/// dirty and those changes are raised before the raw change is forwarded.
		/// </summary>
		public void SprViewChanged(object _sender, string _property)
		{
			if (!userdefined_animFPS)
			{
				if (_property == nameof (GMSprite_View.sequenceSpeed))
				{
					Dirty = true;
					Throw_OnChange(nameof (animationFPS));
				}
				
				if (_property == nameof (GMSprite_View.sequencePlaybackSpeedType))
				{
					Dirty = true;
					Throw_OnChange(nameof (animationSpeedType));
				}
			}
			
			sprViewChanged(_sender, _property);
		}
		
		/// <summary>
		/// Non-sprite controllers are ignored. Every write goes through a setter, so each one is
		/// skipped when locked, deleted or unchanged, and each detaches this item from its parent;
		/// the scale writes also set flipX and flipY from their signs.
		/// </summary>
		public void CopyGraphicSettings(GMRItem_Controller _copyItem)
		{
			if (_copyItem is not GMRSpriteGraphic_Controller _copySprite)
				return;
			
			// sprView is set first because the userdefined_animFPS setter reads it when it copies
			// the sprite's speed into the FPS.
			sprView             = _copySprite.sprView;
			x                   = _copySprite.x;
			y                   = _copySprite.y;
			scaleX              = _copySprite.scaleX;
			scaleY              = _copySprite.scaleY;
			rotation            = _copySprite.rotation;
			headPosition        = _copySprite.headPosition;
			// This must come after userdefined_animFPS is copied: switching the flag on seeds the
			// FPS from the sprite's speed, which would overwrite a copied FPS.
			userdefined_animFPS = _copySprite.userdefined_animFPS;
			animationFPS        = _copySprite.animationFPS;
			// The colour is copied into a new Colour rather than sharing the source's instance.
			colour              = new Colour(_copySprite.colour);
		}
	}
}
