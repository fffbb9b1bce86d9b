/*
 * Models an object instance placed on a room's instance layer: which object it uses, how it is
 * drawn (colour, rotation, scale, flips, image index and speed), a list of overridden properties
 * and an optional creation-code file. Each [CanInherit] setting is read from the same-named
 * instance in the inherited layer while inheritItemSettings is on and that instance exists.
 * Setting any of these values while a link exists calls BreakInheritance first, which copies the
 * inherited values into the local fields. Creation code follows a separate inheritCode flag, and
 * both the code path and hasCreationCode resolve through the inherited instance while it is on.
 * The instance is also a resource container whose only sub-resources are its overridden
 * properties. PostDeserialise parents those properties and hooks a listener onto the chosen
 * object.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;

using SolbeTec;
using SolbeTec.Inspector;
using SolbeTec.Resources.FastSerialisation;

using Newtonsoft.Json;
using GMSCLibrary23;

namespace SolbeTec.Resources
{
    [DataContract]
    public partial class GMRInstance : GMRItem, IResourceContainer
    {
        /// <summary>
        /// Null when the inherited item is not a GMRInstance, or when the instance has no owner
        /// layer, because inheritedItem returns null in that case.
        /// </summary>
        public GMRInstance inheritedInstance
        {
            get
            {
                return inheritedItem as GMRInstance;
            }
        }

        #region Overridden Properties

        [DataMember]
        [Inspectable("ObjectEditor_InstProps", Order = 300, CustomLayout = "Inspector_ObjectVars", AllowCoalesce = true)]
        public ResourceList<GMOverriddenProperty> properties
        {
            get { return GetValue<ResourceList<GMOverriddenProperty>>(mProperties, "properties"); }
            set { SetValueAndAlwaysThrowChange<ResourceList<GMOverriddenProperty>>(value, ref mProperties, "properties"); }
        }

        #endregion Overridden Properties

        #region Non-inherited Properties

        [DataMember]
        [InspectableIgnore]
        [CanInherit]
        public bool isDnd
        {
            get { return inheritItemSettings && inheritedInstance != null ? inheritedInstance.isDnd : GetValue<bool>(mIsDnd, "isDnd"); }
            set
            {
                if (inheritedInstance != null) BreakInheritance();
                SetValueAndThrowChange<bool>(value, ref mIsDnd, "isDnd");
            }
        }
        bool mIsDnd = false;

        [DataMember]
        [CanInherit]
        [InspectableAssetRef(typeof(GMObject), "Inspector_AssetRefFW", Order = 10, HasDefault = false, Sticky = true)]
        [JsonConverter(typeof(ResourceLinkConverter))]
        [GMSCSymbolicLink(typeof(ResourceSymbolicLink))]
        public GMObject objectId
        {
            // The inner fallback makes an inheriting instance with no inherited instance read its
            // own stored object, the same result the other getters reach with a single condition.
            get { return inheritItemSettings ? (inheritedInstance != null ? inheritedInstance.objectId : GetValue<GMObject>(mObjectRes, "objectId")) : GetValue<GMObject>(mObjectRes, "objectId"); }
            set
            {
                // Inheritance is broken before the new object is stored so that the copy made by
                // BreakInheritance cannot overwrite it afterwards.
                if (inheritedInstance != null) BreakInheritance();

                // Assigning null to an active instance that sits in a layer removes it from that
                // layer and deletes it. The reference is then still updated to null.
                DeleteOnNullId(value);

                GMObject old = mObjectRes;
                UpdateResourceReference<GMObject>(value, ref mObjectRes, "objectId");
                // The change listener moves from the previous object to the new one, so
                // ObjectChanged only hears from the object currently referenced.
                SetReferencedResourceListener(old, mObjectRes, ObjectChanged);
            }
        }
        GMObject mObjectRes = null;

        public GMObject ObjectResource
        {
            get
            {
                return objectId;
            }
        }

        /// <summary>
        /// This flag is not marked [CanInherit], so BreakInheritance does not copy it. Code
        /// inheritance stays independent of settings inheritance.
        /// </summary>
        [DataMember]
        public bool inheritCode
        {
            get { return GetValue<bool>(mInheritCode, "inheritCode"); }
            set { SetValueAndThrowChange<bool>(value, ref mInheritCode, "inheritCode"); }
        }
        bool mInheritCode = false;

        [DataMember]
        [InspectableIgnore]
        public bool hasCreationCode
        {
            get { return inheritCode && inheritedInstance != null ? inheritedInstance.hasCreationCode : GetValue<bool>(mHasCreationCode, "hasCreationCode"); }
            set
            {
                // Turning creation code on for an active instance stops code inheritance so the
                // instance uses its own file. While loading, when the state is not active, the
                // stored combination is kept as it is.
                if (State == ResourceState.Active)
                {
                    if (value == true)
                        inheritCode = false;
                }
                SetValueAndThrowChange<bool>(value, ref mHasCreationCode, "hasCreationCode");
            }
        }
        bool mHasCreationCode = false;

        [DataMember]
        [CanInherit]
        [Inspectable("RoomProperties_Colour", Order = 140, CustomLayout = "Inspector_Colour", Category = "Inspector_Category_Properties")]
        public uint colour
        {
            get { return inheritItemSettings && inheritedInstance != null ? inheritedInstance.colour : GetValue<uint>(mColour, "colour"); }
            set
            {
                if (inheritedInstance != null) BreakInheritance();
                SetValueAndThrowChange<uint>(value, ref mColour, "colour");
            }
        }
        /// <summary>
        /// The default colour has all bits set.
        /// </summary>
        uint mColour = 0xFFFFFFFF;

        [DataMember]
        [CanInherit]
        [Inspectable("InstanceProperties_Rotation", Order = 150, CustomLayout = "Inspector_RotationGadget", Category = "Inspector_Category_Properties")]
        public float rotation
        {
            get { return inheritItemSettings && inheritedInstance != null ? inheritedInstance.rotation : GetValue<float>(mRotation, "rotation"); }
            set
            {
                if (inheritedInstance != null) BreakInheritance();
                SetValueAndThrowChange<float>(value, ref mRotation, "rotation");
            }
        }
        float mRotation = 0;

        /// <summary>
        /// Not serialised and has no field of its own: the value is the sign of scaleX. For
        /// example, scaleX -2 reads as flipped. A zero scale has sign 0, so it reads as not
        /// flipped.
        /// </summary>
        public bool flipX
        {
            get { return inheritItemSettings && inheritedInstance != null ? inheritedInstance.flipX : (Math.Sign(scaleX) < 0); }
            set
            {
                // Breaking first puts the inherited scale into the local field, so the negation
                // below acts on the value that was being shown.
                if (inheritedInstance != null) BreakInheritance();

                // Example: with scaleX -2, setting false gives wanted 1 against sign -1, so scaleX
                // becomes 2. If the wanted sign already matches, nothing changes and no event is
                // raised.
                int wanted = value ? -1 : 1;
                if (wanted != Math.Sign(scaleX))
                {
                    scaleX = -scaleX;
                    Throw_Change("flipX");
                }
            }
        }

        public bool flipY
        {
            get { return inheritItemSettings && inheritedInstance != null ? inheritedInstance.flipY : (Math.Sign(scaleY) < 0);  }
            set
            {
                if (inheritedInstance != null) BreakInheritance();

                int wanted = value ? -1 : 1;
                if (wanted != Math.Sign(scaleY))
                {
                    scaleY = -scaleY;
                    Throw_Change("flipY");
                }
            }
        }

        [DataMember]
        [CanInherit]
        [InspectableRange(LocalisedName = "CanvasItem_Scale", FieldName = "Inspector_Field_X", StepIncrement = 0.1f, MinRange = -99999, MaxRange = 99999, Category = "Inspector_Category_Properties", Order = 120)]
        public float scaleX
        {
            get { return inheritItemSettings && inheritedInstance != null ? inheritedInstance.scaleX : GetValue<float>(mScaleX, "scaleX"); }
            set
            {
                if (inheritedInstance != null) BreakInheritance();

                float old = mScaleX;
                // A flip change is also reported only when the stored value changed and its sign
                // changed. For example, 1 to -1.5 reports both scaleX and flipX, while 1 to 2
                // reports only scaleX.
                if (SetValueAndThrowChange<float>(value, ref mScaleX, "scaleX") && Math.Sign(old) != Math.Sign(mScaleX))
                    Throw_Change("flipX");
            }
        }
        float mScaleX = 1;

        [DataMember]
        [CanInherit]
        [InspectableRange(LocalisedName = "CanvasItem_Scale", FieldName = "Inspector_Field_Y", StepIncrement = 0.1f, MinRange = -99999, MaxRange = 99999, Category = "Inspector_Category_Properties", Order = 130)]
        public float scaleY
        {
            get { return inheritItemSettings && inheritedInstance != null ? inheritedInstance.scaleY : GetValue<float>(mScaleY, "scaleY"); }
            set
            {
                if (inheritedInstance != null) BreakInheritance();

                float old = mScaleY;
                // Mirrors scaleX: a sign change in scaleY is also reported as flipY.
                if (SetValueAndThrowChange<float>(value, ref mScaleY, "scaleY") && Math.Sign(old) != Math.Sign(mScaleY))
                    Throw_Change("flipY");
            }
        }
        float mScaleY = 1;
        
        [DataMember]
        [CanInherit]
        [Inspectable("InstanceProperties_ImageIndex", Order = 200, Category = "Inspector_Category_Properties")]
        public int imageIndex
        {
            get { return inheritItemSettings && inheritedInstance != null ? inheritedInstance.imageIndex : GetValue<int>(mImageIndex, "imageIndex"); }
            set
            {
                if (inheritedInstance != null) BreakInheritance();
                SetValueAndThrowChange<int>(value, ref mImageIndex, "imageIndex");
            }
        }
        int mImageIndex = 0;

        [DataMember]
        [CanInherit]
        [Inspectable("InstanceProperties_ImageSpeed", Order = 210, StepIncrement = 0.2f, Category = "Inspector_Category_Properties")]
        public float imageSpeed
        {
            get { return inheritItemSettings && inheritedInstance != null ? inheritedInstance.imageSpeed : GetValue<float>(mImageSpeed, "imageSpeed"); }
            set
            {
                if (inheritedInstance != null) BreakInheritance();
                SetValueAndThrowChange<float>(value, ref mImageSpeed, "imageSpeed");
            }
        }
        float mImageSpeed = 1;

        #endregion Non-inherited Properties

        /// <summary>
        /// Forwards only object changes whose names start with spriteId or name, prefixed with
        /// objectId. For example, a rename reaches listeners of this instance as objectId.name.
        /// </summary>
        private void ObjectChanged(object _sender, string _property)
        {
            if (_property.StartsWith("spriteId") || _property.StartsWith("name"))
            {
                Throw_Change("objectId." + _property, null, false);
            }
        }

        /// <summary>
        /// Runs only for active instances. The base call may break settings inheritance first.
        /// </summary>
        public override void UpdateInheritance()
        {
            if (State != ResourceState.Active) return;
            base.UpdateInheritance();

            // Need to find the new parent item while we are loading in, as objects will have already been loaded in the layer being inherited from
            if (inheritedItemId == null)
                inheritedItemId = OwnerLayer?.inheritedLayer is GMRInstanceLayer ? (OwnerLayer.inheritedLayer as GMRInstanceLayer).instances.Find((GMRInstance x) => { return x.name == this.name; }) : null;

            // Also inherit settings if layer wants to up to this point
            if (!ProjectInfo.IsLoading && inheritedItem != null && OwnerLayer?.inheritLayerSettings == true)
                inheritItemSettings = true;
        }

        /// <summary>
        /// Settings inheritance comes from the base call. Code inheritance is switched on only for
        /// the new-room case.
        /// </summary>
        public override void InheritAll(bool _fromNewRoom = true)
        {
            base.InheritAll(_fromNewRoom);

            // Assume inheriting all properties means the items should have continuous code, too.
            if (_fromNewRoom)
            {
                inheritCode = true;
            }
        }

        internal override void RemoveInheritance()
        {
            // The base call copies the inherited values and clears the link. Code inheritance is
            // then turned off so the creation code no longer resolves through the old instance.
            base.RemoveInheritance();

            inheritCode = false;
        }

        /// <summary>
        /// Each overridden property gets this instance as its parent before its own
        /// post-deserialise runs.
        /// </summary>
        public override void PostDeserialise(GMProject _project)
        {
            base.PostDeserialise(_project);

            foreach(var prop in properties)
            {
                prop.parent = this;
                prop.PostDeserialise(_project);
            }

            // There is no earlier object to unhook after loading, so the listener is attached to
            // the loaded object only.
            SetReferencedResourceListener(null, mObjectRes, ObjectChanged);

            // Appends this instance's m_refPatchList entries to the parent's list.
            parent?.m_refPatchList.AddRange(m_refPatchList);

            RemoveBadReferences();

            // A loaded instance that inherits code but has no link would resolve its code path to
            // nothing, so code inheritance is turned off.
            if (inheritCode && inheritedItemId == null)
                inheritCode = false;
        }

        public override void PostImport(GMProject _project)
        {
            base.PostImport(_project);
            // An imported instance with no object is removed from its layer and deleted if it is
            // active.
            DeleteOnNullId(objectId);
        }

        protected override void SetIChangeableOwners()
        {
            base.SetIChangeableOwners();

            if (properties != null)
                properties.Owner = this;
        }

        public bool ContainsChildren()
        {
            return false;
        }

        public bool ContainsSubResources()
        {
            return true;
        }

        /// <summary>
        /// _recursive is not used, because overridden properties have no sub-resources of their
        /// own. The sort delegate decides the final order.
        /// </summary>
        public IEnumerable<ResourceBase> GetResources(ContainerSortDelegate _sort, bool _recursive)
        {
            var subResources = new List<ResourceBase>();
            foreach (var prop in properties)
                subResources.Add(prop);

            return _sort(subResources);
        }
        /// <summary>
        /// Rejects the instance itself and anything already parented here. Only overridden
        /// properties are accepted, and duplicates are refused except while loading, when the
        /// Contains check is skipped.
        /// </summary>
        public bool AddResource(ResourceBase _res)
        {
            if (_res == this) return false;
            if (_res.parent == this) return false;

            if (_res is GMOverriddenProperty prop && (ProjectInfo.IsLoading || !properties.Contains(prop)))
            {
                properties.Add(prop);
                return true;
            }

            return false;
        }
        public bool RemoveResource(ResourceBase _res)
        {
            if (_res is GMOverriddenProperty prop)
                return properties.Remove(prop);

            return false;
        }

        /// <summary>
        /// The instance itself is matched first, then each overridden property, by name. A blank or
        /// whitespace path matches any location. _recursive is not used.
        /// </summary>
        public bool GetResource(string _resourceName, string _resourcePath, bool _recursive, out ResourceBase _res)
        {
            if (_resourceName == name && (String.IsNullOrWhiteSpace(_resourcePath) || _resourcePath == GetHostedFilePath()))
            {
                _res = this;
                return true;
            }
            else
            {
                foreach (var prop in properties)
                {
                    if (_resourceName == prop.name && (String.IsNullOrWhiteSpace(_resourcePath) || _resourcePath == prop.GetHostedFilePath()))
                    {
                        _res = prop;
                        return true;
                    }
                }
            }
            
            _res = null;
            return false;
        }

        /// <summary>
        /// While code is inherited, the call follows the inheritance chain and the file is named
        /// after the item at its end, unless _name is given. That name passes through unchanged.
        /// Example: an instance named inst_1 gives InstanceCreationCode_inst_1.gml.
        /// </summary>
        public string GetCodePath(string _name = null)
        {
            if (inheritCode && inheritedItem != null)
            {
                return (inheritedInstance).GetCodePath(_name);
            }

            var thisName = _name == null ? name : _name;
            return "InstanceCreationCode_" + thisName + ".gml";
        }

        [Inspectable("InstanceProperties_CreationCode", Order = 310, CustomLayout = "Inspector_InstCCPreview", AllowCoalesce = false, AutoExpand = false)]
        public string CreationCodePath
        {
            get
            {
                if (inheritCode && inheritedInstance != null)
                    return inheritedInstance.CreationCodePath;

                // The full path combines the project's folder, the folder of this instance's
                // hosted file and the code file name.
                string projPath = ProjectInfo.GetProjectPath(project);
                string projFolder = FileIO.FolderName(projPath);

                return FileIO.PathCombine(projFolder, FileIO.FolderName(GetHostedFilePath()), GetCodePath());
            }
        }

        protected override bool Rename(string _newName)
        {
            // An inactive instance or a read-only project reports success without renaming.
            if (!IsActive || project?.isReadOnly == true)
                return true;
            
            var oldName = this.name;
            if (base.Rename(_newName))
            {
                // The code file is renamed only when the instance owns its code. The base rename
                // has already happened, so a failed file rename returns false after the name has
                // changed.
                if (hasCreationCode && !inheritCode)
                {
                    var oldFileEntry = GetCodePath(oldName);
                    var newFileEntry = GetCodePath(_newName);

                    if (!RenameResourceFile(FileIO.FolderName(GetHostedFilePath()), oldFileEntry, newFileEntry))
                        return false;
                }

                return true;
            }

            return false;
        }
        /// <summary>
        /// Starts as an empty list, so properties can be iterated before anything is assigned.
        /// </summary>
        ResourceList<GMOverriddenProperty> mProperties = new ResourceList<GMOverriddenProperty>();
    }
}
