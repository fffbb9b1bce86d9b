/*
 * Holds a room background layer's sprite, colour, offset, tiling, scroll speed, stretch and
 * animation settings. Each property getter returns the inherited background layer's value when
 * inheritLayerSettings is set and such a layer exists, and its own field otherwise. Each setter
 * first breaks inheritance whenever an inherited background layer exists, then stores the value
 * and raises a change. Assigning a sprite to an active layer also sets colour to UInt32.MaxValue,
 * and copies the sprite's playback speed unless the user has fixed it. After deserialisation the
 * layer refreshes inheritance, passes its reference patches to its parent, drops bad references
 * and then listens to its sprite.
 */
using System;
using System.Runtime.Serialization;
using Newtonsoft.Json;
using SolbeTec.Inspector23;
using SolbeTec.ResourcesNOV23.FastSerialisation;

namespace SolbeTec.ResourcesNOV23
{
	/// <summary>
	/// A GMRLayer subclass that adds a Background
	/// </summary>
	[DataContract]
    public class GMRBackgroundLayer : GMRLayer
    {
		/// <summary>
		/// This is null both when there is no inherited layer and when the inherited layer is not a
		/// background layer; either way, every getter falls back to this layer's own field.
		/// </summary>
		private GMRBackgroundLayer inheritedBackgroundLayer { get { return this.inheritedLayer as GMRBackgroundLayer; } }

		#region Serialised Properties

		/// <summary>
		/// The background sprite.
		/// </summary>
		[DataMember]
		[CanInherit]
		[InspectableAssetRef( typeof(GMSprite), "Inspector_AssetRefFW", Sticky=true, Order=2 )]
		[JsonConverter(typeof(ResourceLinkConverter))]
		[GMSCLibrary23.GMSCSymbolicLink(typeof(ResourceSymbolicLink))]
		public GMSprite spriteId
		{
			// Reads the inherited value only when both conditions hold. For example, with
			// inheritLayerSettings true but an inherited asset layer, the cast gives null and the
			// getter returns mSprite.
			get { return ( !inheritLayerSettings || inheritedBackgroundLayer == null ? GetValue( mSprite, "spriteId" ) : inheritedBackgroundLayer.spriteId ); }
			set 
			{
				// Inheritance is broken on any assignment while an inherited background layer
				// exists, even if inheritLayerSettings is already false. This keeps the new value
				// from being hidden by the inherited one.
				if( inheritedBackgroundLayer != null )
					BreakInheritance( false );
				
				// The previous sprite is captured before the reference changes, so SetListener can
				// move the listeners from it to the new sprite.
				GMSprite oldSprite = mSprite;
				UpdateResourceReference( value, ref mSprite, "spriteId" );
				// Listeners follow mSprite, the layer's own field, and not an inherited sprite.
				SetListener( oldSprite );
				// If we're assigning a sprite then we must be active and therefore visible
				if( value != null && this.State == ResourceState.Active )
					colour = UInt32.MaxValue;
				// The speed is taken from value, the sprite just assigned. Setting animationFPS
				// and animationSpeedType through their setters raises a change for each of them.
				if( !userdefinedAnimFPS && value != null && this.State == ResourceState.Active )
				{
					GMSprite sprite = value as GMSprite;
					animationFPS = sprite.sequence.playbackSpeed;
					animationSpeedType = sprite.sequence.playbackSpeedType;
				}
		 	}
		}
		private GMSprite mSprite;
		
		/// <summary>
		/// Sets up listener for resource changes.
		/// </summary>
		/// <param name="oldSprite">The previous sprite</param>
		private void SetListener( GMSprite oldSprite )
		{
			// Changes to the sprite's frames and to its name both go to the same handler. Either
			// change therefore reaches watchers of this layer.
			SetReferencedResourceListener( oldSprite, mSprite, SpriteChanged_frames, "frames" );
			SetReferencedResourceListener( oldSprite, mSprite, SpriteChanged_frames, "name" );
		}
		private void SpriteChanged_frames( object _sender, string _property )
		{
			// The sprite property name is prefixed, so watchers see names such as
			// "spriteId.frames" or "spriteId.name".
			Throw_Change( "spriteId." + _property, null, false );
		}
		
