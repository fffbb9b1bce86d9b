/*
 * Represents one placed object instance in a room layer: which object it uses, its transform,
 * colour, animation frame and speed, its creation code flags, and a list of overridden properties.
 * Most settable properties share one inheritance pattern. While inheritItemSettings is on and an
 * inherited instance exists, the getter reads from that instance, so values follow a chain up
 * through parent rooms. Any setter on a linked instance first calls BreakInheritance, which copies
 * every [CanInherit] value from the inherited item before the new value is written. The overridden
 * properties are exposed as sub-resources through IResourceContainer, and renaming the instance
 * also renames its own creation code file.
 */
using Newtonsoft.Json;
using System;
using System.ComponentModel;
using System.Runtime.Serialization;
using SolbeTec.CoreLTS22;
using SolbeTec.Inspector23LTS22;

namespace SolbeTec.ResourcesLTS22;


/// <summary>
/// GMRInstance definition
/// </summary>
[DataContract]
public class GMRInstance : GMRItem, IResourceContainer
{
    private ResourceList<GMOverriddenProperty> mProperties = new ResourceList<GMOverriddenProperty>();
    private bool mIsDnd;
    private GMObject mObjectRes;
    private bool mInheritCode;
    private bool mHasCreationCode;
    private uint mColour = 0xffffffff;
    private float mRotation = 0.0f;
    private float mScaleX = 1.0f;
    private float mScaleY = 1.0f;
    private int mImageIndex = 0;
    private float mImageSpeed = 1.0f;


    /// <summary>
    /// Null when the inherited item is not a GMRInstance, or when there is no owner layer, because
    /// inheritedItem is then null.
    /// </summary>
    public GMRInstance inheritedInstance => inheritedItem as GMRInstance;


    /// <summary>
    /// The list of overriden properties for the instance.
    /// </summary>
    [Inspectable("ObjectEditor_InstProps", null, 22, CustomLayout = "Inspector_ObjectVars", AllowCoalesce = true, AutoExpand = false, Order = 300)]
    [DataMember]
    public ResourceList<GMOverriddenProperty> properties { get => GetValue(mProperties); set => SetValueAndAlwaysThrowChange(value, ref mProperties); }

    /// <summary>
    /// Gets or sets whether set to execute on DND code or not
    /// </summary>
    [DataMember]
    [InspectableIgnore]
    [CanInherit]
    public bool isDnd { get => inheritItemSettings && inheritedInstance != null ? inheritedInstance.isDnd : GetValue(mIsDnd); set { if (inheritedInstance != null) BreakInheritance(); SetValueAndThrowChange(value, ref mIsDnd); } }


    /// <summary>
    /// Gets or sets the Object Asset
    /// </summary>
    [InspectableAssetRef(typeof(GMObject), "Inspector_AssetRefFW", Sticky = true, HasDefault = false, Order = 10)]
    [Newtonsoft.Json.JsonConverter(typeof(ResourceLinkConverter))]
    [DataMember]
    [CanInherit]
    public GMObject objectId
    {
        // Reads recursively through the inherited instance, which may itself be inheriting.
        get => inheritItemSettings && inheritedInstance != null ? inheritedInstance.objectId : GetValue(mObjectRes);
        set
        {
            // Breaking inheritance copies every [CanInherit] value from the inherited item first,
            // so the other settings keep their inherited values instead of falling back to this
            // instance's stale fields.
            if (inheritedInstance != null) BreakInheritance();
            // Assigning null to an active instance removes it from its owning layer and deletes
            // it.
            DeleteOnNullId(value);
            // The old reference is kept so the change listener can be moved from the previous
            // object to the new one.
            GMObject _res = mObjectRes;
            UpdateResourceReference(value, ref mObjectRes);
            SetReferencedResourceListener(_res, mObjectRes, ObjectChanged);
        }
    }

    public GMObject ObjectResource => objectId;


