/*
 * Represents one placed object instance in a room layer. Each [CanInherit] getter returns the
 * inherited instance's value while inheritItemSettings is on and an inherited instance exists;
 * otherwise it returns its own field. Each such setter first calls BreakInheritance, which copies
 * the inherited values into this instance before the new value is stored. Creation code follows a
 * separate flag, inheritCode, which also picks whose code file GetCodePath and CreationCodePath
 * point to. The instance also acts as a container for its GMOverriddenProperty list, and it
 * re-raises name and sprite changes from its referenced object.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using Newtonsoft.Json;
using GMSCLibrary23;
using GMSCLibrary23.Compilation.Compiler;
using GMSCLibrary23.Compilation.Converter;
using SolbeTec.ResourcesAUG23.FastSerialisation;
using SolbeTec.Inspector23;

namespace SolbeTec.ResourcesAUG23
{
	//NOTE: This file was GENERATED. Edit at your own risk!
	[DataContract]
	public class GMRInstance : GMRItem, IResourceContainer
	{
		#region Members
		#region Overridden Members
		#endregion

		#region Fields
		/// <summary>
		/// Overridden properties; owned by this instance and exposed as its sub-resources through
		/// the container methods below.
		/// </summary>
		ResourceList<GMOverriddenProperty> mProperties = new ResourceList<GMOverriddenProperty>();
		bool mIsDnd;
		GMObject mObjectRes;
		bool mInheritCode;
		bool mHasCreationCode;
		/// <summary>
		/// All bits set by default, so a new instance starts with every colour channel at its
		/// maximum value.
		/// </summary>
		uint mColour = 0xFFFFFFFF;
		float mRotation;
		float mScaleX = 1F;
		float mScaleY = 1F;
		int mImageIndex;
		float mImageSpeed = 1F;
		#endregion
		#endregion

		#region Properties

		#region Sub-Resource Properties
		[DataMember]
		[Inspectable("ObjectEditor_InstProps", null, 24, CustomLayout = "Inspector_ObjectVars", AllowCoalesce = true, AutoExpand = false, Order = 300)]
		public ResourceList<GMOverriddenProperty> properties { get { return GetValue(mProperties, "properties"); } set { SetValueAndAlwaysThrowChange(value, ref mProperties, "properties"); } }
		#endregion


		#region Additional Properties

		/// <summary>
		/// Null when there is no inherited item or when that item is not a GMRInstance.
		/// </summary>
		public GMRInstance inheritedInstance { get { return inheritedItem as GMRInstance; } }

		[DataMember]
		[InspectableIgnore]
		[CanInherit]
		public bool isDnd
		{
			get { return (inheritItemSettings && inheritedInstance != null) ? inheritedInstance.isDnd : GetValue(mIsDnd, "isDnd"); }
			set
			{
				if (inheritedInstance != null) BreakInheritance();
				// BreakInheritance runs before the store, so the other inherited values are copied
				// in before this one is replaced.
				SetValueAndThrowChange(value, ref mIsDnd, "isDnd");
			}
		}

		[DataMember]
		[CanInherit]
		[InspectableAssetRef(typeof(GMObject), "Inspector_AssetRefFW", Sticky = true, HasDefault = false, Order = 10)]
		[JsonConverter(typeof(ResourceLinkConverter))]
		[GMSCSymbolicLink(typeof(SolbeTec.ResourcesAUG23.FastSerialisation.ResourceSymbolicLink))]
		public GMObject objectId
		{
			get { return (inheritItemSettings && inheritedInstance != null) ? inheritedInstance.objectId : GetValue(mObjectRes, "objectId"); }
			set
			{
				if (inheritedInstance != null) BreakInheritance();
				// Setting null on an active instance removes it from its layer and deletes it
				// before the reference is updated.
				DeleteOnNullId(value);
				GMObject oldObjectId = mObjectRes;
				UpdateResourceReference(value, ref mObjectRes, "objectId");
				// Moves the ObjectChanged listener from the old object to the new one, so only the
				// current object's changes are forwarded.
				SetReferencedResourceListener(oldObjectId, mObjectRes, ObjectChanged);
			}
		}

		public GMObject ObjectResource
		{
			get { return objectId; }
		}

		[DataMember]
		public bool inheritCode { get { return GetValue(mInheritCode, "inheritCode"); } set { SetValueAndThrowChange(value, ref mInheritCode, "inheritCode"); } }

		[DataMember]
		[InspectableIgnore]
		public bool hasCreationCode
		{
			// Follows inheritCode rather than inheritItemSettings, so code can be inherited
			// independently of the position and appearance settings.
			get { return (inheritCode && inheritedInstance != null) ? inheritedInstance.hasCreationCode : GetValue(mHasCreationCode, "hasCreationCode"); }
			set
			{
				// When an active instance gains its own creation code, code inheritance is
				// switched off; during loading the stored inheritCode is kept unchanged.
				if (State == ResourceState.Active)
				{
					if (value)
						inheritCode = false;
				}

				SetValueAndThrowChange(value, ref mHasCreationCode, "hasCreationCode");
			}
		}

		[DataMember]
		[CanInherit]
		[Inspectable("RoomProperties_Colour", null, 81, CustomLayout = "Inspector_Colour", Category = "Inspector_Category_Properties", Order = 140)]
		public uint colour { get { return (inheritItemSettings && inheritedInstance != null) ? inheritedInstance.colour : GetValue(mColour, "colour"); } set { if (inheritedInstance != null) BreakInheritance(); SetValueAndThrowChange(value, ref mColour, "colour"); } }

		[DataMember]
		[CanInherit]
		[Inspectable("InstanceProperties_Rotation", null, 90, CustomLayout = "Inspector_RotationGadget", Category = "Inspector_Category_Properties", Order = 150)]
		public float rotation { get { return (inheritItemSettings && inheritedInstance != null) ? inheritedInstance.rotation : GetValue(mRotation, "rotation"); } set { if (inheritedInstance != null) BreakInheritance(); SetValueAndThrowChange(value, ref mRotation, "rotation"); } }

		/// <summary>
		/// Flip is not stored; it is the sign of scaleX, so scaleX -2 reads as flipped. Setting
		/// flipX false then negates scaleX to 2. With scaleX 0 the sign is 0, so flipX reads false
		/// and negating cannot change that.
		/// </summary>
		public bool flipX { get { return (inheritItemSettings && inheritedInstance != null) ? inheritedInstance.flipX : Math.Sign(scaleX) < 0; } set { if (inheritedInstance != null) BreakInheritance(); float sign = value ? -1 : 1; if (sign != Math.Sign(scaleX)) { scaleX = -scaleX; Throw_Change("flipX"); } } }
		public bool flipY { get { return (inheritItemSettings && inheritedInstance != null) ? inheritedInstance.flipY : Math.Sign(scaleY) < 0; } set { if (inheritedInstance != null) BreakInheritance(); float sign = value ? -1 : 1; if (sign != Math.Sign(scaleY)) { scaleY = -scaleY; Throw_Change("flipY"); } } }

		[DataMember]
		[CanInherit]
		[InspectableRange(LocalisedName = "CanvasItem_Scale", FieldName = "Inspector_Field_X", Category = "Inspector_Category_Properties", StepIncrement = 0.1f, MinRange = -99999, MaxRange = 99999, Order = 120)]
		public float scaleX {
			get { return (inheritItemSettings && inheritedInstance != null) ? inheritedInstance.scaleX : GetValue(mScaleX, "scaleX"); } 
			set 
			{
				if (inheritedInstance != null) BreakInheritance();
				float oldX = this.mScaleX;
				if (SetValueAndThrowChange(value, ref mScaleX, "scaleX"))
				{
					// Raises a flipX change only when the sign crosses, as in 1 to -1; a change
					// from 1 to 3 raises only scaleX.
					if (Math.Sign(oldX) != Math.Sign(mScaleX))
						Throw_Change("flipX");
				}
			} 
		}

		[DataMember]
		[CanInherit]
		[InspectableRange(LocalisedName = "CanvasItem_Scale", FieldName = "Inspector_Field_Y", Category = "Inspector_Category_Properties", StepIncrement = 0.1f, MinRange = -99999, MaxRange = 99999, Order = 130)]
		public float scaleY {
			get { return (inheritItemSettings && inheritedInstance != null) ? inheritedInstance.scaleY : GetValue(mScaleY, "scaleY"); }
			set 
			{ 
				if (inheritedInstance != null) BreakInheritance();
				float oldY = this.mScaleY;
				if (SetValueAndThrowChange(value, ref mScaleY, "scaleY"))
				{
					if (Math.Sign(oldY) != Math.Sign(mScaleY))
						Throw_Change("flipY");
				}
			} 
		}

		[DataMember]
		[CanInherit]
		[Inspectable("InstanceProperties_ImageIndex", null, 175, Category = "Inspector_Category_Properties", Order = 200)]
		public int imageIndex { get { return (inheritItemSettings && inheritedInstance != null) ? inheritedInstance.imageIndex : GetValue(mImageIndex, "imageIndex"); } set { if (inheritedInstance != null) BreakInheritance(); SetValueAndThrowChange(value, ref mImageIndex, "imageIndex"); } }

		[DataMember]
		[CanInherit]
		[Inspectable("InstanceProperties_ImageSpeed", null, 184, Category = "Inspector_Category_Properties", StepIncrement = 0.2f, Order = 210)]
		public float imageSpeed { get { return (inheritItemSettings && inheritedInstance != null) ? inheritedInstance.imageSpeed : GetValue(mImageSpeed, "imageSpeed"); } set { if (inheritedInstance != null) BreakInheritance(); SetValueAndThrowChange(value, ref mImageSpeed, "imageSpeed"); } }

		void ObjectChanged(object _sender, string _property)
		{
			// Only property names starting with spriteId or name are forwarded, prefixed so that
			// "spriteId" becomes "objectId.spriteId".
			if (_property.StartsWith("spriteId") || _property.StartsWith("name"))
			{
				Throw_Change("objectId." + _property, null, false);
			}
		}

		public override void UpdateInheritance()
		{
			if (ResourceState.Active != State)
				return;

			base.UpdateInheritance();
			// With no stored link, the inherited instance is found by matching this instance's
			// name in the owner layer's inherited layer; Find leaves the link null when there is
			// no match.
			if (inheritedItemId == null)
			{
				var layer = OwnerLayer?.inheritedLayer as GMRInstanceLayer;
				inheritedItemId = layer?.instances.Find(x => x.name == name);
			}
			// Base UpdateInheritance may already have broken inheritance; settings are switched
			// back on only outside loading, and only when the owner layer inherits its settings.
			if (inheritedItem != null && !ProjectInfo.IsLoading && OwnerLayer?.inheritLayerSettings == true)
				inheritItemSettings = true;
		}

		public override void InheritAll(bool _fromNewRoom = true)
		{
			base.InheritAll(_fromNewRoom);
			// A new room inherits code along with item settings; RemoveInheritance below clears
			// both.
			if (_fromNewRoom)
				inheritCode = true;
		}

		internal override void RemoveInheritance()
		{
			base.RemoveInheritance();
			inheritCode = false;
		}

		public override void PostDeserialise(GMProject _project)
		{
			base.PostDeserialise(_project);

			foreach (GMOverriddenProperty e_property in properties)
			{
				// Each property's parent is set before its PostDeserialise runs.
				e_property.parent = this;
				e_property.PostDeserialise(_project);
			}

			// The previous object is passed as null because the field was filled by
			// deserialisation and no listener is attached yet.
			SetReferencedResourceListener(null, mObjectRes, ObjectChanged);

			parent?.m_refPatchList.AddRange(m_refPatchList);

			RemoveBadReferences();

			// A stored inheritCode without an inherited item is cleared, so the code path falls
			// back to this instance's own file.
			if (inheritCode && inheritedItemId == null)
				inheritCode = false;
		}

		public override void PostImport(GMProject _project)
		{
			base.PostImport(_project);

			// An imported instance that has no object is deleted if it is already active.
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
		#endregion
		#endregion

		#region IProjectContainer Members

		public bool ContainsChildren()
		{
			return false;
		}

		public bool ContainsSubResources()
		{
			return true;
		}

		public IEnumerable<ResourceBase> GetResources(ContainerSortDelegate _sort, bool _recursive)
		{
			List<ResourceBase> ret = new List<ResourceBase>();

			foreach (GMOverriddenProperty e_prop in properties)
			{
				ret.Add(e_prop);
			}

			return _sort(ret);
		}

		public bool AddResource(ResourceBase _res)
		{
			if (_res == this)
				return false;

			if (_res.parent == this)
				return false;

			GMOverriddenProperty asProp = _res as GMOverriddenProperty;
			if (asProp != null)
			{
				// During loading, the property is added even if it is already in the list;
				// otherwise duplicates are refused.
				if (ProjectInfo.IsLoading || !properties.Contains(asProp))
				{
					properties.Add(asProp);
					return true;
				}
			}
			// Don't attempt to move code or configs to/from an instance.

			return false;
		}

		public bool RemoveResource(ResourceBase _res)
		{
			GMOverriddenProperty asProp = _res as GMOverriddenProperty;
			if (asProp != null)
				return properties.Remove(asProp);

			return false;
		}

		public bool GetResource(string _resourceName, string _resourcePath, bool _recursive, out ResourceBase _res)
		{
			// A null or whitespace path matches any location, so lookup by name alone works.
			if ((_resourceName == name) && (string.IsNullOrWhiteSpace(_resourcePath) || (_resourcePath == GetHostedFilePath())))
			{
				_res = this;
				return true;
			}

			foreach (GMOverriddenProperty prop in properties)
			{
				if ((_resourceName == prop.name) && (string.IsNullOrWhiteSpace(_resourcePath) || (_resourcePath == prop.GetHostedFilePath())))
				{
					_res = prop;
					return true;
				}
			}

			_res = null;
			return false;
		}

		#endregion

		#region GMRInstance Members

		public string GetCodePath(string _name = null)
		{
			// When code is inherited, the inherited instance builds the name, from _name if given
			// or else from its own name.
			if (inheritCode && inheritedItem != null)
			{
				return inheritedInstance.GetCodePath(_name);
			}
			string dir = _name ?? name;
			// For example, the name inst_A gives "InstanceCreationCode_inst_A.gml".
			return "InstanceCreationCode_" + dir + ".gml";
		}

		[Inspectable("InstanceProperties_CreationCode", null, 371, CustomLayout = "Inspector_InstCCPreview", AutoExpand = false, AllowCoalesce = false, Order = 310)]
		public string CreationCodePath
		{
			get
			{
				if (inheritCode && inheritedInstance != null)
				{
					return inheritedInstance.CreationCodePath;
				}
				var projPath = FileIO.FolderName(ProjectInfo.GetProjectPath(project));
				// The full path combines the project folder, the folder of this instance's hosted
				// file, and the code file name.
				return FileIO.PathCombine(projPath, FileIO.FolderName(GetHostedFilePath()), GetCodePath());
			}
		}

		protected override bool Rename(string _newName)
		{
			// An inactive instance or a read-only project reports success without renaming
			// anything.
			if (!IsActive || project?.isReadOnly == true)
			{
				return true;
			}

			// The old name is captured before base.Rename changes it, because the old code file
			// name is derived from it.
			string oldName = name;
			if (base.Rename(_newName))
			{
				// The file is renamed only when this instance has its own code; inherited code
				// stays with the inherited instance's file.
				if (hasCreationCode && !inheritCode)
				{
					string oldPath = GetCodePath(oldName);
					string newPath = GetCodePath(_newName);
					if (!RenameResourceFile(FileIO.FolderName(GetHostedFilePath()), oldPath, newPath))
					{
						return false;
					}
				}
				return true;
			}
			return false;
		}
		#endregion
	}
}
