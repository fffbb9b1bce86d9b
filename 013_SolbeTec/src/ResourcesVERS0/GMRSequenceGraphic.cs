/*
 * Represents a sequence placed in a room layer, holding its sequence asset, head position,
 * rotation, scale, animation speed and colour. Every property can come from an inherited
 * GMRSequenceGraphic while inheritItemSettings is set; every setter calls BreakInheritance before
 * writing locally when an inherited sequence exists. Changes on the referenced sequence are
 * forwarded under "sequenceId.<property>" through SetListener, which runs again after each
 * reference change and after deserialisation. UpdateInheritance finds a same-named asset in the
 * owner layer's inherited asset layer.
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
  public class GMRSequenceGraphic : GMRItem
  {
	private GMSequence mSequence;
	private float mHeadPosition;
	private float mRotation;
	private float mScaleX = 1f;
	private float mScaleY = 1f;
	/// <summary>
	/// Scales and animation speed start at 1; colour starts at uint.MaxValue.
	/// </summary>
	private float mAnimationSpeed = 1f;
	private uint mColour = uint.MaxValue;

	/// <summary>
	/// Null when no item is inherited or the inherited item is not a sequence graphic, so the
	/// getters then use local fields.
	/// </summary>
	private GMRSequenceGraphic inheritedSequence => this.inheritedItem as GMRSequenceGraphic;

	[JsonConverter(typeof (ResourceLinkConverter))]
	[GMSCSymbolicLink(typeof (ResourceSymbolicLink))]
	[InspectableAssetRef(typeof (GMSequence), "Inspector_AssetRefFW", Sticky = true, HasDefault = false, Order = 10)]
	[CanInherit]
	[DataMember]
	public GMSequence sequenceId
	{
	  get => !this.inheritItemSettings || this.inheritedSequence == null ? this.GetValue<GMSequence>(this.mSequence, nameof (sequenceId)) : this.inheritedSequence.sequenceId;
	  set
	  {
		// The current sequence is captured before inheritance is broken or the reference is
		// replaced, so SetListener can unhook it.
		GMSequence sequence = this.mSequence;
		if (this.inheritedSequence != null)
		  this.BreakInheritance();
		this.DeleteOnNullId(value);
		this.UpdateResourceReference<GMSequence>(value, ref this.mSequence, nameof (sequenceId));
		this.SetListener(sequence);
	  }
	}

	private void SetListener(GMSequence old)
	{
	  // Unlike the particle system, this passes "name" as an extra argument to
	  // SetReferencedResourceListener.
	  this.SetReferencedResourceListener(old, this.mSequence, new ChangedEventCallback(this.SequenceChanged), "name");
	}

	private void SequenceChanged(object _sender, string _property)
	{
	  // A change to the sequence's "length" property, for example, is raised as
	  // "sequenceId.length", with a null object and false as the last argument.
	  this.Throw_Change("sequenceId." + _property, null, false);
	}

	[CanInherit]
	[Inspectable("GraphicProperties_HeadPosition", null, 52, Category = "Inspector_Category_Properties", Order = 200)]
	[DataMember]
	public float headPosition
	{
	  get => !this.inheritItemSettings || this.inheritedSequence == null ? this.GetValue<float>(this.mHeadPosition, nameof (headPosition)) : this.inheritedSequence.headPosition;
	  set
	  {
		if (this.inheritedSequence != null)
		  this.BreakInheritance();
		this.SetValueAndThrowChange<float>(value, ref this.mHeadPosition, nameof (headPosition));
	  }
	}

	/// <summary>
	/// Rotation and the two scales carry no Inspectable attribute, but they are still serialised
	/// and inheritable.
	/// </summary>
	[CanInherit]
	[DataMember]
	public float rotation
	{
	  get => !this.inheritItemSettings || this.inheritedSequence == null ? this.GetValue<float>(this.mRotation, nameof (rotation)) : this.inheritedSequence.rotation;
	  set
	  {
		if (this.inheritedSequence != null)
		  this.BreakInheritance();
		this.SetValueAndThrowChange<float>(value, ref this.mRotation, nameof (rotation));
	  }
	}

	[DataMember]
	[CanInherit]
	public float scaleX
	{
	  get => !this.inheritItemSettings || this.inheritedSequence == null ? this.GetValue<float>(this.mScaleX, nameof (scaleX)) : this.inheritedSequence.scaleX;
	  set
	  {
		if (this.inheritedSequence != null)
		  this.BreakInheritance();
		this.SetValueAndThrowChange<float>(value, ref this.mScaleX, nameof (scaleX));
	  }
	}

	[DataMember]
	[CanInherit]
	public float scaleY
	{
	  get => !this.inheritItemSettings || this.inheritedSequence == null ? this.GetValue<float>(this.mScaleY, nameof (scaleY)) : this.inheritedSequence.scaleY;
	  set
	  {
		if (this.inheritedSequence != null)
		  this.BreakInheritance();
		this.SetValueAndThrowChange<float>(value, ref this.mScaleY, nameof (scaleY));
	  }
	}

	/// <summary>
	/// The 0 to 99 range is only declared to the inspector; the setter stores any value it is
	/// given.
	/// </summary>
	[InspectableRange(LocalisedName = "GraphicProperties_AnimationSpeed", Category = "Inspector_Category_Properties", StepIncrement = 0.1f, MinRange = 0.0f, MaxRange = 99f, Order = 210)]
	[CanInherit]
	[DataMember]
	public float animationSpeed
	{
	  get => !this.inheritItemSettings || this.inheritedSequence == null ? this.GetValue<float>(this.mAnimationSpeed, nameof (animationSpeed)) : this.inheritedSequence.animationSpeed;
	  set
	  {
		if (this.inheritedSequence != null)
		  this.BreakInheritance();
		this.SetValueAndThrowChange<float>(value, ref this.mAnimationSpeed, nameof (animationSpeed));
	  }
	}

	[CanInherit]
	[Inspectable("RoomProperties_Colour", null, 98, CustomLayout = "Inspector_Colour", Category = "Inspector_Category_Properties", Order = 150)]
	[DataMember]
	public uint colour
	{
	  get => !this.inheritItemSettings || this.inheritedSequence == null ? this.GetValue<uint>(this.mColour, nameof (colour)) : this.inheritedSequence.colour;
	  set
	  {
		if (this.inheritedSequence != null)
		  this.BreakInheritance();
		this.SetValueAndThrowChange<uint>(value, ref this.mColour, nameof (colour));
	  }
	}

	public override void UpdateInheritance()
	{
	  // Items that are not Active skip all inheritance updates.
	  if (this.State != ResourceState.Active)
		return;
	  base.UpdateInheritance();
	  if (this.inheritedItemId == null)
		this.inheritedItemId = (this.OwnerLayer?.inheritedLayer as GMRAssetLayer)?.assets.Find(x => x.name == this.name);
	  if (this.inheritedItem == null)
		return;
	  // Turns inheritItemSettings on only when the owner layer inherits its settings; it is never
	  // cleared here.
	  if (this.OwnerLayer?.inheritLayerSettings ?? false)
		this.inheritItemSettings = true;
	}

	public override void PostDeserialise(GMProject _project)
	{
	  base.PostDeserialise(_project);
	  this.parent?.m_refPatchList.AddRange(this.m_refPatchList);
	  // The old sequence is passed as null because no listener exists yet after deserialisation.
	  this.SetListener(null);
	}

	public override void PostImport(GMProject _project)
	{
	  base.PostImport(_project);
	  // Reads through the property, so an inherited sequence reference is the one checked.
	  this.DeleteOnNullId(this.sequenceId);
	}
  }
}
