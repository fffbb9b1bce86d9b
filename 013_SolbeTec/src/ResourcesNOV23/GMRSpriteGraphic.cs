/*
 * Models a sprite placed on a room asset layer, whose settings can come from the item with the
 * same name on an inherited layer. Each inheritable getter returns the inherited item's value
 * while inheritItemSettings is on and that item is a sprite graphic; each setter calls
 * BreakInheritance first whenever such an item exists. The flip flags are not stored: they are
 * read from the sign of the scales, and the flip and scale setters raise each other's change
 * names. The referenced sprite is watched so that changes to its origin or name are passed on as
 * changes of this item.
 */
using GMSCLibrary23;
using Newtonsoft.Json;
using System.Runtime.Serialization;
using SolbeTec.Inspector23;

namespace SolbeTec.ResourcesNOV23
{
	[DataContract]
	public class GMRSpriteGraphic : GMRItem
	{
		private GMSprite mSprite;
		
		/// <summary>
		/// Null when the inherited item is not a sprite graphic, and then every getter reads this
		/// item's own fields.
		/// </summary>
		private GMRSpriteGraphic inheritedSprite => inheritedItem as GMRSpriteGraphic;

		[DataMember]
		[CanInherit]
		[InspectableAssetRef(typeof(GMSprite), "Inspector_AssetRefFW", Sticky = true, HasDefault = false, Order = 10)]
		[JsonConverter(typeof(ResourceLinkConverter))]
		[GMSCSymbolicLink(typeof(SolbeTec.ResourcesNOV23.FastSerialisation.ResourceSymbolicLink))]
		public GMSprite spriteId
		{
			// When inheriting, the parent's getter is used, so the lookup follows the parent's own
			// inheritance up through every level.
			get => inheritItemSettings && inheritedSprite != null 
				? GetValue(inheritedSprite.spriteId)
				: GetValue(mSprite);
			set
			{
				if (inheritedSprite != null) BreakInheritance();
				DeleteOnNullId(value);
				// The old sprite is kept so that SetReferencedResourceListener can move
				// SpriteChanged from the old sprite to the new one after the reference is updated.
				var oldSprite = mSprite;
				this.UpdateResourceReference(value, ref mSprite);
				SetReferencedResourceListener(oldSprite, mSprite, SpriteChanged);
			}
		}

		private void SpriteChanged(object _sender, string _property)
		{
			// Only origin and name changes are forwarded, under names such as "spriteId.xorigin",
			// with false passed as the third argument.
			if (_property == "xorigin" || _property == "yorigin" || _property == "name")
			{
				Throw_Change("spriteId." + _property, null, false);
			}
		}

		private float mHeadPosition;
		[DataMember]
		[CanInherit]
		[Inspectable("GraphicProperties_FrameIndex", Category = "Inspector_Category_Properties", Order = 200)]
		public float headPosition
		{
			get => inheritItemSettings && inheritedSprite != null
				? inheritedSprite.headPosition
				: GetValue(mHeadPosition);
			set
			{
				if (inheritedSprite != null) BreakInheritance();
				SetValueAndThrowChange(value, ref mHeadPosition);
			}
		}

		private float mRotation;
		[DataMember]
		[CanInherit]
		[Inspectable("InstanceProperties_Rotation", CustomLayout = "Inspector_RotationGadget", Category = "Inspector_Category_Properties", Order = 140)]
		public float rotation
		{
			get => inheritItemSettings && inheritedSprite != null
				? inheritedSprite.rotation
				: GetValue(mRotation);
			set
			{
				if (inheritedSprite != null) BreakInheritance();
				SetValueAndThrowChange(value, ref mRotation);
			}
		}

		public bool flipX
		{
			// Math.Sign of 0 is 0, so a zero scale reads as not flipped.
			get => inheritItemSettings && inheritedSprite != null
				? inheritedSprite.flipX
				: (System.Math.Sign(scaleX) < 0);
			set
			{
				if (inheritedSprite != null) BreakInheritance();
				// Example: setting flipX to true while scaleX is 2 compares -1 with 1, so scaleX
				// becomes -2; setting it to true again compares -1 with -1 and does nothing.
				if ((value ? -1 : 1) != System.Math.Sign(scaleX))
				{
					// This goes through the scaleX setter, so the new scale is stored and its own
					// change handling runs before flipX is raised here.
					scaleX = -scaleX;
					Throw_Change("flipX");
				}
			}
		}