    [DataMember]
    public bool inheritCode { get => GetValue(mInheritCode); set => SetValueAndThrowChange(value, ref mInheritCode); }


    /// <summary>
    /// Unlike the other getters, this one follows inheritCode rather than inheritItemSettings.
    /// Setting it to true on an active instance clears inheritCode, so the instance uses its own
    /// code from then on.
    /// </summary>
    [DataMember]
    [InspectableIgnore]
    public bool hasCreationCode { get => inheritCode && inheritedInstance != null ? inheritedInstance.hasCreationCode : GetValue(mHasCreationCode); set { if (State == ResourceState.Active) if (value) inheritCode = false; SetValueAndThrowChange(value, ref mHasCreationCode); } }


    [DataMember]
    [CanInherit]
    [Inspectable("RoomProperties_Colour", null, 78, CustomLayout = "Inspector_Colour", Category = "Inspector_Category_Properties", Order = 140)]
    public uint colour { get => inheritItemSettings && inheritedInstance != null ? inheritedInstance.colour : GetValue(mColour); set { if (inheritedInstance != null) BreakInheritance(); SetValueAndThrowChange(value, ref mColour); } }


    [DataMember]
    [CanInherit]
    [Inspectable("InstanceProperties_Rotation", null, 87, CustomLayout = "Inspector_RotationGadget", Category = "Inspector_Category_Properties", Order = 150)]
    public float rotation {
        get => inheritItemSettings && inheritedInstance != null ? inheritedInstance.rotation : GetValue(mRotation);
        set { if (inheritedInstance != null) BreakInheritance(); SetValueAndThrowChange(value, ref mRotation); }
    }


    /// <summary>
    /// Flip is not stored separately; it is derived from the sign of scaleX. For example, with
    /// scaleX 2, setting flipX true gives -1 != 1, so scaleX becomes -2 and a change is thrown.
    /// Setting true again does nothing, because the signs already match. A scale of 0 has sign 0
    /// and reads as not flipped.
    /// </summary>
    public bool flipX { get => inheritItemSettings && inheritedInstance != null ? inheritedInstance.flipX : Math.Sign(scaleX) < 0; set { if (inheritedInstance != null) BreakInheritance(); if ((value ? -1 : 1) != Math.Sign(scaleX)) { scaleX = -scaleX; Throw_Change(nameof(flipX));  } } }


    public bool flipY { get => inheritItemSettings && inheritedInstance != null ? inheritedInstance.flipY : Math.Sign(scaleY) < 0; set { if (inheritedInstance != null) BreakInheritance(); if ((value ? -1 : 1) != Math.Sign(scaleY)) { scaleY = -scaleY; Throw_Change(nameof(flipY)); } } }


    [DataMember]
    [CanInherit]
    [InspectableRange(LocalisedName = "CanvasItem_Scale", FieldName = "Inspector_Field_X", Category = "Inspector_Category_Properties", StepIncrement = 0.1f, MinRange = -99999.0f, MaxRange = 99999.0f, Order = 120)]
    public float scaleX {
        get => inheritItemSettings && inheritedInstance != null ? inheritedInstance.scaleX : GetValue(mScaleX);
        // flipX is derived from this value, so a separate flipX change is thrown only when the
        // setter returns true and the sign changes, for example from 1 to -1.
        set { if (inheritedInstance != null) BreakInheritance(); var old = mScaleX; if (SetValueAndThrowChange(value, ref mScaleX) && Math.Sign(old) != Math.Sign(mScaleX)) Throw_Change(nameof(flipX)); }
    }


