/*
 * A sprite placed on a room asset layer, whose sprite, frame, rotation, scale, flip, animation
 * speed and colour can each be read from a same-named item on the inherited layer.
 * UpdateInheritance finds that item and switches inheritance on; while it is on, every getter
 * returns the inherited item's value instead of the local field. Setters write the local field and
 * raise a change. Flip is not stored on its own but derived from the sign of scaleX and scaleY,
 * and selected changes on the referenced sprite are relayed as spriteId.* notifications.
 */
using GMSCLibrary23;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using SolbeTec.Inspector23;
using static SolbeTec.ResourcesAUG23.GMSprite;

namespace SolbeTec.ResourcesAUG23
{
	[DataContract]
	public class GMRSpriteGraphic : GMRItem
	{
		private GMSprite mSprite = null;
		private float mHeadPosition = 0;
		private float mRotation = 0;
		private float mScaleX = 1.0f;
		private float mScaleY = 1.0f;
		private float mAnimationSpeed = 1.0f;
		private UInt32 mColour = 0xFFFFFFFF;

		[DataMember]
		[CanInherit]
		[InspectableAssetRef(typeof(GMSprite), nameof(Inspector_AssetRefFW), Sticky = true, HasDefault = false, Order = 10)]
		[JsonConverter(typeof(ResourceLinkConverter))]
		[SymbolicLink(typeof(FastSerialisation.ResourceSymbolicLink))]
		public GMSprite spriteId
		{
			get
			{
				if (!inheritItemSettings || inheritedSprite == null)
				{
					return GetValue(this.mSprite);
				}
				// Reads the parent's property, so the sprite is taken from further along the chain
				// when the parent itself inherits.
				return inheritedSprite.spriteId;
			}
			set
			{
				// Every setter here calls BreakInheritance before storing whenever an inherited
				// item exists, even if inheritItemSettings is currently off.
				if (inheritedSprite != null) { BreakInheritance(); }
				DeleteOnNullId(value);
				// The previous sprite is captured before UpdateResourceReference replaces mSprite,
				// so the listener can be moved from the old sprite to the new one.
				var oldSprite = mSprite;
				this.UpdateResourceReference(value, ref mSprite);
				SetReferencedResourceListener(oldSprite, mSprite, SpriteChanged);
			}
		}

		/// <summary>
		/// Relays only origin and name changes of the referenced sprite, with a prefix; e.g. a
		/// sprite rename is raised as "spriteId.name" with a null object and false as the last
		/// argument. Every other sprite property is ignored.
		/// </summary>
		private void SpriteChanged(object _sender, string _property)
		{
			switch (_property)
			{
				case nameof(GMSprite.xorigin):
				case nameof(GMSprite.yorigin):
				case nameof(GMSprite.name):
					Throw_Change(nameof(spriteId) + '.' + _property, null, false);
					break;
			}
		}

		[DataMember]
		[CanInherit]
		[Inspectable("GraphicProperties_FrameIndex", Category = nameof(Inspector_Category_Properties), Order = 200)]
		public float headPosition
		{
			get
			{
				if (!inheritItemSettings || inheritedSprite == null)
				{
					return GetValue(this.mHeadPosition);
				}
				return inheritedSprite.headPosition;
			}
			set
			{
				if (inheritedSprite != null) { BreakInheritance(); }
				SetValueAndThrowChange(value, ref mHeadPosition);
			}
		}

		[DataMember]
		[CanInherit]
		[Inspectable("InstanceProperties_Rotation", CustomLayout = nameof(Inspector_RotationGadget), Category = nameof(Inspector_Category_Properties), Order = 140)]
		public float rotation
		{
			get
			{
				if (!inheritItemSettings || inheritedSprite == null)
				{
					return this.GetValue(this.mRotation);
				}
				return inheritedSprite.rotation;
			}
			set
			{
				if (inheritedSprite != null) { BreakInheritance(); }
				this.SetValueAndThrowChange(value, ref mRotation);
			}
		}

		/// <summary>
		/// Has no DataMember attribute: flipping exists only as the sign of scaleX, so a flipped
		/// sprite is saved as a negative scale.
		/// </summary>
		public bool flipX 
		{ 
			get
			{
				if (inheritItemSettings && inheritedSprite != null)
				{
					return inheritedSprite.flipX;
				}
				return Math.Sign(scaleX) < 0;
			}
			set
			{
				if (inheritedSprite != null) { BreakInheritance(); }
				// true maps to -1 and false to 1; e.g. scaleX 2 with flipX set to true compares 1
				// with -1, so scaleX becomes -2, while setting true again on -2 changes nothing.
				if ((value ? -1 : 1) != Math.Sign(scaleX))
				{
					scaleX = -scaleX;
					// Explicitly throw flip change, otherwise someone might not notice scaleX change
					Throw_Change(nameof(flipX));
				}
			}
		}
		/// <summary>
		/// Mirrors flipX on the vertical axis, reading and negating the sign of scaleY.
		/// </summary>
		public bool flipY 
		{ 
			get
			{
				if (inheritItemSettings && inheritedSprite != null)
				{
					return inheritedSprite.flipY;
				}
				return Math.Sign(scaleY) < 0;
			}
			set
			{
				if (inheritedSprite != null) { BreakInheritance(); }
				if ((value ? -1 : 1) != Math.Sign(scaleY))
				{
					scaleY = -scaleY;
					// explicitly throw flip change
					Throw_Change(nameof(flipY));
				}
			}
		}