		public bool flipY
		{
			get => inheritItemSettings && inheritedSprite != null
				? inheritedSprite.flipY
				: (System.Math.Sign(scaleY) < 0);
			set
			{
				if (inheritedSprite != null) BreakInheritance();
				if ((value ? -1 : 1) != System.Math.Sign(scaleY))
				{
					scaleY = -scaleY;
					Throw_Change("flipY");
				}
			}
		}

		private float mScaleX = 1.0f;
		[DataMember]
		[CanInherit]
		[InspectableRange(LocalisedName = "CanvasItem_Scale", FieldName = "Inspector_Field_X", Category = "Inspector_Category_Properties", MinRange = -99999.0f, MaxRange = 99999.0f, Order = 120)]
		public float scaleX
		{
			get => inheritItemSettings && inheritedSprite != null
				? inheritedSprite.scaleX
				: GetValue(mScaleX);
			set
			{
				if (inheritedSprite != null) BreakInheritance();
				float oldValue = mScaleX;
				// The sign test runs only when SetValueAndThrowChange returns true. Going from 1.0
				// to -0.5 changes the sign from 1 to -1 and also raises flipX; going from 1.0 to
				// 3.0 does not.
				if (SetValueAndThrowChange(value, ref mScaleX)) {
					if (System.Math.Sign(oldValue) != System.Math.Sign(mScaleX)) Throw_Change("flipX");
				}
			}
		}
		private float mScaleY = 1.0f;
		[DataMember]
		[CanInherit]
		[InspectableRange(LocalisedName = "CanvasItem_Scale", FieldName = "Inspector_Field_Y", Category = "Inspector_Category_Properties", MinRange = -99999.0f, MaxRange = 99999.0f, Order = 130)]
		public float scaleY
		{
			get => inheritItemSettings && inheritedSprite != null
				? inheritedSprite.scaleY
				: GetValue(mScaleY);
			set
			{
				if (inheritedSprite != null) BreakInheritance();
				float oldValue = mScaleY;
				if (SetValueAndThrowChange(value, ref mScaleY)) {
					if (System.Math.Sign(oldValue) != System.Math.Sign(mScaleY)) Throw_Change("flipY");
				}
			}
		}

		private float mAnimationSpeed = 1.0f;
		[DataMember]
		[CanInherit]
		[InspectableRange(LocalisedName = "GraphicProperties_AnimationSpeed", Category = "Inspector_Category_Properties", MinRange = -99.0f, MaxRange = 99.0f, StepIncrement = 0.1f, Order = 210)]
		public float animationSpeed
		{
			get => inheritItemSettings && inheritedSprite != null
				? inheritedSprite.animationSpeed
				: GetValue(mAnimationSpeed);
			set
			{
				if (inheritedSprite != null) BreakInheritance();
				SetValueAndThrowChange(value, ref mAnimationSpeed);
			}
		}

		private uint mColour = 0xffffffff;
		[DataMember]
		[CanInherit]
		[Inspectable("RoomProperties_Colour", CustomLayout = "Inspector_Colour", Category = "Inspector_Category_Properties", Order = 150)]
		public uint colour
		{
			get => inheritItemSettings && inheritedSprite != null
				? inheritedSprite.colour
				: GetValue(mColour);
			set
			{
				if (inheritedSprite != null) BreakInheritance();
				SetValueAndThrowChange(value, ref mColour);
			}
		}

		public override void UpdateInheritance()
		{
			// Inheritance is only worked out while the item is in the Active state.
			if (ResourceState.Active != State) return;
			base.UpdateInheritance();
			if (inheritedItemId == null)
			{
				// With no inherited item set yet, the item looks for an asset with the same name
				// on the owner layer's inherited layer, if that layer is an asset layer.
				inheritedItemId = (OwnerLayer?.inheritedLayer as GMRAssetLayer)?.assets.Find(x => x.name == name);
			}
			if (inheritedItem != null)
			{
				// This method only ever turns inheritItemSettings on, and only when the owning
				// layer also inherits its settings.
				if (OwnerLayer?.inheritLayerSettings == true)
				{
					inheritItemSettings = true;
				}
			}
		}

		public override void PostDeserialise(GMProject _project)
		{
			base.PostDeserialise(_project);

			// Once loading is done, SpriteChanged is attached to the loaded sprite; null is passed
			// because there is no earlier sprite to detach it from.
			SetReferencedResourceListener(null, mSprite, SpriteChanged);

			// This item's pending reference patches are added to its parent's list.
			parent?.m_refPatchList.AddRange(m_refPatchList);
		}

		public override void PostImport(GMProject _project)
		{
			base.PostImport(_project);
			// After an import the current sprite goes through the same DeleteOnNullId check that
			// the setter uses.
			DeleteOnNullId(spriteId);
		}

	}
}