		/// <summary>
		/// The background colour.
		/// </summary>
		[DataMember]
		[CanInherit]
		[Inspectable("RoomProperties_Colour", CustomLayout="Inspector_Colour", Category="Inspector_Category_Properties", Order=100 )]
		public UInt32 colour
		{
			get { return ( !inheritLayerSettings || inheritedBackgroundLayer == null ? GetValue( mColour, "colour" ) : inheritedBackgroundLayer.colour ); }
			set
			{
				if( inheritedBackgroundLayer != null )
					BreakInheritance( false );
				SetValueAndThrowChange( value, ref mColour, "colour" );
			}
		}
		/// <summary>
		/// This default stays in place until a sprite is assigned to an active layer or the user
		/// sets a colour.
		/// </summary>
		private UInt32 mColour = 0xFF181818;

		/// <summary>
		/// The background x position.
		/// </summary>
		[DataMember]
		[CanInherit]
		[Inspectable("Inspector_Offset", FieldName="Inspector_Field_X", Category="Inspector_Category_Properties", Order=140 )]
		public int x
		{
			get { return ( !inheritLayerSettings || inheritedBackgroundLayer == null ? GetValue( mX, "x" ) : inheritedBackgroundLayer.x ); }
			set
			{
				if( inheritedBackgroundLayer != null )
					BreakInheritance( false );
				SetValueAndThrowChange( value, ref mX, "x" );
			}
		}
		private int mX;

		/// <summary>
		/// The background y position.
		/// </summary>
		[DataMember]
		[CanInherit]
		[Inspectable("Inspector_Offset", FieldName="Inspector_Field_Y", Category="Inspector_Category_Properties", Order=150 )]
		public int y
		{
			get { return ( !inheritLayerSettings || inheritedBackgroundLayer == null ? GetValue( mY, "y" ) : inheritedBackgroundLayer.y ); }
			set
			{
				if( inheritedBackgroundLayer != null )
					BreakInheritance( false );
				SetValueAndThrowChange( value, ref mY, "y" );
			}
		}
		private int mY;

		/// <summary>
		/// True if the background is to tile horizontally.
		/// </summary>
		[DataMember]
		[CanInherit]
		[Inspectable("BackgroundLayer_HTile", Category="Inspector_Category_Properties", Order=110 )]
		public bool htiled
		{
			get { return ( !inheritLayerSettings || inheritedBackgroundLayer == null ? GetValue( mHtiled, "htiled" ) : inheritedBackgroundLayer.htiled ); }
			set
			{
				if( inheritedBackgroundLayer != null )
					BreakInheritance( false );
				SetValueAndThrowChange( value, ref mHtiled, "htiled" );
			}
		}
		private bool mHtiled;

		/// <summary>
		/// True if the background is to tile vertically.
		/// </summary>
		[DataMember]
		[CanInherit]
		[Inspectable("BackgroundLayer_VTile", Category="Inspector_Category_Properties", Order=120, SameLine=true )]
		public bool vtiled
		{
			get { return ( !inheritLayerSettings || inheritedBackgroundLayer == null ? GetValue( mVtiled, "vtiled" ) : inheritedBackgroundLayer.vtiled ); }
			set
			{
				if( inheritedBackgroundLayer != null )
					BreakInheritance( false );
				SetValueAndThrowChange( value, ref mVtiled, "vtiled" );
			}
		}
		private bool mVtiled;

		/// <summary>
		/// The background x speed.
		/// </summary>
		[DataMember]
		[CanInherit]
		[Inspectable("RoomProperties_Speed", FieldName="Inspector_Field_X", Category="Inspector_Category_Properties", Order=160 )]
		public float hspeed
		{
			get { return ( !inheritLayerSettings || inheritedBackgroundLayer == null ? GetValue( mHspeed, "hspeed" ) : inheritedBackgroundLayer.hspeed ); }
			set
			{
				if( inheritedBackgroundLayer != null )
					BreakInheritance( false );
				SetValueAndThrowChange( value, ref mHspeed, "hspeed" );
			}
		}
		private float mHspeed;

		/// <summary>
		/// The background y speed.
		/// </summary>
		[DataMember]
		[CanInherit]
		[Inspectable("RoomProperties_Speed", FieldName="Inspector_Field_Y", Category="Inspector_Category_Properties", Order=170 )]
		public float vspeed
		{
			get { return ( !inheritLayerSettings || inheritedBackgroundLayer == null ? GetValue( mVspeed, "vspeed" ) : inheritedBackgroundLayer.vspeed ); }
			set
			{
				if( inheritedBackgroundLayer != null )
					BreakInheritance( false );
				SetValueAndThrowChange( value, ref mVspeed, "vspeed" );
			}
		}
		private float mVspeed;

