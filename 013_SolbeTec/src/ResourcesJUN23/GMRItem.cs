/*
 * Serves as the base for items placed on a room layer, holding position, freeze and ignore flags,
 * and the link to the item in an inherited room that this one follows. The link is stored in
 * inheritedItemId, but reads use inheritedItem, which is null while the item has no owning layer.
 * While inheritItemSettings is on, [CanInherit] properties read from the linked item.
 * BreakInheritance ends that by copying each such property down through reflection and notifying
 * the owning layer. Subclasses extend UpdateInheritance, InheritAll and RemoveInheritance.
 */
using System.Reflection;
using System.Runtime.Serialization;
using Newtonsoft.Json;
using SolbeTec.Inspector23;
using GMSCLibrary23;
using SolbeTec.ResourcesJUN23.FastSerialisation;

namespace SolbeTec.ResourcesJUN23;

[DataContract]
public class GMRItem : ResourceBase
{
    public GMRLayer OwnerLayer => parent as GMRLayer;
    public GMRoom OwnerRoom => OwnerLayer?.OwnerRoom;

    //
    // The instance or tilemap that this one is based off
    //

    private GMRItem mInheritedItemRes = null;
    [DataMember]
    [JsonConverter(typeof(ResourceLinkConverter))]
    [GMSCSymbolicLink(typeof(ResourceSymbolicLink))]
    public GMRItem inheritedItemId
    {
        get => mInheritedItemRes;
        set
        {
            // On a real change, the "inheritedItem" change is raised and the change listener moves
            // from the old linked item to the new one.
            if (value != mInheritedItemRes)
            {
                var oldValue = mInheritedItemRes;
                mInheritedItemRes = value;
                Throw_Change("inheritedItem", throwInAllResource: true);
                SetReferencedResourceListener(oldValue, mInheritedItemRes, InheritedItemChanged, null);
            }
        }
    }

    /// <summary>
    /// Null whenever the item has no owning layer, even if a link is stored.
    /// </summary>
    [UndoDisable]
    public GMRItem inheritedItem => OwnerLayer == null ? null : inheritedItemId;


    private bool mFrozen;
    [DataMember]
    public bool frozen
    {
        get => GetValue(mFrozen, "frozen");
        set
        {
            // Freezing is always allowed; unfreezing is silently ignored while the owning layer's
            // hierarchy is frozen.
            if (!value)
            {
                if (OwnerLayer?.hierarchyFrozen ?? false)
                    return; // Cannot unfreeze items in a frozen hierarchy
            }
            SetValueAndThrowChange(value, ref mFrozen, "frozen");
        }
    }


    /// <summary>
    /// Either the item's own flag or a frozen layer hierarchy blocks editing.
    /// </summary>
    public bool CanEdit()
    {
        if (frozen)
            return false;
        if ((parent as GMRLayer)?.hierarchyFrozen ?? false)
            return false;
        return true;
    }


    private bool mIgnore;
    [DataMember]
    public bool ignore { get => GetValue(mIgnore, "ignore"); set => SetValueAndThrowChange(value, ref mIgnore, "ignore"); }

    private bool mInheritItemSettings;
    [DataMember]
    public bool inheritItemSettings { get => GetValue(mInheritItemSettings, "inheritItemSettings"); set => SetValueAndThrowChange(value, ref mInheritItemSettings, "inheritItemSettings"); }

    private float mX;
    [DataMember]
    [CanInherit]
    [Inspectable("CanvasItem_Position", null, 83, FieldName = "Inspector_Field_X", Category = "Inspector_Category_Properties", Order = 100)]
    public float x { get => inheritItemSettings && inheritedItem != null ? inheritedItem.x : GetValue(mX, "x"); set { if (inheritedItem != null) BreakInheritance(); SetValueAndThrowChange(value, ref mX, "x"); } }

    private float mY;
    [DataMember]
    [CanInherit]
    [Inspectable("CanvasItem_Position", null, 92, FieldName = "Inspector_Field_Y", Category = "Inspector_Category_Properties", Order = 110)]
    public float y { get => inheritItemSettings && inheritedItem != null ? inheritedItem.y : GetValue(mY, "y"); set { if (inheritedItem != null) BreakInheritance(); SetValueAndThrowChange(value, ref mY, "y"); } }

    public override string GetPath(string _name = null) => string.Empty;

    public void AddToProject(GMProject _project)
    {
        project = _project;
        _project.AddResourceNameLookup(this, true);
    }

    public override bool ReferencedByName() => true;
    public override bool NameMustBeUnique() => true;

    public override void PostDeserialise(GMProject _project)
    {
        base.PostDeserialise(_project);

        // Registers the loaded item for name lookup and attaches the listener to the loaded link,
        // with no previous item to detach.
        _project.AddResourceNameLookup(this, true);

        SetReferencedResourceListener(null, mInheritedItemRes, InheritedItemChanged, null);
    }

    public virtual void UpdateInheritance()
    {
        if (State != ResourceState.Active)
            return;

        // Breaks only when the owning layer exists and has stopped inheriting, and never while
        // loading. The change is raised in every active case.
        if (OwnerLayer?.inheritLayerSettings == false && inheritItemSettings && !ProjectInfo.IsLoading)
            BreakInheritance();
        Throw_Change("inheritedItem", throwInAllResource: true);
    }

    public virtual void BreakInheritance()
    {
        if (State != ResourceState.Active)
            return;

        bool wasInheriting = inheritItemSettings;

        // The flag is cleared before copying, so each setter called below finds no inheritance to
        // break and stores into its local field.
        inheritItemSettings = false;

        if (wasInheriting && inheritedItemId != null)
        {
            // Every public [CanInherit] property is copied: a linked item at x 32 leaves this item
            // with x 32 after the break.
            foreach (PropertyInfo p in GetType().GetProperties())
            {
                if (p.IsDefined(typeof(CanInheritAttribute)))
                    p.SetValue(this, p.GetValue(inheritedItemId));
            }
        }

        // The owning layer is notified only when inheritance actually ended here.
        if (wasInheriting)
            OwnerLayer.BreakInheritance(false);
    }

    public virtual void InheritAll(bool _fromNewRoom = true)
    {
        if (_fromNewRoom)
        {
            inheritItemSettings = true;
        }
    }

    internal virtual void RemoveInheritance()
    {
        // Breaking while the link still exists copies the inherited values; clearing the link
        // first would lose them.
        BreakInheritance();
        inheritedItemId = null;
    }

    /// <summary>
    /// Relays a change on the linked item under the same property name.
    /// </summary>
    protected void InheritedItemChanged(object _sender, string _property) => Throw_Change(_property, null, true);

    /// <summary>
    /// Acts only on an active item given no resource, and only when it sits in a layer, which
    /// removes it from its list before it is deleted.
    /// </summary>
    protected void DeleteOnNullId(ResourceBase _res)
    {
        if (State == ResourceState.Active && _res == null)
        {
            if (parent is GMRLayer layer)
            {
                layer.RemoveDeletedItem(this);
                this.Delete();
            }
        }
    }

    public override void Delete()
    {
        // Clearing the link first detaches the listener from the linked item.
        inheritedItemId = null;
        base.Delete();
    }
}
