/*
 * Represents a particle system placed in a room layer, holding its particle system asset,
 * rotation, colour and X/Y scale. Each getter returns the inherited item's value when
 * inheritItemSettings is set and the inherited item is a GMRParticleSystem; otherwise it reads the
 * local field. Each setter calls BreakInheritance first whenever an inherited particle system
 * exists, then stores the value locally. flipX and flipY are views over the sign of the scales.
 * UpdateInheritance links the item to a same-named asset in the owner layer's inherited layer, and
 * PostDeserialise re-attaches the change listener on the referenced asset.
 */
using GMSCLibrary23;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using SolbeTec.Core;
using SolbeTec.Inspector;
using SolbeTec.Resources.FastSerialisation;

namespace SolbeTec.Resources
{
  [DataContract]
  [InspectableClass]
  public class GMRParticleSystem : GMRItem
  {
	private GMParticleSystem mParticleSystem;
	/// <summary>
	/// Starts at uint.MaxValue, with every bit set.
	/// </summary>
	private uint mColour = uint.MaxValue;
	private float mRotation;
	/// <summary>
	/// Both scales start at 1; a negative scale is what flipX and flipY report as flipped.
	/// </summary>
	private float mScaleX = 1f;
	private float mScaleY = 1f;

	/// <summary>
	/// Null when there is no inherited item or it is of another type, so every getter then falls
	/// back to the local field.
	/// </summary>
	private GMRParticleSystem inheritedPS => this.inheritedItem as GMRParticleSystem;

	[GMSCSymbolicLink(typeof (ResourceSymbolicLink))]
	[JsonConverter(typeof (ResourceLinkConverter))]
	[InspectableAssetRef(typeof (GMParticleSystem), "Inspector_AssetRefFW", Sticky = true, HasDefault = false, Order = 10)]
	[CanInherit]
	[DataMember]
	public GMParticleSystem particleSystemId
	{
	  // Reads the parent's property, so the parent's own inheritance is followed.
	  get => !this.inheritItemSettings || this.inheritedPS == null ? this.GetValue<GMParticleSystem>(this.mParticleSystem, "particleSystemId") : this.inheritedPS.particleSystemId;
	  set
	  {
		if (this.inheritedPS != null)
		  this.BreakInheritance();
		this.DeleteOnNullId(value);
		// The old reference is captured before UpdateResourceReference replaces mParticleSystem,
		// so the listener can be moved from the old asset to the new one.
		GMParticleSystem old = this.mParticleSystem;
		this.UpdateResourceReference<GMParticleSystem>(value, ref this.mParticleSystem, "particleSystemId");
		// Changes on the referenced asset are forwarded through PSChanged.
		this.SetReferencedResourceListener(old, this.mParticleSystem, new ChangedEventCallback(this.PSChanged));
	  }
	}

	private void PSChanged(object _sender, string _property)
	{
	  // A change to the asset's "name" is raised here as "particleSystemId.name", with a null
	  // object and false as the last argument.
	  this.Throw_Change("particleSystemId." + _property, null, false);
	}

	[CanInherit]
	[Inspectable("InstanceProperties_Rotation", null, 56, CustomLayout = "Inspector_RotationGadget", Category = "Inspector_Category_Properties", Order = 140)]
	[DataMember]
	public float rotation
	{
	  get => !this.inheritItemSettings || this.inheritedPS == null ? this.GetValue<float>(this.mRotation, nameof (rotation)) : this.inheritedPS.rotation;
	  set
	  {
		if (this.inheritedPS != null)
		  this.BreakInheritance();
		this.SetValueAndThrowChange<float>(value, ref this.mRotation, nameof (rotation));
	  }
	}

	[CanInherit]
	[Inspectable("RoomProperties_Colour", null, 65, CustomLayout = "Inspector_Colour", Category = "Inspector_Category_Properties", Order = 150)]
	[DataMember]
	public uint colour
	{
	  get => !this.inheritItemSettings || this.inheritedPS == null ? this.GetValue<uint>(this.mColour, nameof (colour)) : this.inheritedPS.colour;
	  set
	  {
		if (this.inheritedPS != null)
		  this.BreakInheritance();
		this.SetValueAndThrowChange<uint>(value, ref this.mColour, nameof (colour));
	  }
	}

