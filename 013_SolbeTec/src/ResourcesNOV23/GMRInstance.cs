/*
 * Represents one placed object in a room layer: the object it creates, its per-instance variable
 * overrides, colour, rotation, scale, image frame and speed, and its creation code file. Each
 * inheritable property reads from the linked instance in a parent room while inheritItemSettings
 * is on. Any write first calls BreakInheritance, which copies the inherited values into the local
 * fields before the new value is stored. The link is found by name in UpdateInheritance, and
 * creation code follows it separately through inheritCode. PostDeserialise parents the overrides
 * and attaches the listener on the referenced object, and the overrides are also exposed as
 * sub-resources through IResourceContainer.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using SolbeTec.Inspector23;
using SolbeTec.Resources;
using SolbeTec.ResourcesNOV23.FastSerialisation;

namespace SolbeTec.ResourcesNOV23
{
    [DataContract]
    public class GMRInstance : GMRItem, IResourceContainer
    {
        /// <summary>
        /// Per-instance variable overrides; each entry is parented to this instance in
        /// PostDeserialise and listed as a sub-resource by GetResources.
        /// </summary>
        private ResourceList<GMOverriddenProperty> mProperties = new ();
        private bool mIsDnd;
        private GMObject mObjectRes;
        private bool mInheritCode;
        private bool mHasCreationCode;
        /// <summary>
        /// Defaults to every bit set, which in a packed 32-bit colour is opaque white.
        /// </summary>
        private uint mColour = 0xffffffff;
        private float mRotation;
        /// <summary>
        /// Scales start at 1 so a new instance is unscaled; a negative value is what flipX and
        /// flipY report as flipped.
        /// </summary>
        private float mScaleX = 1;
        private float mScaleY = 1;
        private int mImageIndex;
        private float mImageSpeed = 1;

        /// <summary>
        /// Null both when there is no link and when the linked item is not an instance;
        /// inheritedItem is itself null while the item has no owner layer.
        /// </summary>
        public GMRInstance inheritedInstance => inheritedItem as GMRInstance;

        [DataMember]
        [Inspectable("ObjectEditor_InstProps", null, 24, CustomLayout = "Inspector_ObjectVars", AllowCoalesce = true, AutoExpand = false, Order = 300)]
        public ResourceList<GMOverriddenProperty> properties
        {
            get => GetValue(mProperties);
            set => SetValueAndAlwaysThrowChange(value, ref mProperties);
        }

        [DataMember]
        [InspectableIgnore]
        [CanInherit]
        public bool isDnd
        {
            // While inheriting, the value comes from the linked instance, which may itself
            // inherit, so the read walks up the chain to the first item holding its own value.
            get => inheritItemSettings && (inheritedInstance != null) ? inheritedInstance.isDnd : GetValue(mIsDnd);
            set
            {
                // Breaking first copies every inheritable value from the linked instance into the
                // local fields, so the other properties keep what they showed before this one
                // changes.
                if (inheritedInstance != null) { BreakInheritance(); }
                SetValueAndThrowChange(value, ref mIsDnd);
            }
        }

        [DataMember]
        [CanInherit]
        [InspectableAssetRef(typeof(GMObject), "Inspector_AssetRefFW", Sticky = true, HasDefault = false, Order = 10)]
        [JsonConverter(typeof(ResourceLinkConverter))]
        [GMSCLibrary23.GMSCSymbolicLink(typeof(ResourceSymbolicLink))]
        public GMObject objectId
        {
            get => inheritItemSettings && (inheritedInstance != null) ? inheritedInstance.objectId: GetValue(mObjectRes);
            set
            {
                if (inheritedInstance != null) { BreakInheritance(); }
                // Assigning null removes this instance from its layer and deletes it when the
                // instance is active.
                DeleteOnNullId(value);
                // The old reference is kept so the change listener can be moved from the previous
                // object to the new one; ObjectChanged then forwards sprite and name edits of the
                // object.
                GMObject old = mObjectRes;
                UpdateResourceReference(value, ref mObjectRes);
                SetReferencedResourceListener(old, mObjectRes, ObjectChanged, null);
            }
        }

        public GMObject ObjectResource => objectId;

        [DataMember]
        public bool inheritCode
        {
            get => GetValue(mInheritCode);
            set => SetValueAndThrowChange(value, ref mInheritCode);
        }

        [DataMember]
        [InspectableIgnore]
        public bool hasCreationCode
        {
            // Creation code follows inheritCode rather than inheritItemSettings, so code can stay
            // inherited after the other settings are broken, and the reverse.
            get => inheritCode && (inheritedInstance != null) ? inheritedInstance.hasCreationCode : GetValue(mHasCreationCode);
            set 
            {
                // Turning on own creation code for an active instance stops inheriting the
                // parent's code; in any other state the stored inheritCode is left as it is.
                if (State is ResourceState.Active && value) { inheritCode = false; }
                SetValueAndThrowChange(value, ref mHasCreationCode);
            }
        }

        [DataMember]
        [Inspectable("RoomProperties_Colour", null, 81, CustomLayout = "Inspector_Colour", Category = "Inspector_Category_Properties", Order = 140)]
        [CanInherit]
        public uint colour
        {
            get => inheritItemSettings && (inheritedInstance != null) ? inheritedInstance.colour : GetValue(mColour);
            set
            {
                if (inheritedInstance != null) { BreakInheritance(); }
                SetValueAndThrowChange(value, ref mColour);
            }
        }

        [DataMember]
        [Inspectable("InstanceProperties_Rotation", null, 90, CustomLayout = "Inspector_RotationGadget", Category = "Inspector_Category_Properties", Order = 150)]
        [CanInherit]
        public float rotation
        {
            get => inheritItemSettings && (inheritedInstance != null) ? inheritedInstance.rotation : GetValue(mRotation);
            set
            {
                if (inheritedInstance != null) { BreakInheritance(); }
                SetValueAndThrowChange(value, ref mRotation);
            }
        }

        // Flip is just a shorthand for flipping negatively
        public bool flipX
        {
            // Flipped means a negative scale: a scaleX of -2 reads as true, 2 or 0 as false.
            get => (inheritItemSettings && (inheritedInstance != null)) ? inheritedInstance.flipX : Math.Sign(scaleX) < 0;
            set
            {
                if (inheritedInstance != null) { BreakInheritance(); }
                // Compares the wanted sign with the current one: with scaleX 2 and value true, -1
                // differs from 1, so scaleX becomes -2 through its setter; with scaleX 0,
                // Math.Sign gives 0, so the branch runs for either value and negating leaves a
                // zero scale.
                if ((value ? -1 : 1) != Math.Sign(scaleX))
                {
                    scaleX = -scaleX;
                    Throw_Change(nameof(flipX), null, true);
                }
            }
        }
        // Flip is just a shorthand for flipping negatively
        public bool flipY
        {
            get => (inheritItemSettings && (inheritedInstance != null)) ? inheritedInstance.flipY : Math.Sign(scaleY) < 0;
            set
            {
                if (inheritedInstance != null) { BreakInheritance(); }
                // Same sign test as flipX, applied to scaleY.
                if ((value ? -1 : 1) != Math.Sign(scaleY))
                {
                    scaleY = -scaleY;
                    Throw_Change(nameof(flipY), null, true);
                }
            }
        }

        [DataMember]
        [CanInherit]
        [InspectableRange(LocalisedName = "CanvasItem_Scale", MinRange = -99999, MaxRange = 99999, StepIncrement = 0.1f, Category = "Inspector_Category_Properties", FieldName = "Inspector_Field_X", Order = 120)]
        public float scaleX
        {
            get => inheritItemSettings && (inheritedInstance != null) ? inheritedInstance.scaleX : GetValue(mScaleX);
            set
            {
                if (inheritedInstance != null) { BreakInheritance(); }
                // The previous value is kept so a sign change, such as 1 to -1, also raises a
                // flipX change, and only when SetValueAndThrowChange reports that the value
                // changed.
                float old = mScaleX;
                // throw notification if flipping x
                if (SetValueAndThrowChange(value, ref mScaleX) && Math.Sign(old) != Math.Sign(mScaleX))
                { Throw_Change(nameof(flipX), null, true); }
            }
        }

        [DataMember]
        [CanInherit]
        [InspectableRange(LocalisedName = "CanvasItem_Scale", MinRange = -99999, MaxRange = 99999, StepIncrement = 0.1f, Category = "Inspector_Category_Properties", FieldName = "Inspector_Field_Y", Order = 130)]
        public float scaleY
        {
            get => inheritItemSettings && (inheritedInstance != null) ? inheritedInstance.scaleY : GetValue(mScaleY);
            set
            {
                if (inheritedInstance != null) { BreakInheritance(); }
                float old = mScaleY;
                // throw notification if flipping y
                if (SetValueAndThrowChange(value, ref mScaleY) && Math.Sign(old) != Math.Sign(mScaleY))
                { Throw_Change(nameof(flipY), null, true); }
            }
        }

        [DataMember]
        [CanInherit]
        [Inspectable("InstanceProperties_ImageIndex", null, 175, Category = "Inspector_Category_Properties", Order = 200)]
        public int imageIndex
        {
            get => inheritItemSettings && (inheritedInstance != null) ? inheritedInstance.imageIndex : GetValue(mImageIndex);
            set
            {
                if (inheritedInstance != null) { BreakInheritance(); }
                SetValueAndThrowChange(value, ref mImageIndex);
            }
        }

        [DataMember]
        [CanInherit]
        [Inspectable("InstanceProperties_ImageSpeed", null, 184, Category = "Inspector_Category_Properties", StepIncrement = 0.2f, Order = 210)]
        public float imageSpeed
        {
            get => inheritItemSettings && (inheritedInstance != null) ? inheritedInstance.imageSpeed : GetValue(mImageSpeed);
            set
            {
                if (inheritedInstance != null) { BreakInheritance(); }
                SetValueAndThrowChange(value, ref mImageSpeed);
            }
        }


        /// <summary>
        /// Forwards changes of the referenced object's spriteId or name, or any property name
        /// starting with them, as objectId.&lt;property&gt;; other edits of the object are not
        /// forwarded.
        /// </summary>
        private void ObjectChanged(object _sender, string _property)
        { if (_property.StartsWith(nameof(mObjectRes.spriteId)) || _property.StartsWith(nameof(mObjectRes.name))) { Throw_Change(nameof(objectId) + "." + _property, null, false); } }

        public override void UpdateInheritance()
        {
            // Does nothing until the instance is active.
            if (State != ResourceState.Active) { return; }
            base.UpdateInheritance();
            // Without a stored link, the instance pairs with the same-named instance in the layer
            // its own layer inherits from; an existing link is kept.
            inheritedItemId ??= (OwnerLayer?.inheritedLayer as GMRInstanceLayer)?.instances.Find(x => x.name == name);
            // Settings inheritance is switched on only outside project loading, so values read
            // from disk are not overridden, and only when the owning layer inherits its settings.
            if ((inheritedItem != null) && !ProjectInfo.IsLoading && (OwnerLayer?.inheritLayerSettings ?? false))
            { inheritItemSettings = true; }
        }
        
        public override void InheritAll(bool _fromNewRoom = true)
        {
            base.InheritAll(_fromNewRoom);
            // Only a new room's instances also inherit creation code; base sets
            // inheritItemSettings under the same condition.
            if (_fromNewRoom) { inheritCode = true; }
        }

        internal override void RemoveInheritance()
        {
            base.RemoveInheritance();
            // With the link cleared the instance uses its own creation code file.
            inheritCode = false;
        }

        public override void PostDeserialise(GMProject _project)
        {
            base.PostDeserialise(_project);
            // Overrides are parented before their own PostDeserialise runs, so they can reach this
            // instance during it.
            foreach (GMOverriddenProperty prop in properties)
            {
                prop.parent = this;
                prop.PostDeserialise(_project);
            }
            // Passing null as the old reference only attaches the listener to the loaded object.
            SetReferencedResourceListener(null, mObjectRes, ObjectChanged, null);
            // Hands this instance's pending reference patches up to its layer.
            parent?.m_refPatchList.AddRange(m_refPatchList);
            RemoveBadReferences();
            // Code cannot be inherited without a link, so the flag is cleared and GetCodePath
            // falls back to this instance's own file name.
            if (inheritCode && inheritedItemId == null)
            { inheritCode = false; }
        }

        public override void PostImport(GMProject _project)
        {
            base.PostImport(_project);
            // An imported instance whose object did not resolve is removed from its layer when
            // active.
            DeleteOnNullId(objectId);
        }

        protected override void SetIChangeableOwners()
        {
            base.SetIChangeableOwners();
            // The override list is given this instance as owner after the base owners are set.
            if (properties != null) { properties.Owner = this; }
        }


        #region IResourceContainer Members

        /// <summary>
        /// Instances hold no child resources, only sub-resources, which are the overrides.
        /// </summary>
        public bool ContainsChildren()
        { return false; }

        public bool ContainsSubResources()
        { return true; }

        /// <summary>
        /// _recursive is not used; only the direct overrides are listed, then ordered by the
        /// caller's sort delegate.
        /// </summary>
        public IEnumerable<ResourceBase> GetResources(ContainerSortDelegate _sort, bool _recursive)
        {
            var result = new List<ResourceBase>();
            foreach (GMOverriddenProperty sprite in properties) { result.Add(sprite); }
            return _sort.Invoke(result);
        }

        public bool AddResource(ResourceBase _res)
        {
            // Rejects this instance itself and any resource already parented here; only overrides
            // are accepted.
            if (_res == this) { return false; }
            if (_res.parent == this) { return false; }
            if (_res is GMOverriddenProperty prop)
            {
                // During loading an override is added without the Contains check; otherwise one
                // already in the list is refused.
                if (ProjectInfo.IsLoading || !properties.Contains(prop))
                {
                    properties.Add(prop);
                    return true;
                }
            }
            return false;
        }

        public bool RemoveResource(ResourceBase _res)
        { return _res is GMOverriddenProperty prop && properties.Remove(prop); }

        public bool GetResource(string _resourceName, string _resourcePath, bool _recursive, out ResourceBase _res)
        {
            // A blank path matches by name alone, otherwise the hosted file path must also match;
            // overrides are searched after the instance itself, and _recursive is unused.
            if (_resourceName == name && (string.IsNullOrWhiteSpace(_resourcePath) || _resourcePath == GetHostedFilePath()))
            { _res = this; return true; }
            foreach (GMOverriddenProperty sprite in properties) { if (_resourceName == sprite.name && (string.IsNullOrWhiteSpace(_resourcePath) || _resourcePath == sprite.GetHostedFilePath())) { _res = sprite; return true; } }
            _res = null; return false;
        }

        #endregion


        public string GetCodePath(string _name = null)
        {
            // While code is inherited the path comes from the linked instance with _name passed
            // along, so a null _name makes it use its own name; otherwise an instance named inst_A
            // gives InstanceCreationCode_inst_A.gml.
            return inheritCode && inheritedItem != null
                ? (inheritedInstance.GetCodePath(_name))
                : ("InstanceCreationCode_" + (_name ?? name) + ".gml");
        }

        [Inspectable("InstanceProperties_CreationCode", null, 371, CustomLayout = "Inspector_InstCCPreview", AutoExpand = false, AllowCoalesce = false, Order = 310)]
        public string CreationCodePath
        {
            get
            {
                // Inherited code resolves to the linked instance's full path.
                if (inheritCode && inheritedInstance != null) { return inheritedInstance.CreationCodePath; }
                // Joins the project's folder, the folder of this instance's hosted file, and the
                // code file name.
                string project_path = FileIO.FolderName(ProjectInfo.GetProjectPath(project));
                return FileIO.PathCombine(project_path, FileIO.FolderName(GetHostedFilePath()), GetCodePath());
            }
        }

        protected override bool Rename(string _newName)
        {
            if (!IsActive || (project?.isReadOnly ?? false)) { return true; } // do NOTHING, we are CLOSING the project! Should NEVER get here!

            // The old name must be read before base.Rename changes it, since both file names are
            // built from names.
            string oldName = name;
            if (base.Rename(_newName))
            {
                // Only own creation code has a file to rename; inherited code is named after the
                // linked instance, and an instance without code has no file.
                if (hasCreationCode && !inheritCode)
                {
                    // inheritCode is false here, so GetCodePath builds this instance's own names
                    // instead of delegating.
                    string oldPath = GetCodePath(oldName);
                    string fullPath = GetCodePath(_newName);
                    if (!RenameResourceFile(FileIO.FolderName(GetHostedFilePath()), oldPath, fullPath))
                    { return false; }   // message dialog already done
                }
                return true;
            }
            else { return false; }
        }
    }
}
