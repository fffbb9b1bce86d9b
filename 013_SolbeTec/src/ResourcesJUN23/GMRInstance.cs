/*
 * Represents one placed instance on a room layer: its object reference, transform, tint, animation
 * settings, list of overridden variables and creation-code flags. Each property marked
 * [CanInherit] reads from the linked instance in an inherited room while inheritItemSettings is
 * on. Its setter calls BreakInheritance first when a link exists, so the inherited values are
 * copied down before the new one is stored. Creation code has its own switch, inheritCode, which
 * redirects hasCreationCode, GetCodePath and CreationCodePath to the linked instance. The
 * overridden variables are exposed as sub-resources through IResourceContainer. PostDeserialise
 * reattaches them, hooks the object listener and drops inheritCode when nothing is linked.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using Newtonsoft.Json;
using SolbeTec.Inspector23;
using GMSCLibrary23;
using SolbeTec.ResourcesJUN23.FastSerialisation;

namespace SolbeTec.ResourcesJUN23;

[DataContract]
public class GMRInstance : GMRItem, IResourceContainer
{
	// Reference to "parent" as a GMRInstance
	public GMRInstance inheritedInstance => inheritedItem as GMRInstance;

	// The properties to set in the object
	private ResourceList<GMOverriddenProperty> mProperties = new ResourceList<GMOverriddenProperty>();
	/// <summary>
	/// The list is not marked [CanInherit], so BreakInheritance never copies it from the linked
	/// instance; each instance keeps its own overrides.
	/// </summary>
	[DataMember]
	[Inspectable("ObjectEditor_InstProps", null, 23, CustomLayout = "Inspector_ObjectVars", AllowCoalesce = true, AutoExpand = false, Order = 300)]
	public ResourceList<GMOverriddenProperty> properties { get => GetValue(mProperties, "properties"); set => SetValueAndAlwaysThrowChange(value, ref mProperties, "properties"); }

	// The dynamic state
	private bool mIsDnd;
	[DataMember]
	[InspectableIgnore]
	[CanInherit]
	public bool isDnd
	{
		// The inherited value wins only when both inheritItemSettings is on and the linked item is
		// a GMRInstance; otherwise the local field is read.
		get => inheritItemSettings && inheritedInstance != null ? inheritedInstance.isDnd : GetValue(mIsDnd, "isDnd");
		set
		{
			// BreakInheritance copies every [CanInherit] property down and clears
			// inheritItemSettings, so the value stored next is not shadowed by the getter still
			// reading the linked instance.
			if (inheritedInstance != null)
				BreakInheritance();
			SetValueAndThrowChange(value, ref mIsDnd, "isDnd");
		}
	}

	// The object this is an instance of
	private GMObject mObjectRes;
	[DataMember]
	[CanInherit]
	[InspectableAssetRef(typeof(GMObject), "Inspector_AssetRefFW", Sticky = true, HasDefault = false, Order = 10)]
	[JsonConverter(typeof(ResourceLinkConverter))]
	[GMSCSymbolicLink(typeof(ResourceSymbolicLink))]
	public GMObject objectId
	{
		get => inheritItemSettings && inheritedInstance != null ? inheritedInstance.objectId : GetValue(mObjectRes, "objectId");
		set
		{
			if (inheritedInstance != null)
				BreakInheritance();
			// Assigning no object to an active instance removes it from its layer and deletes it;
			// the reference update below still runs.
			DeleteOnNullId(value);
			// The previous object is kept so the change listener can be moved from it to the new
			// one, and ObjectChanged then follows only the current object.
			GMObject oldValue = mObjectRes;
			UpdateResourceReference(value, ref mObjectRes, "objectId");
			SetReferencedResourceListener(oldValue, mObjectRes, ObjectChanged, null);
		}
	}

	/// <summary>
	/// Goes through objectId, so it also returns the inherited object while inheriting.
	/// </summary>
	public GMObject ObjectResource => objectId;

	private void ObjectChanged(object _sender, string _property)
	{
		// Only sprite and name changes are relayed, prefixed with "objectId.": a "spriteId" change
		// on the object becomes "objectId.spriteId" here.
		if (_property.StartsWith("spriteId") || _property.StartsWith("name"))
		{
			Throw_Change("objectId." + _property, null, false);
		}
	}

	// True when inheriting instance creation code...
	private bool mInheritCode = false;
	/// <summary>
	/// Separate from inheritItemSettings, so code can be inherited while the transform is local,
	/// and the other way round.
	/// </summary>
	[DataMember]
	public bool inheritCode { get => GetValue(mInheritCode, "inheritCode"); set => SetValueAndThrowChange(value, ref mInheritCode, "inheritCode"); }

	private bool mHasCreationCode;
	[DataMember]
	[InspectableIgnore]
	public bool hasCreationCode
	{
		// Follows inheritCode, not inheritItemSettings.
		get => inheritCode && inheritedInstance != null ? inheritedInstance.hasCreationCode : GetValue(mHasCreationCode, "hasCreationCode");
		set
		{
			// Only for an active resource does turning this on also stop inheriting code, so later
			// reads come from the local field. Turning it off, or setting it in any other state,
			// leaves inheritCode alone.
			if (State == ResourceState.Active)
			{
				if (value)
					inheritCode = false;
			}

			SetValueAndThrowChange(value, ref mHasCreationCode, "hasCreationCode");
		}
	}

	// The tint of the instance
	private uint mColour = 0xffffffff;
	[DataMember]
	[CanInherit]
	[Inspectable("RoomProperties_Colour", null, 80, CustomLayout = "Inspector_Colour", Category = "Inspector_Category_Properties", Order = 140)]
	public uint colour { get => inheritItemSettings && inheritedInstance != null ? inheritedInstance.colour : GetValue(mColour, "colour"); set { if (inheritedInstance != null) BreakInheritance(); SetValueAndThrowChange(value, ref mColour, "colour"); } }


	// The angle of the instance
	private float mRotation;
	[DataMember]
	[CanInherit]
	[Inspectable("InstanceProperties_Rotation", null, 89, CustomLayout = "Inspector_RotationGadget", Category = "Inspector_Category_Properties", Order = 150)]
	public float rotation { get => inheritItemSettings && inheritedInstance != null ? inheritedInstance.rotation : GetValue(mRotation, "rotation"); set { if (inheritedInstance != null) BreakInheritance(); SetValueAndThrowChange(value, ref mRotation, "rotation"); } }

	/// <summary>
	/// Not serialised: derived from the sign of scaleX, and Math.Sign(0) is 0, so a zero scale
	/// reads as not flipped.
	/// </summary>
	public bool flipX
	{
		get => inheritItemSettings && inheritedInstance != null ? inheritedInstance.flipX : Math.Sign(scaleX) < 0;
		set
		{
			// After a break the scale read below is the copied local value, so the negation
			// applies to what was being shown.
			if (inheritedInstance != null)
				BreakInheritance();
			// Flipping is a negation of the scale: scaleX 2 with flipX set true gives -1 != 1, so
			// scaleX becomes -2. Setting the state it already has does nothing.
			if ((value ? -1 : 1) != Math.Sign(scaleX))
			{
				scaleX = -scaleX;
				Throw_Change("flipX", null, true);
			}
		}
	}

	public bool flipY
	{
		get => inheritItemSettings && inheritedInstance != null ? inheritedInstance.flipY : Math.Sign(scaleY) < 0;
		set
		{
			if (inheritedInstance != null)
				BreakInheritance();
			if ((value ? -1 : 1) != Math.Sign(scaleY))
			{
				scaleY = -scaleY;
				Throw_Change("flipY", null, true);
			}
		}
	}

	// The horizontal scale of the instance
	private float mScaleX = 1;
	/// <summary>
	/// flipX has no field, so a change for it is raised by hand when the sign of the scale changes:
	/// 1 to -1.5 raises it, 1 to 3 does not. This only happens when SetValueAndThrowChange reports
	/// true.
	/// </summary>
	[DataMember]
	[CanInherit]
	[InspectableRange(LocalisedName = "CanvasItem_Scale", FieldName = "Inspector_Field_X", Category = "Inspector_Category_Properties", StepIncrement = 0.1f, MinRange = -99999, MaxRange = 99999, Order = 120)]
	public float scaleX { get => inheritItemSettings && inheritedInstance != null ? inheritedInstance.scaleX : GetValue(mScaleX, "scaleX"); set { if (inheritedInstance != null) BreakInheritance(); float old = mScaleX; if (SetValueAndThrowChange(value, ref mScaleX, "scaleX") && (Math.Sign(old) != Math.Sign(mScaleX))) Throw_Change("flipX", null, true); } }


	// The vertical scale of the instance
	private float mScaleY = 1;
	/// <summary>
	/// Mirrors scaleX, raising flipY when the sign of scaleY changes.
	/// </summary>
	[DataMember]
	[CanInherit]
	[InspectableRange(LocalisedName = "CanvasItem_Scale", FieldName = "Inspector_Field_Y", Category = "Inspector_Category_Properties", StepIncrement = 0.1f, MinRange = -99999, MaxRange = 99999, Order = 130)]
	public float scaleY { get => inheritItemSettings && inheritedInstance != null ? inheritedInstance.scaleY : GetValue(mScaleY, "scaleY"); set { if (inheritedInstance != null) BreakInheritance(); float old = mScaleY; if (SetValueAndThrowChange(value, ref mScaleY, "scaleY") && (Math.Sign(old) != Math.Sign(mScaleY))) Throw_Change("flipY", null, true); } }

	// The image index of the instance
	private int mImageIndex;
	[DataMember]
	[CanInherit]
	[Inspectable("InstanceProperties_ImageIndex", null, 174, Category = "Inspector_Category_Properties", Order = 200)]
	public int imageIndex { get => inheritItemSettings && inheritedInstance != null ? inheritedInstance.imageIndex : GetValue(mImageIndex, "imageIndex"); set { if (inheritedInstance != null) BreakInheritance(); SetValueAndThrowChange(value, ref mImageIndex, "imageIndex"); } }

	// The image speed
	private float mImageSpeed = 1;
	[DataMember]
	[CanInherit]
	[Inspectable("InstanceProperties_ImageSpeed", null, 183, Category = "Inspector_Category_Properties", StepIncrement = 0.2f, Order = 210)]
	public float imageSpeed { get => inheritItemSettings && inheritedInstance != null ? inheritedInstance.imageSpeed : GetValue(mImageSpeed, "imageSpeed"); set { if (inheritedInstance != null) BreakInheritance(); SetValueAndThrowChange(value, ref mImageSpeed, "imageSpeed"); } }


	/// <summary>
	/// Runs only for an active resource. The base call may break inheritance first. A missing link
	/// is then filled by name from the owning layer's inherited layer, provided that layer holds
	/// instances.
	/// </summary>
	public override void UpdateInheritance()
	{
		if (State != ResourceState.Active)
			return;

		base.UpdateInheritance();

		// An unlinked instance whose name matches one in the inherited instance layer gets linked
		// to it. The match is by name only.
		if (inheritedItemId == null)
			inheritedItemId = (OwnerLayer?.inheritedLayer as GMRInstanceLayer)?.instances.Find(x => x.name == name);

		// inheritedItem is null without an owning layer. Settings are switched on only outside
		// loading and only when the layer itself inherits, so the base call's break and this step
		// do not undo each other.
		if (inheritedItem != null && !ProjectInfo.IsLoading)
		{
			if (OwnerLayer?.inheritLayerSettings ?? false)
				inheritItemSettings = true;
		}
	}

	/// <summary>
	/// The base call turns on inheritItemSettings for a new room. Creation code is inherited in the
	/// same case; with false, neither flag is touched.
	/// </summary>
	public override void InheritAll(bool _fromNewRoom = true)
	{
		base.InheritAll(_fromNewRoom);

		if (_fromNewRoom)
		{
			inheritCode = true;
		}
	}

	internal override void RemoveInheritance()
	{
		base.RemoveInheritance();
		// Cleared after the base call has dropped the link, so code paths stop redirecting to a
		// former parent.
		inheritCode = false;
	}

	public override void PostDeserialise(GMProject _project)
	{
		base.PostDeserialise(_project);

		// parent is set before each override's own PostDeserialise runs.
		foreach (GMOverriddenProperty property in properties)
		{
			property.parent = this;
			property.PostDeserialise(_project);
		}

		// No previous object is passed, so this only attaches the listener to the loaded object.
		SetReferencedResourceListener(null, mObjectRes, ObjectChanged, null);

		// Update ownerless resources
		parent?.m_refPatchList.AddRange(m_refPatchList);

		RemoveBadReferences();
		
		// A loaded inheritCode with no link is switched off, so code paths fall back to this
		// instance's own name.
		if (inheritCode)
		{
			if (inheritedItemId == null)
				inheritCode = false;
		}
	}

	public override void PostImport(GMProject _project)
	{
		base.PostImport(_project);
		// If import left no object, the instance removes itself from its layer when active.
		DeleteOnNullId(objectId);
	}

	protected override void SetIChangeableOwners()
	{
		base.SetIChangeableOwners();
		if (properties != null)
		{
			properties.Owner = this;
		}
	}

	/// <summary>
	/// Holds overridden variables as sub-resources but no child resources.
	/// </summary>
	public bool ContainsChildren() => false;
	public bool ContainsSubResources() => true;

	/// <summary>
	/// Returns every overridden variable, ordered by the caller's sort delegate.
	/// </summary>
	public IEnumerable<ResourceBase> GetResources(ContainerSortDelegate _sort, bool _recursive)
	{
		List<ResourceBase> resources = new List<ResourceBase>();
		foreach (GMOverriddenProperty p in properties)
		{
			resources.Add(p);
		}

		return _sort(resources);
	}

	/// <summary>
	/// Accepts only overridden variables, refusing this instance itself and anything already
	/// parented here. While loading, the duplicate check is skipped. Returns true only when the
	/// item is added.
	/// </summary>
	public bool AddResource(ResourceBase _res)
	{
		if (_res == this)
			return false;

		if (_res.parent == this)
			return false;

		if (_res is GMOverriddenProperty p)
		{
			if (ProjectInfo.IsLoading || !properties.Contains(p))
			{
				properties.Add(p);
				return true;
			}
		}

		return false;
	}

	public bool RemoveResource(ResourceBase _res)
	{
		// False for any other resource type or for a variable not in the list.
		return _res is GMOverriddenProperty p && properties.Remove(p);
	}

	/// <summary>
	/// Checks this instance first, then its overrides. A blank path matches by name alone;
	/// otherwise the hosted file path must match too.
	/// </summary>
	public bool GetResource(string _resourceName, string _resourcePath, bool _recursive, out ResourceBase _res)
	{
		if (_resourceName == name && (string.IsNullOrWhiteSpace(_resourcePath) || _resourcePath == GetHostedFilePath()))
		{
			_res = this;
			return true;
		}

		foreach (GMOverriddenProperty p in properties)
		{
			if (_resourceName == p.name && (string.IsNullOrWhiteSpace(_resourcePath) || _resourcePath == p.GetHostedFilePath()))
			{
				_res = p;
				return true;
			}
		}

		_res = null;
		return false;
	}



	/// <summary>
	/// With inherited code, the path comes from the linked instance. If inst_B inherits from
	/// inst_A, GetCodePath() gives "InstanceCreationCode_inst_A.gml". An explicit _name is passed
	/// through and still wins.
	/// </summary>
	public string GetCodePath(string _name = null)
	{
		if (inheritCode && inheritedItem != null)
			return inheritedInstance.GetCodePath(_name);

		var name2 = _name ?? name;
		return "InstanceCreationCode_" + name2 + ".gml";
	}

	/// <summary>
	/// Follows the inherited instance when code is inherited; otherwise it is built from the
	/// project folder, the folder of this resource's hosted file and the code file name.
	/// </summary>
	[Inspectable("InstanceProperties_CreationCode", null, 370, CustomLayout = "Inspector_InstCCPreview", AutoExpand = false, AllowCoalesce = false, Order = 310)]
	public string CreationCodePath
	{
		get
		{
			if (inheritCode && inheritedInstance != null)
				return inheritedInstance.CreationCodePath;
			var roomFolder = FileIO.FolderName(ProjectInfo.GetProjectPath(project));
			var ret3 = FileIO.PathCombine(roomFolder, FileIO.FolderName(GetHostedFilePath()), GetCodePath());
			return ret3;
		}
	}

	protected override bool Rename(string _newName)
	{
		// An inactive instance or a read-only project reports success without renaming anything.
		if (!IsActive || project?.isReadOnly == true)
			return true; 

		// The old name is captured before base.Rename changes it, so the old script path can still
		// be built.
		var oldName = name;
		if (base.Rename(_newName))
		{
			// Only an instance with its own code owns a script file; inherited code lives under
			// the linked instance's name.
			if (hasCreationCode && !inheritCode) // Rename the creation script
			{
				string oldPath = GetCodePath(oldName);
				string newPath = GetCodePath(_newName);
				if (!RenameResourceFile(FileIO.FolderName(GetHostedFilePath()), oldPath, newPath))
					return false;
			}

			return true;
		}

		return false;
	}
}
