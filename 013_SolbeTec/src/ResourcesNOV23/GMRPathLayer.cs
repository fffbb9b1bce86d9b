/*
 * Holds a room layer that shows a path: the referenced path and a display colour. Each getter
 * reads the inherited path layer's value while inheritLayerSettings is on and that layer is a path
 * layer. Each setter first breaks layer inheritance and then stores the value locally.
 */
using System.Runtime.Serialization;
using GMSCLibrary23;
using Newtonsoft.Json;
using SolbeTec.Inspector23;
using SolbeTec.ResourcesNOV23.FastSerialisation;

namespace SolbeTec.ResourcesNOV23;

[DataContract]
public class GMRPathLayer : GMRLayer
{
	private GMPath mPathRes;

	/// <summary>
	/// Default colour used until one is set or deserialised.
	/// </summary>
	private uint mColour = 4278190335u;

	private GMRPathLayer inheritedPathLayer => inheritedLayer as GMRPathLayer;

	[DataMember]
	[CanInherit]
	[InspectableAssetRef(typeof(GMPath), "Inspector_AssetRefFW", Sticky = true, Order = 2)]
	[JsonConverter(typeof(ResourceLinkConverter))]
	[GMSCSymbolicLink(typeof(ResourceSymbolicLink))]
	public GMPath pathId
	{
		get
		{
			if (!inheritLayerSettings || inheritedPathLayer == null)
			{
				return this.GetValue(mPathRes, "pathId");
			}
			// Reads through the parent's property, so a chain of inherited path layers is followed
			// to the first one that does not inherit.
			return inheritedPathLayer.pathId;
		}
		set
		{
			if (inheritedPathLayer != null)
			{
				// Breaks inheritance before the local field is written, so the edit is not hidden
				// behind the parent's value.
				BreakInheritance(false);
			}
			this.UpdateResourceReference(value, ref mPathRes, "pathId");
		}
	}

	[DataMember]
	[CanInherit]
	[Inspectable("RoomProperties_Colour", null, CustomLayout = "Inspector_Colour", Category = "Inspector_Category_Properties", Order = 100)]
	public uint colour
	{
		get
		{
			if (!inheritLayerSettings || inheritedPathLayer == null)
			{
				return this.GetValue(mColour, "colour");
			}
			return inheritedPathLayer.colour;
		}
		set
		{
			if (inheritedPathLayer != null)
			{
				BreakInheritance(false);
			}
			this.SetValueAndThrowChange(value, ref mColour, "colour");
		}
	}

	public override void PostDeserialise(GMProject _project)
	{
		base.PostDeserialise(_project);
		// Inheritance is resolved after the base has finished deserialising, then the pending
		// reference patches are added to the parent's list, and only after that are bad references
		// removed.
		UpdateInheritance();
		parent?.m_refPatchList.AddRange(m_refPatchList);
		RemoveBadReferences();
	}
}
