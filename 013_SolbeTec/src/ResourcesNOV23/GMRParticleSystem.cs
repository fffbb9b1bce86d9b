/*
 * Holds one particle-system item placed in a room layer: a referenced particle system plus
 * rotation, colour and X/Y scale, with flipX and flipY derived from the signs of the scales. Every
 * getter returns the item's own field unless inheritItemSettings is on and a matching item exists
 * in the inherited layer, in which case it reads that item's property instead. Every setter breaks
 * inheritance before storing, so an edit always lands on this item. UpdateInheritance links the
 * item to a same-named asset in the parent layer, and PostDeserialise rebuilds the listener on the
 * referenced particle system, because deserialisation fills the field without going through the
 * setter.
 */
using System;
using System.Runtime.Serialization;
using GMSCLibrary23;
using Newtonsoft.Json;
using SolbeTec.Inspector23;
using SolbeTec.ResourcesNOV23.FastSerialisation;

namespace SolbeTec.ResourcesNOV23;

[DataContract]
[InspectableClass]
public class GMRParticleSystem : GMRItem
{
	/// <summary>
	/// Backing field for particleSystemId; the listener set up by the setter and by PostDeserialise
	/// follows whatever this field holds.
	/// </summary>
	private GMParticleSystem mParticleSystem;

	private float mRotation;

	private uint mColour = 4294967295u;

	private float mScaleX = 1f;

	private float mScaleY = 1f;

	/// <summary>
	/// Null when the item has no inherited item or that item is not a particle system, and the
	/// getters then fall back to the local fields.
	/// </summary>
	private GMRParticleSystem inheritedPS => inheritedItem as GMRParticleSystem;

	[DataMember]
	[CanInherit]
	[InspectableAssetRef(typeof(GMParticleSystem), "Inspector_AssetRefFW", Sticky = true, HasDefault = false, Order = 10)]
	[JsonConverter(typeof(ResourceLinkConverter))]
	[GMSCSymbolicLink(typeof(ResourceSymbolicLink))]
	public GMParticleSystem particleSystemId
	{
		get
		{
			// Both checks are needed: the inherited item can stay linked while inheritItemSettings
			// is off, and the local value is then used.
			if (!inheritItemSettings || inheritedPS == null)
			{
				return this.GetValue(mParticleSystem, "particleSystemId");
			}
			// Reads the parent's property, so the parent's own inheritance is followed.
			return inheritedPS.particleSystemId;
		}
		set
		{
			if (inheritedPS != null)
			{
				// Runs before the new value is stored, so the assignment changes this item's own
				// field and not a value read through the parent.
				BreakInheritance();
			}
			DeleteOnNullId(value);
			// The local shadows the field so the old reference can be handed to
			// SetReferencedResourceListener, which moves the change listener from the old resource
			// to the new one.
			GMParticleSystem mParticleSystem = this.mParticleSystem;
			this.UpdateResourceReference(value, ref this.mParticleSystem, "particleSystemId");
			SetReferencedResourceListener(mParticleSystem, this.mParticleSystem, PSChanged);
		}
	}

	private void PSChanged(object _sender, string _property)
	{
		// Renames the particle system's property change to "particleSystemId.<property>" and
		// passes setDirty false, so watchers hear of it but the change is not counted as an edit
		// to this item.
		Throw_Change("particleSystemId." + _property, null, setDirty: false);
	}

	[DataMember]
	[CanInherit]
	[Inspectable("InstanceProperties_Rotation", null, CustomLayout = "Inspector_RotationGadget", Category = "Inspector_Category_Properties", Order = 140)]
	public float rotation
	{
		get
		{
			if (!inheritItemSettings || inheritedPS == null)
			{
				return this.GetValue(mRotation, "rotation");
			}
			return inheritedPS.rotation;
		}
		set
		{
			if (inheritedPS != null)
			{
				BreakInheritance();
			}
			this.SetValueAndThrowChange(value, ref mRotation, "rotation");
		}
	}

	[DataMember]
	[CanInherit]
	[Inspectable("RoomProperties_Colour", null, CustomLayout = "Inspector_Colour", Category = "Inspector_Category_Properties", Order = 150)]
	public uint colour
	{
		get
		{
			if (!inheritItemSettings || inheritedPS == null)
			{
				return this.GetValue(mColour, "colour");
			}
			return inheritedPS.colour;
		}
		set
		{
			if (inheritedPS != null)
			{
				BreakInheritance();
			}
			this.SetValueAndThrowChange(value, ref mColour, "colour");
		}
	}

