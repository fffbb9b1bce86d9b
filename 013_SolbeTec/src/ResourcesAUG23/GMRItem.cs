/*
 * Base for anything placed in a room layer: position, freeze and ignore flags, and an optional
 * link to a same-named item in the inherited layer. While inheritItemSettings is on, the
 * [CanInherit] getters read from that linked item. Any setter of such a property breaks
 * inheritance by copying the linked values in first, and the break is reported to the owner layer.
 */
using System.Reflection;
using System.Runtime.Serialization;
using Newtonsoft.Json;
using GMSCLibrary23;
using GMSCLibrary23.Compilation.Compiler;
using GMSCLibrary23.Compilation.Converter;
using SolbeTec.ResourcesAUG23.FastSerialisation;
using SolbeTec.Inspector23;

namespace SolbeTec.ResourcesAUG23
{
	/// <summary>
	/// Represents a point where an instance appears within a room.
	/// </summary>
	[DataContract]
	public class GMRItem : ResourceBase
	{
		#region Members
		#region Fields
		GMRItem mInheritedItemRes = null;
		bool mFrozen = false;
		bool mIgnore = false;
		bool mInheritItemSettings = false;
		float mX = 0;
		float mY = 0;
		#endregion
		#endregion

		#region Additional Properties

		public GMRLayer OwnerLayer
		{
			get { return parent as GMRLayer; }
		}

		public GMRoom OwnerRoom
		{
			get { return OwnerLayer?.OwnerRoom; }
		}

		[DataMember]
		[JsonConverter(typeof(ResourceLinkConverter))]
		[GMSCSymbolicLink(typeof(SolbeTec.ResourcesAUG23.FastSerialisation.ResourceSymbolicLink))]
		public GMRItem inheritedItemId
		{
			get { return mInheritedItemRes; }
			set
			{
				// The change is raised and the listener is moved only when the link actually
				// changes.
				if (value != mInheritedItemRes)
				{
					var oldIRes = mInheritedItemRes;
					mInheritedItemRes = value;

					Throw_Change("inheritedItem");

					// Changes on the linked item are re-raised on this item through
					// InheritedItemChanged.
					SetReferencedResourceListener(oldIRes, mInheritedItemRes, InheritedItemChanged);
				}
			}
		}

		[UndoDisable]
		public GMRItem inheritedItem
		{
			// An item outside a layer reports no inherited item even if a link is stored.
			get { return (OwnerLayer == null) ? null : inheritedItemId; }
		}

		[DataMember]
		public bool frozen { get { return GetValue(mFrozen, "frozen"); } set { if (value || !(OwnerLayer?.hierarchyFrozen ?? false)) { SetValueAndThrowChange(value, ref mFrozen, "frozen"); } } }

		public bool CanEdit()
		{
			if (frozen)
				return false;
			if ((parent as GMRLayer)?.hierarchyFrozen == true)
				return false;
			return true;
		}

		[DataMember]
		public bool ignore { get { return GetValue(mIgnore, "ignore"); } set { SetValueAndThrowChange(value, ref mIgnore, "ignore"); } }

		[DataMember]
		public bool inheritItemSettings { get { return GetValue(mInheritItemSettings, "inheritItemSettings"); } set { SetValueAndThrowChange(value, ref mInheritItemSettings, "inheritItemSettings"); } }

		[DataMember]
		[CanInherit]
		[Inspectable("CanvasItem_Position", null, 83, FieldName = "Inspector_Field_X", Category = "Inspector_Category_Properties", Order = 100)]
		public float x { get { return (inheritItemSettings && inheritedItem != null) ? inheritedItem.x : GetValue(mX, "x"); } set { if (inheritedItem != null) BreakInheritance(); SetValueAndThrowChange(value, ref mX, "x"); } }

		[DataMember]
		[CanInherit]
		[Inspectable("CanvasItem_Position", null, 92, FieldName = "Inspector_Field_Y", Category = "Inspector_Category_Properties", Order = 110)]
		public float y { get { return (inheritItemSettings && inheritedItem != null) ? inheritedItem.y : GetValue(mY, "y"); } set { if (inheritedItem != null) BreakInheritance(); SetValueAndThrowChange(value, ref mY, "y"); } }
		#endregion

		#region IResource Members
		public override string GetPath(string _name = null) { return string.Empty; }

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

			// The name lookup is registered on load, so name-based references can resolve to this
			// item.
			_project.AddResourceNameLookup(this, true);

			SetReferencedResourceListener(null, mInheritedItemRes, InheritedItemChanged);
		}

		public virtual void UpdateInheritance()
		{
			if (ResourceState.Active != State)
				return;

			// True only when there is an owner layer and it does not inherit its settings; with no
			// layer this is skipped.
			if (false == OwnerLayer?.inheritLayerSettings)
			{
				if (inheritItemSettings && !ProjectInfo.IsLoading)
					BreakInheritance();
			}

			Throw_Change("inheritedItem");
		}

		public virtual void BreakInheritance()
		{
			if (ResourceState.Active != State)
				return;

			bool oldInherit = inheritItemSettings;
			// Clearing the flag first makes the getters and setters use this item's own fields.
			// The nested BreakInheritance call made by each setter below then returns without
			// copying.
			inheritItemSettings = false;

			if (oldInherit && inheritedItemId != null)
			{
				foreach (PropertyInfo e_prop in GetType().GetProperties())
				{
					// Every public [CanInherit] property is copied from the linked item, so the
					// values shown stay the same after the break.
					if (e_prop.IsDefined(typeof(CanInheritAttribute)))
						e_prop.SetValue(this, e_prop.GetValue(inheritedItemId));
				}
			}

			if (oldInherit)
				OwnerLayer.BreakInheritance(false);
		}

		public virtual void InheritAll(bool _fromNewRoom = true)
		{
			if (_fromNewRoom)
				inheritItemSettings = true;
		}

		internal virtual void RemoveInheritance()
		{
			// Breaking first copies the values while the link still exists; clearing the link
			// first would leave nothing to copy from.
			BreakInheritance();
			inheritedItemId = null;
		}

		protected void InheritedItemChanged(object _sender, string _property)
		{
			Throw_Change(_property);
		}

		protected void DeleteOnNullId(ResourceBase _res)
		{
			//This is used to delete instances that are pointing to a resource that's been deleted, but only if the resource is already active
			if (State == ResourceState.Active && _res == null)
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
			// Clearing the link detaches the listener from the linked item before deletion.
			inheritedItemId = null;
			base.Delete();
		}
		#endregion
	}
}