    [DataMember]
    [CanInherit]
    [InspectableRange(LocalisedName = "CanvasItem_Scale", FieldName = "Inspector_Field_Y", Category = "Inspector_Category_Properties", StepIncrement = 0.1f, MinRange = -99999.0f, MaxRange = 99999.0f, Order = 130)]
    public float scaleY {
        get => inheritItemSettings && inheritedInstance != null ? inheritedInstance.scaleY : GetValue(mScaleY);
        // Same as scaleX: flipY is raised when the sign of scaleY changes, for example from 0.5 to
        // -0.5.
        set { if (inheritedInstance != null) BreakInheritance(); var old = mScaleY; if (SetValueAndThrowChange(value, ref mScaleY) && Math.Sign(old) != Math.Sign(mScaleY)) Throw_Change(nameof(flipY)); }
    }


    [DataMember]
    [CanInherit]
    [Inspectable("InstanceProperties_ImageIndex", null, 172, Category = "Inspector_Category_Properties", Order = 200)]
    public int imageIndex { get => inheritItemSettings && inheritedInstance != null ? inheritedInstance.imageIndex : GetValue(mImageIndex); set { if (inheritedInstance != null) BreakInheritance(); SetValueAndThrowChange(value, ref mImageIndex); } }


    [DataMember]
    [CanInherit]
    [Inspectable("InstanceProperties_ImageSpeed", null, 181, Category = "Inspector_Category_Properties", StepIncrement = 0.2f, Order = 210)]
    public float imageSpeed { get => inheritItemSettings && inheritedInstance != null ? inheritedInstance.imageSpeed : GetValue(mImageSpeed); set { if (inheritedInstance != null) BreakInheritance(); SetValueAndThrowChange(value, ref mImageSpeed); } }


    /// <summary>
    /// The prefix test also matches any longer property name that starts with "spriteId" or "name".
    /// Listeners receive the forwarded change as, for example, "objectId.name".
    /// </summary>
    private void ObjectChanged(object _sender, string _property)
    {
        // Forward sprite and name changes of the object - throw a change with objectId on the front
        if (_property.StartsWith("spriteId") || _property.StartsWith(nameof(name))) Throw_Change(nameof(objectId) + "." + _property, null, false);
    }


    public override void UpdateInheritance()
    {
        // Inactive resources skip inheritance work, so nothing is looked up or changed for them.
        if (State != ResourceState.Active) return;
        base.UpdateInheritance();
        // The ??= keeps an existing link. Only an unlinked instance searches the owner layer's
        // inherited instance layer for an instance with the same name.
        inheritedItemId ??= (OwnerLayer?.inheritedLayer as GMRInstanceLayer)?.instances.Find(x => x.name == name); // Try looking by name
        // Skipped while the project is loading, so a loaded instance keeps its saved
        // inheritItemSettings.
        if (inheritedItem != null && project != ProjectInfo.Loading && OwnerLayer?.inheritLayerSettings == true) inheritItemSettings = true; // Sort of a hack to allow the Layer to Make New Instance inherit from the originator instance
    }


    /// <summary>
    /// Setup the instance for inheritance.  Should only be called when creating a new instance in a room with a parent.
    /// </summary>
    public override void InheritAll(bool _fromNewRoom = true)
    {
        base.InheritAll(_fromNewRoom);
        // In a new room, creation code is inherited along with the item settings.
        if (_fromNewRoom) inheritCode = true;
    }


    public override void PostDeserialise(GMProject _project)
    {
        base.PostDeserialise(_project);
        // Each property's parent is set before its own PostDeserialise, so it can reach this
        // instance while it deserialises.
        foreach (GMOverriddenProperty op in properties)
        {
            op.parent = this;
            op.PostDeserialise(_project);
        }
        // Listen to objectId for rename events
        SetReferencedResourceListener(null, mObjectRes, ObjectChanged);
        // Pending reference patches collected here are passed up to the parent layer before bad
        // references are removed.
        parent?.m_refPatchList.AddRange(m_refPatchList);
        RemoveBadReferences();
    }


    protected override void SetIChangeableOwners()
    {
        base.SetIChangeableOwners();
        // The Owner is reassigned here because the properties list can be replaced wholesale
        // through its setter.
        if (properties != null) properties.Owner = this;
    }


    public bool ContainsChildren() => false;