		[DataMember]
		[CanInherit]
		[InspectableRange(LocalisedName = nameof(GMLocalisedStrings.CanvasItem_Scale), FieldName = IField.X, Category = nameof(Inspector_Category_Properties), MinRange = -99999,  MaxRange = 99999, Order = 120)]
		public float scaleX
		{
			get
			{
				if (!inheritItemSettings || inheritedSprite == null)
				{
					return this.GetValue(this.mScaleX);
				}
				return inheritedSprite.scaleX;
			}
			set
			{
				if (inheritedSprite != null) { BreakInheritance(); }
				// The old field value is read before the write so a sign change can be detected;
				// e.g. 1.5 to -1.5 also raises flipX, while 1.5 to 3 does not.
				var oldScaleX = mScaleX;
				// explicitly throw flip change if sign changed
				if (SetValueAndThrowChange(value, ref mScaleX) && Math.Sign(oldScaleX) != Math.Sign(mScaleX))
				{
					Throw_Change(nameof(flipX));
				}
			}
		}

		[DataMember]
		[CanInherit]
		[InspectableRange(LocalisedName = nameof(GMLocalisedStrings.CanvasItem_Scale), FieldName = IField.Y, Category = nameof(Inspector_Category_Properties), MinRange = -99999,  MaxRange = 99999, Order = 130)]
		public float scaleY
		{
			get
			{
				if (!inheritItemSettings || inheritedSprite == null)
				{
					return this.GetValue(this.mScaleY);
				}
				return inheritedSprite.scaleY;
			}
			set
			{
				if (inheritedSprite != null) { BreakInheritance(); }
				var oldScaleY = mScaleY;
				// explicitly throw flip change if sign changed
				if (SetValueAndThrowChange(value, ref mScaleY) && Math.Sign(oldScaleY) != Math.Sign(mScaleY))
				{
					Throw_Change(nameof(flipY));
				}
			}
		}

		[DataMember]
		[CanInherit]
		[InspectableRange(

			LocalisedName = nameof(GMLocalisedStrings.GraphicProperties_AnimationSpeed),
			Category = nameof(Inspector_Category_Properties),
			MinRange = -99,
			MaxRange = 99,
			StepIncrement = 0.1f,
			Order = 210
		)]
		public float animationSpeed
		{
			get
			{
				// Same rule as the other getters, written with the condition inverted.
				if (inheritItemSettings && inheritedSprite != null)
				{
					return inheritedSprite.animationSpeed;
				}
				return this.GetValue(this.mAnimationSpeed);
			}
			set
			{
				if (inheritedSprite != null) { BreakInheritance(); }
				SetValueAndThrowChange(value, ref mAnimationSpeed);
			}
		}
		[DataMember]
		[CanInherit]
		[Inspectable("RoomProperties_Colour", CustomLayout = "Inspector_Colour", Category = nameof(Inspector_Category_Properties), Order = 150)]
		public UInt32 colour
		{
			get
			{
				if (!inheritItemSettings || inheritedSprite == null)
				{
					return this.GetValue(this.mColour);
				}
				return inheritedSprite.colour;
			}
			set
			{
				if (inheritedSprite != null) { BreakInheritance(); }
				SetValueAndThrowChange(value, ref mColour);
			}
		}

		/// <summary>
		/// Null when there is no inherited item or it is not a sprite graphic, which makes every
		/// getter fall back to its local field.
		/// </summary>
		private GMRSpriteGraphic inheritedSprite
		{
			get
			{
				return inheritedItem as GMRSpriteGraphic;
			}
		}

		public override void UpdateInheritance()
		{
			// Does nothing unless the item is in the Active state.
			if (ResourceState.Active != State) { return; }
			base.UpdateInheritance();
			// Find a sprite to inherit settings from if it hasn't already been found
			if (inheritedItemId == null)
			{
				// Matches by name among the assets of the owner layer's inherited layer; stays
				// null if the owner layer or its inherited layer is missing, is not an asset
				// layer, or no name matches.
				inheritedItemId = (OwnerLayer?.inheritedLayer as GMRAssetLayer)?.assets.Find(x => x.name == name);
			}
			// Only switches inheritItemSettings on, and only when the owning layer inherits its
			// settings too; nothing here switches it off.
			if (inheritedItem != null && OwnerLayer?.inheritLayerSettings == true)
			{
				inheritItemSettings = true;
			}
		}

		public override void PostDeserialise(GMProject _project)
		{
			base.PostDeserialise(_project);
			// Subscribes SpriteChanged to the loaded sprite, with no old sprite to detach.
			SetReferencedResourceListener(null, mSprite, SpriteChanged);
			// Also hands this item's pending reference patches to the parent's list.
			parent?.m_refPatchList.AddRange(m_refPatchList);
		}

		public override void PostImport(GMProject _project)
		{
			base.PostImport(_project);
			// Runs the same null-sprite check the setter makes on each assignment, here on the
			// effective sprite after import.
			DeleteOnNullId(spriteId);
		}
	} // end of class
}
