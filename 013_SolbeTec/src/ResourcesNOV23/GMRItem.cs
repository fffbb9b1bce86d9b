/*
 * Base for items placed on room layers: position, frozen and ignore flags, and a link to the
 * matching item in a parent room. While inheritItemSettings is on, properties marked CanInherit
 * read through the link. BreakInheritance copies those values into the item by reflection, clears
 * the flag and tells the owning layer. The link also carries a change listener, so edits to the
 * parent item are re-raised here.
 */
using Newtonsoft.Json;
using System;
using System.Runtime.Serialization;
using SolbeTec.Inspector23;
using SolbeTec.Resources;
using SolbeTec.ResourcesNOV23.FastSerialisation;
using static SolbeTec.Inspector23.Inspector;

namespace SolbeTec.ResourcesNOV23
{
    [DataContract]
    public class GMRItem : ResourceBase
    {
        /// <summary>
        /// Link to the item in the parent room; it is changed through inheritedItemId so the
        /// listener moves with it.
        /// </summary>
        private GMRItem mInheritedItemRes;
        private bool mFrozen;
        private bool mIgnore;
        private bool mInheritItemSettings;
        private float mX;
        private float mY;

        /// <summary>
        /// An item not parented to a layer has no owner layer or room.
        /// </summary>
        public GMRLayer OwnerLayer => parent as GMRLayer;
        public GMRoom OwnerRoom => OwnerLayer?.OwnerRoom;
        

        [DataMember]
        [JsonConverter(typeof(ResourceLinkConverter))]
        [GMSCLibrary23.GMSCSymbolicLink(typeof(ResourceSymbolicLink))]
        public GMRItem inheritedItemId
        { 
            get => mInheritedItemRes;
            set
            {
                // Assigning the same item does nothing, so no change is raised and the listener is
                // not re-attached.
                if (value != mInheritedItemRes)
                {
                    GMRItem old = mInheritedItemRes;
                    mInheritedItemRes = value;
                    Throw_Change(nameof(inheritedItem), null, true);
                    // Moves the change listener from the old linked item to the new one.
                    SetReferencedResourceListener(old, mInheritedItemRes, InheritedItemChanged, null);
                }
            }
        }

        [UndoDisable]
        public GMRItem inheritedItem => OwnerLayer is null ? null : inheritedItemId;

        [DataMember]
        public bool frozen
        {
            get => GetValue(mFrozen);
            set
            {
                // Unfreezing is silently dropped while the layer hierarchy is frozen; freezing is
                // always stored.
                if (!value)
                {
                    // check if the layer is locked
                    if ((OwnerLayer?.hierarchyFrozen) ?? false) { return; }
                }

                SetValueAndThrowChange(value, ref mFrozen);
            }
        }

        public bool CanEdit()
        {
            // Editable only when neither the item nor its layer hierarchy is frozen.
            if(frozen) { return false; }
            if ((parent as GMRLayer)?.hierarchyFrozen ?? false) { return false; }
            return true;
        }

        [DataMember]
        public bool ignore
        {
            get => GetValue(mIgnore);
            set => SetValueAndThrowChange(value, ref mIgnore);
        }

        [DataMember]
        public bool inheritItemSettings
        {
            get => GetValue(mInheritItemSettings);
            set => SetValueAndThrowChange(value, ref mInheritItemSettings);
        }

        [DataMember]
        [CanInherit]
        [Inspectable("CanvasItem_Position", null, 83, FieldName = "Inspector_Field_X", Category = "Inspector_Category_Properties", Order = 100)]
        public float x
        {
            // x and y follow the same rule as the instance properties: read through the link while
            // inheriting, break inheritance on write.
            get => inheritItemSettings && (inheritedItem != null) ? inheritedItem.x : GetValue(mX);
            set
            { 
                if (inheritedItem != null) { BreakInheritance(); }
                SetValueAndThrowChange(value, ref mX);
            }
        }