    /// <summary>
    /// Has no child resources, but reports its overridden properties as sub-resources.
    /// </summary>
    public bool ContainsSubResources() => true;


    public System.Collections.Generic.IEnumerable<ResourceBase> GetResources(ContainerSortDelegate _sort, bool _recursive)
    {
        var list = new System.Collections.Generic.List<ResourceBase>();
        // Only the overridden properties are listed, so _recursive has no effect here.
        foreach (GMOverriddenProperty op in properties) list.Add(op);
        return _sort(list);
    }


    public bool AddResource(ResourceBase _res)
    {
        // Rejects the instance itself and any resource whose parent is already this instance.
        if (_res == this || _res.parent == this) return false;
        // While loading, properties are added without the duplicate check. At other times a
        // property already in the list is refused.
        if (_res is GMOverriddenProperty op && (ProjectInfo.Loading != null || !properties.Contains(op)))
        {
            properties.Add(op);
            return true;
        }
        return false;
    }


    public bool RemoveResource(ResourceBase _res)
    {
        // Returns false for any resource that is not an overridden property, or one that is not in
        // the list.
        return _res is GMOverriddenProperty op && properties.Remove(op);
    }


    /// <summary>
    /// Get a resource contained within the instance.
    /// </summary>
    /// <param name="_resourceName">The name of the resource.</param>
    /// <param name="_resourcePath">The path of the resource to find (if not used just pass null or use the .GetResource(name) extension method).</param>
    /// <param name="_res">The resource to find.</param>
    /// <returns>True if the resource was found, otherwise false.</returns>
    public bool GetResource(string _resourceName, string _resourcePath, bool _recursive, out ResourceBase _res)
    {
        // The path is optional: a null or blank path matches on name alone.
        if (_resourceName == name && (string.IsNullOrWhiteSpace(_resourcePath) || _resourcePath == GetHostedFilePath())) { _res = this; return true; }
        foreach (GMOverriddenProperty op in properties)
        {
            if (_resourceName == op.name && (string.IsNullOrWhiteSpace(_resourcePath) || _resourcePath == op.GetHostedFilePath())) { _res = op; return true; }
        }
        _res = null;
        return false;
    }

    /// <summary>
    /// Follows the code-inheritance chain to the instance that owns the code. For example, the name
    /// "inst_A" gives "InstanceCreationCode_inst_A.gml".
    /// </summary>
    public string GetCodePath(string _name = null) => inheritCode && inheritedItem != null ? inheritedInstance.GetCodePath(_name) : "InstanceCreationCode_" + (_name ?? name) + ".gml";

    /// <summary>
    /// Joins the project folder, the folder of this instance's hosted file and the code file name.
    /// </summary>
    [Inspectable("InstanceProperties_CreationCode", null, 352, CustomLayout = "Inspector_InstCCPreview", AutoExpand = false, AllowCoalesce = false, Order = 310)]
    public string CreationCodePath => inheritCode && inheritedInstance != null ? inheritedInstance.CreationCodePath :
            FileIO.PathCombine(FileIO.FolderName(ProjectInfo.GetProjectPath(project)), FileIO.FolderName(GetHostedFilePath()), GetCodePath());

    protected override bool Rename(string _newName)
    {
        if (IsActive && (project?.isReadOnly ?? false)) return true; // Read-only project: just rename
        // The old name is captured before base.Rename replaces it, because the old code file path
        // is built from it.
        var oldName = name;
        if (base.Rename(_newName) == false) return false;

        // Rename the code object on instance renames
        if (hasCreationCode && !inheritCode)
        {
            var oldPath = GetCodePath(oldName);
            var newPath = GetCodePath(_newName);

            // Only an instance with its own creation code has a file to move. If the file rename
            // fails, the rename returns false.
            if (!RenameResourceFile(FileIO.FolderName(GetHostedFilePath()), oldPath, newPath)) return false;
        }
        return true;
    }

}
