/*
 * A room asset-layer item that draws a sprite region with a size, two corner points and a tint
 * colour. Each property reads from the item it inherits from while inheritItemSettings is on and
 * that item is a GMRGraphic, and from its own field otherwise. Every setter calls BreakInheritance
 * when an inherited graphic exists, and only then stores the value. UpdateInheritance links the
 * item to a same-named asset on the inherited layer, and PostDeserialise hands this item's
 * reference patches up to its parent.
 */
using System.Security.Policy;
using SolbeTec.Inspector23LTS22;

namespace SolbeTec.ResourcesLTS22
{
	[System.Runtime.Serialization.DataContract]
	public class GMRGraphic : GMRItem
	{
		/// <summary>
		/// Changed only through UpdateResourceReference in the spriteId setter, never assigned
		/// directly.
		/// </summary>
		private GMSprite mSprite = null;

		private int mW = 0;

		private int mH = 0;

		private int mU0 = 0;

		private int mV0 = 0;

		private int mU1 = 0;

		private int mV1 = 0;

		/// <summary>
		/// The tint starts with all bits set (0xffffffff).
		/// </summary>
		private uint mColour = 0xffffffff;

		private GMRGraphic inheritedGraphic
		{
			get
			{
				// The as cast yields null when the inherited item is some other GMRItem type, so
				// the getters fall back to the local fields.
				return inheritedItem as GMRGraphic;
			}
		}

		[System.Runtime.Serialization.DataMember]
		[CanInherit]
		[Newtonsoft.Json.JsonConverter(typeof(ResourceLinkConverter))]
		public GMSprite spriteId
		{
			get
			{
				if (inheritItemSettings && inheritedGraphic != null)
					return inheritedGraphic.spriteId;
				else
					return GetValue(mSprite);
			}
			set
			{
                // The break happens whenever an inherited graphic exists, even if
                // inheritItemSettings is already off.
                if (inheritedGraphic != null)
                    BreakInheritance();
				// DeleteOnNullId runs before the reference is swapped, so it sees the old mSprite
				// still in place.
				DeleteOnNullId(value);
				UpdateResourceReference(value, ref mSprite);
			}
		}

		[System.Runtime.Serialization.DataMember]
		[CanInherit]
		public int w
		{
			get
			{
				if (inheritItemSettings && inheritedGraphic != null)
					return inheritedGraphic.w;
				else
					return GetValue(mW);
			}
			set
			{
                if (inheritedGraphic != null)
                    BreakInheritance();
				SetValueAndThrowChange(value, ref mW);
			}
		}

		[System.Runtime.Serialization.DataMember]
		[CanInherit]
		public int h
		{
			get
			{
				if (inheritItemSettings && inheritedGraphic != null)
					return inheritedGraphic.h;
				else
					return GetValue(mH);
			}
			set
			{
                if (inheritedGraphic != null)
                    BreakInheritance();
				SetValueAndThrowChange(value, ref mH);
			}
		}

		[System.Runtime.Serialization.DataMember]
		[CanInherit]
		public int u0
		{
			get
			{
				if (inheritItemSettings && inheritedGraphic != null)
					return inheritedGraphic.u0;
				else
					return GetValue(mU0);
			}
			set
			{
                if (inheritedGraphic != null)
                    BreakInheritance();
				SetValueAndThrowChange(value, ref mU0);
			}
		}

		[System.Runtime.Serialization.DataMember]
		[CanInherit]
		public int v0
		{
			get
			{
				if (inheritItemSettings && inheritedGraphic != null)
					return inheritedGraphic.v0;
				else
					return GetValue(mV0);
			}
			set
			{
                if (inheritedGraphic != null)
                    BreakInheritance();
				SetValueAndThrowChange(value, ref mV0);
			}
		}

		[System.Runtime.Serialization.DataMember]
		[CanInherit]
		public int u1
		{
			get
			{
				if (inheritItemSettings && inheritedGraphic != null)
					return inheritedGraphic.u1;
				else
					return GetValue(mU1);
			}
			set
			{
                if (inheritedGraphic != null)
                    BreakInheritance();
				SetValueAndThrowChange(value, ref mU1);
			}
		}

		[System.Runtime.Serialization.DataMember]
		[CanInherit]
		public int v1
		{
			get
			{
				if (inheritItemSettings && inheritedGraphic != null)
					return inheritedGraphic.v1;
				else
					return GetValue(mV1);
			}
			set
			{
                if (inheritedGraphic != null)
                    BreakInheritance();
				SetValueAndThrowChange(value, ref mV1);
			}
		}

		[System.Runtime.Serialization.DataMember]
		[CanInherit]
		public uint colour
		{
			get
			{
				if (inheritItemSettings && inheritedGraphic != null)
					return inheritedGraphic.colour;
				else
					return GetValue(mColour);
			}
			set
			{
                if (inheritedGraphic != null)
                    BreakInheritance();
				SetValueAndThrowChange(value, ref mColour);
			}
		}

		public override void UpdateInheritance()
		{
			// Items that are not Active are skipped entirely, including the base update.
			if (State != ResourceState.Active)
				return;
			base.UpdateInheritance();
			// The lookup runs only when no inherited id is set yet; List.Find takes the first
			// asset with a matching name, and the result is null if the owner layer, its inherited
			// layer or a match is missing.
			if (inheritedItemId == null)
				inheritedItemId = (OwnerLayer?.inheritedLayer as GMRAssetLayer)?.assets.Find(x => x.name == name);
            if (inheritedItem != null)
            {
                // Comparing with true treats a null OwnerLayer as false, so settings inheritance
                // is only switched on, never off, here.
                if (OwnerLayer?.inheritLayerSettings == true)
                    inheritItemSettings = true;
            }
		}

		public override void PostDeserialise(GMProject _project)
		{
			base.PostDeserialise(_project);
            // Patches are handed to the parent only when there is one; otherwise they stay in this
            // item's own list.
            if (parent != null)
                parent.m_refPatchList.AddRange(m_refPatchList);
		}
	}

}
