/*
 * A room item that places a sprite with a size, four region values and a colour. Each of these
 * reads from the inherited graphic while inheritItemSettings is on, and any write breaks
 * inheritance when an inherited graphic exists. UpdateInheritance links the item to the item with
 * the same name in the inherited asset layer. It switches on item-level inheritance when the
 * owning layer inherits its settings.
 */
using System.Runtime.Serialization;
using System.Xml.Serialization;
using GMSCLibrary23;
using Newtonsoft.Json;
using SolbeTec.Inspector23;
using SolbeTec.ResourcesAUG23.FastSerialisation;

namespace SolbeTec.ResourcesAUG23;

[DataContract]
public class GMRGraphic : GMRItem
{
    private GMSprite mSprite;

    private int mW;

    private int mH;

    private int mU0;

    private int mV0;

    private int mU1;

    private int mV1;

    /// <summary>
    /// Colour defaults to uint.MaxValue, all bits set.
    /// </summary>
    private uint mColour = uint.MaxValue;

    /// <summary>
    /// Is null when there is no inherited item or it is not a graphic. In both cases the getters
    /// use the local fields.
    /// </summary>
    private GMRGraphic inheritedGraphic => inheritedItem as GMRGraphic;

    [DataMember]
    [CanInherit]
    [JsonConverter(typeof(ResourceLinkConverter))]
    [GMSCSymbolicLink(typeof(ResourceSymbolicLink))]
    public GMSprite spriteId
    {
        get
        {
            if (inheritItemSettings && inheritedGraphic != null)
            {
                return inheritedGraphic.spriteId;
            }
            return GetValue(mSprite);
        }
        set
        {
            // Setters break inheritance whenever an inherited graphic exists, whatever the current
            // value of inheritItemSettings.
            if (inheritedGraphic != null)
            {
                BreakInheritance();
            }
            // DeleteOnNullId gets the incoming sprite before the stored reference is updated.
            DeleteOnNullId(value);
            UpdateResourceReference(value, ref mSprite);
        }
    }

    [DataMember]
    [CanInherit]
    public int w
    {
        get
        {
            if (inheritItemSettings && inheritedGraphic != null)
            {
                return inheritedGraphic.w;
            }
            return GetValue(mW);
        }
        set
        {
            if (inheritedGraphic != null)
            {
                BreakInheritance();
            }
            SetValueAndThrowChange(value, ref mW);
        }
    }

    [DataMember]
    [CanInherit]
    public int h
    {
        get
        {
            if (inheritItemSettings && inheritedGraphic != null)
            {
                return inheritedGraphic.h;
            }
            return GetValue(mH);
        }
        set
        {
            if (inheritedGraphic != null)
            {
                BreakInheritance();
            }
            SetValueAndThrowChange(value, ref mH);
        }
    }

    [DataMember]
    [CanInherit]
    public int u0
    {
        get
        {
            if (inheritItemSettings && inheritedGraphic != null)
            {
                return inheritedGraphic.u0;
            }
            return GetValue(mU0);
        }
        set
        {
            if (inheritedGraphic != null)
            {
                BreakInheritance();
            }
            SetValueAndThrowChange(value, ref mU0);
        }
    }

    [DataMember]
    [CanInherit]
    public int v0
    {
        get
        {
            if (inheritItemSettings && inheritedGraphic != null)
            {
                return inheritedGraphic.v0;
            }
            return GetValue(mV0);
        }
        set
        {
            if (inheritedGraphic != null)
            {
                BreakInheritance();
            }
            SetValueAndThrowChange(value, ref mV0);
        }
    }

    [DataMember]
    [CanInherit]
    public int u1
    {
        get
        {
            if (inheritItemSettings && inheritedGraphic != null)
            {
                return inheritedGraphic.u1;
            }
            return GetValue(mU1);
        }
        set
        {
            if (inheritedGraphic != null)
            {
                BreakInheritance();
            }
            SetValueAndThrowChange(value, ref mU1);
        }
    }

    [DataMember]
    [CanInherit]
    public int v1
    {
        get
        {
            if (inheritItemSettings && inheritedGraphic != null)
            {
                return inheritedGraphic.v1;
            }
            return GetValue(mV1);
        }
        set
        {
            if (inheritedGraphic != null)
            {
                BreakInheritance();
            }
            SetValueAndThrowChange(value, ref mV1);
        }
    }

    [DataMember]
    [CanInherit]
    public uint colour
    {
        get
        {
            if (inheritItemSettings && inheritedGraphic != null)
            {
                return inheritedGraphic.colour;
            }
            return GetValue(mColour);
        }
        set
        {
            if (inheritedGraphic != null)
            {
                BreakInheritance();
            }
            SetValueAndThrowChange(value, ref mColour);
        }
    }

    public override void UpdateInheritance()
    {
        if (ResourceState.Active != base.State)
        {
            return;
        }
        base.UpdateInheritance();
        // An existing link is kept. Only an unlinked item searches the inherited asset layer, and
        // it matches by name only; no match leaves the link null.
        if (inheritedItemId == null)
        {
            inheritedItemId = (base.OwnerLayer?.inheritedLayer as GMRAssetLayer)?.assets.Find((GMRItem x) => x.name == name);
        }
        if (inheritedItem != null)
        {
            // A missing owner layer gives a null flag, which GetValueOrDefault treats as false.
            // This method only ever turns inheritItemSettings on and never turns it off.
            bool? inheritLayerSettings = base.OwnerLayer?.inheritLayerSettings;
            if (inheritLayerSettings.GetValueOrDefault())
            {
                base.inheritItemSettings = true;
            }
        }
    }

    public override void PostDeserialise(GMProject _project)
    {
        base.PostDeserialise(_project);
        // Reference patches gathered on this item are handed to its parent layer, if there is one,
        // which passes them further up in turn.
        parent?.m_refPatchList.AddRange(m_refPatchList);
    }

    public override void PostImport(GMProject _project)
    {
        base.PostImport(_project);
        // Runs after the base import and checks the effective sprite, which may be the inherited
        // one.
        DeleteOnNullId(spriteId);
    }
}