	[DataMember]
	[CanInherit]
	[InspectableRange(LocalisedName = "CanvasItem_Scale", FieldName = "Inspector_Field_X", Category = "Inspector_Category_Properties", StepIncrement = 0.1f, MinRange = -99999f, MaxRange = 99999f, Order = 120)]
	public float scaleX
	{
		get
		{
			if (!inheritItemSettings || inheritedPS == null)
			{
				return this.GetValue(mScaleX, "scaleX");
			}
			return inheritedPS.scaleX;
		}
		set
		{
			if (inheritedPS != null)
			{
				BreakInheritance();
			}
			// The sign check uses the old value: going from 1 to -2 compares signs 1 and -1 and
			// raises flipX; going from 1 to 3 raises nothing extra.
			float num = mScaleX;
			if (this.SetValueAndThrowChange(value, ref mScaleX, "scaleX") && Math.Sign(num) != Math.Sign(mScaleX))
			{
				Throw_Change("flipX");
			}
		}
	}

	[DataMember]
	[CanInherit]
	[InspectableRange(LocalisedName = "CanvasItem_Scale", FieldName = "Inspector_Field_Y", Category = "Inspector_Category_Properties", StepIncrement = 0.1f, MinRange = -99999f, MaxRange = 99999f, Order = 130)]
	public float scaleY
	{
		get
		{
			if (!inheritItemSettings || inheritedPS == null)
			{
				return this.GetValue(mScaleY, "scaleY");
			}
			return inheritedPS.scaleY;
		}
		set
		{
			if (inheritedPS != null)
			{
				BreakInheritance();
			}
			float num = mScaleY;
			if (this.SetValueAndThrowChange(value, ref mScaleY, "scaleY") && Math.Sign(num) != Math.Sign(mScaleY))
			{
				Throw_Change("flipY");
			}
		}
	}

	public bool flipX
	{
		get
		{
			if (inheritItemSettings && inheritedPS != null)
			{
				return inheritedPS.flipX;
			}
			// A zero scale has sign 0, so it reads as not flipped.
			return Math.Sign(scaleX) < 0;
		}
		set
		{
			if (inheritedPS != null)
			{
				BreakInheritance();
			}
			// The wanted sign is -1 for flipped and 1 for not flipped; when it differs, the scale
			// is negated so its size is kept, so 2 becomes -2.
			int num = (value ? (-1) : 1);
			if (num != Math.Sign(scaleX))
			{
				scaleX = 0f - scaleX;
				Throw_Change("flipX");
			}
		}
	}

	public bool flipY
	{
		get
		{
			if (inheritItemSettings && inheritedPS != null)
			{
				return inheritedPS.flipY;
			}
			return Math.Sign(scaleY) < 0;
		}
		set
		{
			if (inheritedPS != null)
			{
				BreakInheritance();
			}
			int num = (value ? (-1) : 1);
			if (num != Math.Sign(scaleY))
			{
				scaleY = 0f - scaleY;
				Throw_Change("flipY");
			}
		}
	}

	public override void UpdateInheritance()
	{
		// Items in any other state are left untouched, including their inheritance flags.
		if (ResourceState.Active != State)
		{
			return;
		}
		base.UpdateInheritance();
		if (inheritedItemId == null)
		{
			// The link is made by name only: the first asset in the owner layer's inherited asset
			// layer with the same name is taken, and the result stays null if there is none.
			inheritedItemId = (OwnerLayer?.inheritedLayer as GMRAssetLayer)?.assets.Find((GMRItem x) => x.name == name);
		}
		// This only ever turns inheritItemSettings on; it never turns it off here.
		if (inheritedItem != null && OwnerLayer?.inheritLayerSettings == true)
		{
			inheritItemSettings = true;
		}
	}

	public override void PostDeserialise(GMProject _project)
	{
		base.PostDeserialise(_project);
		// Null is passed as the old resource because the field was filled by deserialisation and
		// no listener is attached to anything yet.
		SetReferencedResourceListener(null, mParticleSystem, PSChanged);
		// Adds this item's pending reference patches to its parent's list.
		parent?.m_refPatchList.AddRange(m_refPatchList);
	}

	public override void PostImport(GMProject _project)
	{
		base.PostImport(_project);
		// Reads through the getter, so an inherited particle system counts when DeleteOnNullId
		// checks the id.
		DeleteOnNullId(particleSystemId);
	}
}