		/// <summary>
		/// True if the background is to stretch to fit the room.
		/// </summary>
		[DataMember]
		[CanInherit]
		[Inspectable("BackgroundLayer_Stretch", Category="Inspector_Category_Properties", Order=130 )]
		public bool stretch
		{
			get { return ( !inheritLayerSettings || inheritedBackgroundLayer == null ? GetValue( mStretch, "stretch" ) : inheritedBackgroundLayer.stretch ); }
			set
			{
				if( inheritedBackgroundLayer != null )
					BreakInheritance( false );
				SetValueAndThrowChange( value, ref mStretch, "stretch" );
			}
		}
		private bool mStretch;

		/// <summary>
		/// The background animation playback speed.
		/// </summary>
		[DataMember]
		[CanInherit]
		[Inspectable("GraphicProperties_AnimationSpeed", Category="Inspector_Category_Properties", Order=180 )]
		public float animationFPS
		{
			get { return ( !inheritLayerSettings || inheritedBackgroundLayer == null ? GetValue( mAnimationFPS, "animationFPS" ) : inheritedBackgroundLayer.animationFPS ); }
			set
			{
				if( inheritedBackgroundLayer != null )
					BreakInheritance( false );
				SetValueAndThrowChange( value, ref mAnimationFPS, "animationFPS" );
			}
		}
		/// <summary>
		/// This default applies until a sprite assignment or a cleared userdefinedAnimFPS copies
		/// the sprite's playback speed.
		/// </summary>
		private float mAnimationFPS = 15.0f;

		/// <summary>
		/// The unit of the background animation playback speed.
		/// </summary>
		[DataMember]
		[CanInherit]
		[Inspectable("Inspector_TimeUnits", Category="Inspector_Category_Properties", Order=190 )]
		public eAnimSpeedType animationSpeedType
		{
			get { return ( !inheritLayerSettings || inheritedBackgroundLayer == null ? GetValue( mAnimationSpeedType, "animationSpeedType" ) : inheritedBackgroundLayer.animationSpeedType ); }
			set
			{
				if( inheritedBackgroundLayer != null )
					BreakInheritance( false );
				SetValueAndThrowChange( value, ref mAnimationSpeedType, "animationSpeedType" );
			}
		}
		private eAnimSpeedType mAnimationSpeedType;

		/// <summary>
		/// True if the user has defined the fps of the animation and False if it has inherited the animation FPS from the sprite  
		/// </summary>
		[DataMember]
		[CanInherit]
		[Inspectable("", CustomLayout="Inspector_LockCheckbox", Category="Inspector_Category_Properties", SameLine=true, Order=185 )]
		public bool userdefinedAnimFPS
		{
			// The lock flag is itself inheritable. While inheriting, the spriteId setter's check
			// reads the value of the layer being inherited from.
			get { return ( !inheritLayerSettings || inheritedBackgroundLayer == null ? GetValue( mUserdefinedAnimFPS, "userdefinedAnimFPS" ) : inheritedBackgroundLayer.userdefinedAnimFPS ); }
			set
			{
				if( inheritedBackgroundLayer != null )
					BreakInheritance( false );
				SetValueAndThrowChange( value, ref mUserdefinedAnimFPS, "userdefinedAnimFPS" );
				// Clearing the lock copies the speed and unit from the sprite again, using the
				// spriteId getter. Setting the lock to true leaves animationFPS and
				// animationSpeedType as they are. Nothing is copied while the layer is inactive or
				// has no sprite.
				if( (value == false) && (spriteId != null) && (this.State == ResourceState.Active) )
				{
					animationFPS = spriteId.sequence.playbackSpeed;
					animationSpeedType = spriteId.sequence.playbackSpeedType;
				}
			}
		}
		private bool mUserdefinedAnimFPS = false;

		#endregion //Serialised Properties

		/// <summary>
		/// Sets up the object after deserialisation.
		/// </summary>
		public override void PostDeserialise( GMProject _project )
		{
			// The base setup runs first. Inheritance is updated next, so that the getters resolve
			// against the inherited layer before references are checked and listeners are
			// attached.
			base.PostDeserialise( _project );

			// SetListener(null), called at the end of this method, passes no old sprite. It
			// therefore only attaches the listeners to the deserialised mSprite.
			UpdateInheritance();

			// Patch back id references
			parent?.m_refPatchList.AddRange( m_refPatchList );

			// Remove any bad elements.
			RemoveBadReferences();
			
			// Setup listener for sprite resource changes
			SetListener( null );
		}
    }
}