        [DataMember]
        [CanInherit]
        [Inspectable("CanvasItem_Position", null, 92, FieldName = "Inspector_Field_Y", Category = "Inspector_Category_Properties", Order = 110)]
        public float y
        {
            get => inheritItemSettings && (inheritedItem != null) ? inheritedItem.y : GetValue(mY);
            set
            {
                if (inheritedItem != null) { BreakInheritance(); }
                SetValueAndThrowChange(value, ref mY);
            }
        }
        
        /// <summary>
        /// Room items have no path of their own.
        /// </summary>
        public override string GetPath(string _name = null) => string.Empty;

        public void AddToProject(GMProject _project)
        {
            project = _project;
            // Registers the item for lookup by name, matching ReferencedByName and
            // NameMustBeUnique below.
            _project.AddResourceNameLookup(this, true);
        }


        public override bool ReferencedByName() => true;
        public override bool NameMustBeUnique() => true;

        public override void PostDeserialise(GMProject _project)
        {
            base.PostDeserialise(_project);
            _project.AddResourceNameLookup(this, true);
            // Attaches the listener to the loaded link; null as the old item means nothing is
            // detached.
            SetReferencedResourceListener(null, mInheritedItemRes, InheritedItemChanged, null);
        }

        public virtual void UpdateInheritance()
        {
            if (State != ResourceState.Active) { return; }   // OwnerLayer is null before deserialisation
            // Breaks when the layer exists and no longer inherits its settings while this item
            // still does, outside loading; with no owner layer the coalesce to true keeps the
            // inheritance.
            if (!(OwnerLayer?.inheritLayerSettings ?? true) && inheritItemSettings && !ProjectInfo.IsLoading)
            { BreakInheritance(); }
            // Raised in every active case so views re-read inheritedItem.
            Throw_Change(nameof(inheritedItem), null, true);
        }

        public virtual void BreakInheritance()
        {
            if (State != ResourceState.Active) { return; } // OwnerLayer is null before deserialisation
            // The flag is cleared before copying, so each CanInherit setter called below re-enters
            // BreakInheritance with update false and copies nothing further.
            bool update = inheritItemSettings;
            inheritItemSettings = false;

            if (update && inheritedItemId != null)
            {
                // Every public property marked CanInherit is read from the linked item, which
                // still follows its own link, and written here; for x and y this stores the
                // parent's current position locally.
                foreach (System.Reflection.PropertyInfo prop in GetType().GetProperties())
                {
                    if (Attribute.IsDefined(prop, typeof(CanInheritAttribute)))
                    { prop.SetValue(this, prop.GetValue(inheritedItemId)); }
                }
            }

            // layer crossrefs inheritance so that no further checks are needed
            if (update) { OwnerLayer.BreakInheritance(false); }
        }

        public virtual void InheritAll(bool _fromNewRoom = true)
        {
            // Only a new room turns inheritance on; otherwise the current setting is kept.
            if (_fromNewRoom) { inheritItemSettings = true; }
        }

        internal virtual void RemoveInheritance()
        { BreakInheritance(); inheritedItemId = null; }

        /// <summary>
        /// The parent's property name is raised unchanged, so an edit of x on the parent appears as
        /// a change of x here.
        /// </summary>
        protected void InheritedItemChanged(object _sender, string _property) { Throw_Change(_property, null, true); }

        protected void DeleteOnNullId(ResourceBase _res)
        {
            // Only an active item whose reference is null and whose parent is a layer is removed
            // from that layer and deleted.
            if (State is ResourceState.Active && _res is null)
            {
                if (parent is GMRLayer layer)
                {
                    layer.RemoveDeletedItem(this);
                    Delete();
                }
            }
        }
        public override void Delete()
        {
            // Clearing the link first detaches the listener from the parent item.
            inheritedItemId = null;
            base.Delete();
        }
    }
}
