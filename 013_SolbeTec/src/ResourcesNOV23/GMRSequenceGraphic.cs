/*
 * Holds one sequence graphic placed in a room layer: the referenced sequence, playhead position,
 * rotation, scale, animation speed and colour. Each getter returns the matching value of a
 * same-named item in the inherited layer while inheritItemSettings is on and that item is a
 * sequence graphic, and otherwise its own field. Setters break inheritance before storing. A
 * listener on the referenced sequence turns its changes into "sequenceId.<property>"
 * notifications; the setter moves it to the new sequence, and PostDeserialise attaches it again
 * after loading. Unlike the particle item, the scale setters here raise no flip notifications.
 */
using System.Runtime.Serialization;
using GMSCLibrary23;
using Newtonsoft.Json;
using SolbeTec.Inspector23;
using SolbeTec.ResourcesNOV23.FastSerialisation;

namespace SolbeTec.ResourcesNOV23;

[DataContract]
public class GMRSequenceGraphic : GMRItem
{
	private GMSequence mSequence;

	private float mHeadPosition;

	private float mRotation;

	private float mScaleX = 1f;

	private float mScaleY = 1f;

	private float mAnimationSpeed = 1f;

	private uint mColour = 4294967295u;

	private GMRSequenceGraphic inheritedSequence => inheritedItem as GMRSequenceGraphic;

	[DataMember]
	[CanInherit]
	[InspectableAssetRef(typeof(GMSequence), "Inspector_AssetRefFW", Sticky = true, HasDefault = false, Order = 10)]
	[JsonConverter(typeof(ResourceLinkConverter))]
	[GMSCSymbolicLink(typeof(ResourceSymbolicLink))]
	public GMSequence sequenceId
	{
		get
		{
			if (!inheritItemSettings || inheritedSequence == null)
			{
				return this.GetValue(mSequence, "sequenceId");
			}
			return inheritedSequence.sequenceId;
		}
		set
		{
			// The old reference is read from the field before anything changes, so the listener
			// can be taken off the sequence being replaced.
			GMSequence old = mSequence;
			if (inheritedSequence != null)
			{
				BreakInheritance();
			}
			DeleteOnNullId(value);
			this.UpdateResourceReference(value, ref mSequence, "sequenceId");
			// Runs after UpdateResourceReference, so mSequence already holds the new sequence when
			// the listener is moved onto it.
			SetListener(old);
		}
	}

	private void SetListener(GMSequence old)
	{
		// Moves the change listener from the old sequence to the current mSequence and also passes
		// "name"; a null old sequence just attaches the listener.
		SetReferencedResourceListener(old, mSequence, SequenceChanged, "name");
	}

	private void SequenceChanged(object _sender, string _property)
	{
		// Passes setDirty false, so a change inside the sequence is reported to watchers of this
		// item without marking the item itself edited.
		Throw_Change("sequenceId." + _property, null, setDirty: false);
	}

	[DataMember]
	[CanInherit]
	[Inspectable("GraphicProperties_HeadPosition", null, Category = "Inspector_Category_Properties", Order = 200)]
	public float headPosition
	{
		get
		{
			if (!inheritItemSettings || inheritedSequence == null)
			{
				return this.GetValue(mHeadPosition, "headPosition");
			}
			return inheritedSequence.headPosition;
		}
		set
		{
			if (inheritedSequence != null)
			{
				BreakInheritance();
			}
			this.SetValueAndThrowChange(value, ref mHeadPosition, "headPosition");
		}
	}

	[DataMember]
	[CanInherit]
	public float rotation
	{
		get
		{
			if (!inheritItemSettings || inheritedSequence == null)
			{
				return this.GetValue(mRotation, "rotation");
			}
			return inheritedSequence.rotation;
		}
		set
		{
			if (inheritedSequence != null)
			{
				BreakInheritance();
			}
			this.SetValueAndThrowChange(value, ref mRotation, "rotation");
		}
	}

	[DataMember]
	[CanInherit]
	public float scaleX
	{
		get
		{
			if (!inheritItemSettings || inheritedSequence == null)
			{
				return this.GetValue(mScaleX, "scaleX");
			}
			return inheritedSequence.scaleX;
		}
		set
		{
			if (inheritedSequence != null)
			{
				BreakInheritance();
			}
			this.SetValueAndThrowChange(value, ref mScaleX, "scaleX");
		}
	}

	[DataMember]
	[CanInherit]
	public float scaleY
	{
		get
		{
			if (!inheritItemSettings || inheritedSequence == null)
			{
				return this.GetValue(mScaleY, "scaleY");
			}
			return inheritedSequence.scaleY;
		}
		set
		{
			if (inheritedSequence != null)
			{
				BreakInheritance();
			}
			this.SetValueAndThrowChange(value, ref mScaleY, "scaleY");
		}
	}

	[DataMember]
	[CanInherit]
	[InspectableRange(LocalisedName = "GraphicProperties_AnimationSpeed", Category = "Inspector_Category_Properties", StepIncrement = 0.1f, MinRange = 0f, MaxRange = 99f, Order = 210)]
	public float animationSpeed
	{
		get
		{
			// The test is written the other way round from the other getters but gives the same
			// result: the inherited value only when inheritance is on and an inherited item
			// exists.
			if (inheritItemSettings && inheritedSequence != null)
			{
				return inheritedSequence.animationSpeed;
			}
			return this.GetValue(mAnimationSpeed, "animationSpeed");
		}
		set
		{
			if (inheritedSequence != null)
			{
				BreakInheritance();
			}
			this.SetValueAndThrowChange(value, ref mAnimationSpeed, "animationSpeed");
		}
	}

	[DataMember]
	[CanInherit]
	[Inspectable("RoomProperties_Colour", null, CustomLayout = "Inspector_Colour", Category = "Inspector_Category_Properties", Order = 150)]
	public uint colour
	{
		get
		{
			if (!inheritItemSettings || inheritedSequence == null)
			{
				return this.GetValue(mColour, "colour");
			}
			return inheritedSequence.colour;
		}
		set
		{
			if (inheritedSequence != null)
			{
				BreakInheritance();
			}
			this.SetValueAndThrowChange(value, ref mColour, "colour");
		}
	}

	/// <summary>
	/// Runs only for active items; after the base update it fills a missing link with the first
	/// same-named asset in the owner layer's inherited asset layer.
	/// </summary>
	public override void UpdateInheritance()
	{
		if (ResourceState.Active != State)
		{
			return;
		}
		base.UpdateInheritance();
		if (inheritedItemId == null)
		{
			inheritedItemId = (OwnerLayer?.inheritedLayer as GMRAssetLayer)?.assets.Find((GMRItem x) => x.name == name);
		}
		// Only turns inheritItemSettings on, when a link exists and the owner layer inherits its
		// settings.
		if (inheritedItem != null && OwnerLayer?.inheritLayerSettings == true)
		{
			inheritItemSettings = true;
		}
	}

	public override void PostDeserialise(GMProject _project)
	{
		base.PostDeserialise(_project);
		parent?.m_refPatchList.AddRange(m_refPatchList);
		// Deserialisation sets mSequence directly, so the listener is attached here with no old
		// sequence to remove.
		SetListener(null);
	}

	public override void PostImport(GMProject _project)
	{
		base.PostImport(_project);
		// Uses the getter, so an inherited sequence counts when deciding whether the id is null.
		DeleteOnNullId(sequenceId);
	}
}
