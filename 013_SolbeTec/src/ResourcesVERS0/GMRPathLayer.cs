/*
 * Represents a room layer that points at a path asset and has a display colour. Both values come
 * from the inherited layer when inheritLayerSettings is set and that layer is a GMRPathLayer;
 * otherwise they come from the local fields. Setters call BreakInheritance(false) before storing,
 * whenever an inherited path layer exists. After deserialisation the layer refreshes its
 * inheritance, hands its reference patches to the parent and then calls RemoveBadReferences.
 */
using GMSCLibrary23;
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Runtime.Serialization;
using SolbeTec.Inspector;
using SolbeTec.Resources.FastSerialisation;

namespace SolbeTec.Resources
{
  [DataContract]
  public class GMRPathLayer : GMRLayer
  {
	private GMPath mPathRes;
	private uint mColour = 4278190335U;

	/// <summary>
	/// Null when nothing is inherited or the inherited layer has another type, so the getters then
	/// use the local fields.
	/// </summary>
	private GMRPathLayer inheritedPathLayer => this.inheritedLayer as GMRPathLayer;

	[InspectableAssetRef(typeof (GMPath), "Inspector_AssetRefFW", Sticky = true, Order = 2)]
	[GMSCSymbolicLink(typeof (ResourceSymbolicLink))]
	[CanInherit]
	[JsonConverter(typeof (ResourceLinkConverter))]
	[DataMember]
	public GMPath pathId
	{
	  get => !this.inheritLayerSettings || this.inheritedPathLayer == null ? this.GetValue<GMPath>(this.mPathRes, nameof (pathId)) : this.inheritedPathLayer.pathId;
	  set
	  {
		if (this.inheritedPathLayer != null)
		  this.BreakInheritance(false);
		this.UpdateResourceReference<GMPath>(value, ref this.mPathRes, nameof (pathId));
	  }
	}

	[Inspectable("RoomProperties_Colour", null, 31, CustomLayout = "Inspector_Colour", Category = "Inspector_Category_Properties", Order = 100)]
	[CanInherit]
	[DataMember]
	public uint colour
	{
	  get => !this.inheritLayerSettings || this.inheritedPathLayer == null ? this.GetValue<uint>(this.mColour, nameof (colour)) : this.inheritedPathLayer.colour;
	  set
	  {
		if (this.inheritedPathLayer != null)
		  this.BreakInheritance(false);
		this.SetValueAndThrowChange<uint>(value, ref this.mColour, nameof (colour));
	  }
	}

	public override void PostDeserialise(GMProject _project)
	{
	  base.PostDeserialise(_project);
	  this.UpdateInheritance();
	  // The patch list is copied to the parent before RemoveBadReferences runs.
	  this.parent?.m_refPatchList.AddRange(this.m_refPatchList);
	  this.RemoveBadReferences();
	}
  }
}
