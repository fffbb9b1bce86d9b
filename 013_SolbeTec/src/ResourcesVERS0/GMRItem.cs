using System.Reflection;
using System.Runtime.Serialization;

using SolbeTec;
using SolbeTec.Resources.FastSerialisation;

using Newtonsoft.Json;
using GMSCLibrary23;

namespace SolbeTec.Resources
{
    /// <summary>
    /// Base for anything placed on a room layer: position, freezing, and a link to the parent
    /// room's matching item.
    /// </summary>
    [DataContract]
    public class GMRItem : ResourceBase
    {
        public GMRLayer OwnerLayer
        {
            get { return parent as GMRLayer; }
        }
        public GMRoom OwnerRoom
        {
            get { return OwnerLayer?.OwnerRoom; }
        }

        /// <summary>The room (or UI room) the item is in: the first room up its parents.</summary>
        public ResourceBase OwnerResource
        {
            get
            {
                for (var p = parent; p != null; p = p.parent)
                    if (p is GMRoom || p is GMRoomUI)
                        return p;
                return OwnerRoom;
            }
        }

        [DataMember]
        [JsonConverter(typeof(ResourceLinkConverter))]
        [GMSCSymbolicLink(typeof(ResourceSymbolicLink))]
        public GMRItem inheritedItemId
        {
            get { return mInheritedItemRes; }
            set
            {
                if (value != mInheritedItemRes)
                {
                    GMRItem old = mInheritedItemRes;
                    mInheritedItemRes = value;
                    Throw_Change("inheritedItem");

                    SetReferencedResourceListener(old, mInheritedItemRes, InheritedItemChanged);
                }
            }
        }
        GMRItem mInheritedItemRes = null;

        [UndoDisable]
        public GMRItem inheritedItem
        {
            get
            {
                // An item not held by a layer reports no parent, even if a link is stored.
                if (OwnerLayer == null)
                    return null;

                return inheritedItemId;
            }
        }

        [DataMember]
        public bool frozen
        {
            get { return GetValue<bool>(mFrozen, "frozen"); }
            set
            {
                // Items on a frozen layer cannot be unfrozen on their own.
                if (!value && OwnerLayer?.hierarchyFrozen == true)
                    return;

                SetValueAndThrowChange<bool>(value, ref mFrozen, "frozen");
            }
        }
        bool mFrozen = false;

        public bool CanEdit()
        {
            if (frozen)
                return false;

            if ((parent as GMRLayer)?.hierarchyFrozen == true)
                return false;

            return true;
        }

        [DataMember]
        public bool ignore
        {
            get { return GetValue<bool>(mIgnore, "ignore"); }
            set { SetValueAndThrowChange<bool>(value, ref mIgnore, "ignore"); }
        }
        bool mIgnore = false;

        [DataMember]
        public bool inheritItemSettings
        {
            get { return GetValue<bool>(mInheritItemSettings, "inheritItemSettings"); }
            set { SetValueAndThrowChange<bool>(value, ref mInheritItemSettings, "inheritItemSettings"); }
        }
        bool mInheritItemSettings = false;

        [DataMember]
        [CanInherit]
        [Inspector.Inspectable("CanvasItem_Position", FieldName = "Inspector_Field_X", Category = "Inspector_Category_Properties", Order = 100)]
        public float x
        {
            // Same read-through rule as the instance settings: the parent is used only when the
            // flag is set and a parent exists.
            get { return inheritItemSettings && inheritedItem != null ? inheritedItem.x : GetValue<float>(mX, "x"); }
            set
            {
                if (inheritedItem != null) BreakInheritance();
                SetValueAndThrowChange<float>(value, ref mX, "x");
            }
        }
        float mX = 0;

        [DataMember]
        [CanInherit]
        [Inspector.Inspectable("CanvasItem_Position", FieldName = "Inspector_Field_Y", Category = "Inspector_Category_Properties", Order = 110)]
        public float y
        {
            get { return inheritItemSettings && inheritedItem != null ? inheritedItem.y : GetValue<float>(mY, "y"); }
            set
            {
                if (inheritedItem != null) BreakInheritance();
                SetValueAndThrowChange<float>(value, ref mY, "y");
            }
        }
        float mY = 0;

        public override string GetPath(string _name = null)
        {
            return string.Empty;
        }

        public void AddToProject(GMProject _project)
        {
            project = _project;
            _project.AddResourceNameLookup(this, true);
        }

        public override bool ReferencedByName()
        {
            return true;
        }

        public override bool NameMustBeUnique()
        {
            return true;
        }

        public override void PostDeserialise(GMProject _project)
        {
            base.PostDeserialise(_project);

            _project.AddResourceNameLookup(this, true);

            SetReferencedResourceListener(null, mInheritedItemRes, InheritedItemChanged);
        }

        public virtual void UpdateInheritance()
        {
            if (State != ResourceState.Active) return;

            // Only a layer that has turned inheritance off forces its items to break; a missing
            // layer leaves them as they are.
            if (OwnerLayer?.inheritLayerSettings == false && inheritItemSettings && !ProjectInfo.IsLoading)
                BreakInheritance();

            Throw_Change("inheritedItem");
        }

        public virtual void BreakInheritance()
        {
            if (State != ResourceState.Active) return;

            // Copy our parent's properties into ours
            bool breakingLayer = inheritItemSettings;
            inheritItemSettings = false;

            if (breakingLayer && inheritedItemId != null)
            {
                var properties = GetType().GetProperties();
                foreach (PropertyInfo prop in properties)
                {
                    if (prop.IsDefined(typeof(CanInheritAttribute)))
                    {
                        // Runs after the flag is cleared, so each getter reads the parent's value
                        // directly; the setters then store it, and because the flag is already off
                        // BreakInheritance returns at once.
                        prop.SetValue(this, prop.GetValue(inheritedItemId));
                    }
                }
            }

            // Ensure that our whole layer has deinherited, too.
            if (breakingLayer)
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
            // Settings are copied from the parent before the link is dropped, so the item keeps
            // its current look.
            BreakInheritance();
            inheritedItemId = null;
        }
        protected void InheritedItemChanged(object _sender, string _property)
        {
            Throw_Change(_property);
        }

        protected void DeleteOnNullId(ResourceBase _res)
        {
            if (State == ResourceState.Active && _res == null)
            {
                var layer = parent as GMRLayer;
                if (layer != null)
                {
                    layer.RemoveDeletedItem(this);
                    Delete();
                }
            }
        }

        public override void Delete()
        {
            // Dropping the link first also detaches the change listener from the parent item.
            inheritedItemId = null;
            base.Delete();
        }
    }
}