	[CanInherit]
	[InspectableRange(LocalisedName = "CanvasItem_Scale", FieldName = "Inspector_Field_X", Category = "Inspector_Category_Properties", StepIncrement = 0.1f, MinRange = -99999f, MaxRange = 99999f, Order = 120)]
	[DataMember]
	public float scaleX
	{
	  get => !this.inheritItemSettings || this.inheritedPS == null ? this.GetValue<float>(this.mScaleX, nameof (scaleX)) : this.inheritedPS.scaleX;
	  set
	  {
		if (this.inheritedPS != null)
		  this.BreakInheritance();
		// The previous value is kept so its sign can be compared after the write.
		float mScaleX = this.mScaleX;
		// Stops when SetValueAndThrowChange returns false or the sign is unchanged. Example: 2 to
		// -0.5 moves the sign from 1 to -1, so "flipX" is also raised; 1 to 0 moves it from 1 to
		// 0, which also raises "flipX" although 0 is not negative.
		if (!this.SetValueAndThrowChange<float>(value, ref this.mScaleX, nameof (scaleX)) || Math.Sign(mScaleX) == Math.Sign(this.mScaleX))
		  return;
		this.Throw_Change("flipX");
	  }
	}

	[CanInherit]
	[InspectableRange(LocalisedName = "CanvasItem_Scale", FieldName = "Inspector_Field_Y", Category = "Inspector_Category_Properties", StepIncrement = 0.1f, MinRange = -99999f, MaxRange = 99999f, Order = 130)]
	[DataMember]
	public float scaleY
	{
	  get => !this.inheritItemSettings || this.inheritedPS == null ? this.GetValue<float>(this.mScaleY, nameof (scaleY)) : this.inheritedPS.scaleY;
	  set
	  {
		if (this.inheritedPS != null)
		  this.BreakInheritance();
		float mScaleY = this.mScaleY;
		if (!this.SetValueAndThrowChange<float>(value, ref this.mScaleY, nameof (scaleY)) || Math.Sign(mScaleY) == Math.Sign(this.mScaleY))
		  return;
		this.Throw_Change("flipY");
	  }
	}

	public bool flipX
	{
	  get
	  {
		// Only a strictly negative scaleX counts as flipped; a scale of 0 reads as not flipped.
		return this.inheritItemSettings && this.inheritedPS != null ? this.inheritedPS.flipX : Math.Sign(this.scaleX) < 0;
	  }
	  set
	  {
		if (this.inheritedPS != null)
		  this.BreakInheritance();
		// Example: scaleX is 2 and flipX is set to true, so the wanted sign is -1 and the current
		// sign is 1; they differ, and scaleX becomes -2.
		int wantedSign = value ? -1 : 1;
		int currentSign = Math.Sign(this.scaleX);
		if (wantedSign == currentSign)
		  return;
		// The negation goes through the scaleX property, so its own change notifications run as
		// well.
		this.scaleX = -this.scaleX;
		this.Throw_Change("flipX");
	  }
	}

	public bool flipY
	{
	  get
	  {
		return this.inheritItemSettings && this.inheritedPS != null ? this.inheritedPS.flipY : Math.Sign(this.scaleY) < 0;
	  }
	  set
	  {
		if (this.inheritedPS != null)
		  this.BreakInheritance();
		int wantedSign = value ? -1 : 1;
		int currentSign = Math.Sign(this.scaleY);
		if (wantedSign == currentSign)
		  return;
		this.scaleY = -this.scaleY;
		this.Throw_Change("flipY");
	  }
	}

	public override void UpdateInheritance()
	{
	  // Items that are not Active keep their current inheritance untouched.
	  if (this.State != ResourceState.Active)
		return;
	  base.UpdateInheritance();
	  if (this.inheritedItemId == null)
		this.inheritedItemId = (this.OwnerLayer?.inheritedLayer as GMRAssetLayer)?.assets.Find(x => x.name == this.name);
	  if (this.inheritedItem == null)
		return;
	  // Only switches inheritItemSettings on; it never clears it here.
	  if (this.OwnerLayer?.inheritLayerSettings ?? false)
		this.inheritItemSettings = true;
	}

	public override void PostDeserialise(GMProject _project)
	{
	  base.PostDeserialise(_project);
	  // The old asset is passed as null because no listener is registered on a freshly
	  // deserialised item.
	  this.SetReferencedResourceListener(null, this.mParticleSystem, new ChangedEventCallback(this.PSChanged));
	  // This item's pending reference patches are merged into the parent's list.
	  this.parent?.m_refPatchList.AddRange(this.m_refPatchList);
	}

	public override void PostImport(GMProject _project)
	{
	  base.PostImport(_project);
	  // Reads through the property, so an inherited asset reference counts here.
	  this.DeleteOnNullId(this.particleSystemId);
	}
  }
}
