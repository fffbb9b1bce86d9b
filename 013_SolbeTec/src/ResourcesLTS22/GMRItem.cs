using System.ComponentModel;
using System.Runtime.Serialization;
using SolbeTec.CoreLTS22;
using SolbeTec.Inspector23LTS22;
using Newtonsoft.Json;


namespace SolbeTec.ResourcesLTS22;


/// <summary>
/// GMRItem definition
/// </summary>
[DataContract]
public class GMRItem : ResourceBase
{
	private GMRItem mInheritedItemRes;
	private bool mFrozen = false;
	private bool mIgnore = false;
	private bool mInheritItemSettings = false;
	private float mX;
	private float mY;


	/// <summary>
	/// The owner layer instance.
	/// </summary>
	public GMRLayer OwnerLayer => parent as GMRLayer;
	public GMRoom OwnerRoom => OwnerLayer?.OwnerRoom;


	/// <summary>
	/// Gets or sets the item from which this is inherited.
	/// </summary>
	[Newtonsoft.Json.JsonConverter(typeof(ResourceLinkConverter))]
	[DataMember]
	public GMRItem inheritedItemId
	{
		// The raw link is returned even if the item has no owner layer. Use inheritedItem for the
		// effective value.
		get => mInheritedItemRes;
		set
		{
			if (value != mInheritedItemRes)
			{
				GMRItem _res = mInheritedItemRes;
				mInheritedItemRes = value;
				Throw_Change(nameof(inheritedItem));
				// The listener moves from the old item to the new one, so rename changes keep
				// being forwarded.
				SetReferencedResourceListener(_res, mInheritedItemRes, InheritedItemChanged);
			}
		}
	}


	/// <summary>
	/// Null whenever the item is not inside a layer, which disables all settings inheritance.
	/// </summary>
	[UndoDisable]
	public GMRItem inheritedItem => OwnerLayer == null ? null : inheritedItemId;


	/// <summary>
	/// Gets or sets whether the item is frozen or not (disallowing editing).
	/// </summary>
	[DataMember]
	public bool frozen { get => GetValue(mFrozen); set { if (!value && OwnerLayer?.hierarchyFrozen == true) return; SetValueAndThrowChange(value, ref mFrozen); } }


	/// <summary>
	/// Check if the instance is editable (i.e. return true if it's not frozen itself and not in a frozen / hierarchy frozen layer chain).
	/// </summary>
	/// <returns>True if editable, otherwise false.</returns>
	public bool CanEdit()
	{
		if (frozen) return false;
		if ((parent as GMRLayer)?.hierarchyFrozen == true) return false;
		return true;
	}


	/// <summary>
	/// Gets or sets whether the instance is ignored.
	/// </summary>
	[DataMember]
	public bool ignore { get => GetValue(mIgnore); set => SetValueAndThrowChange(value, ref mIgnore); }


	/// <summary>
	/// Gets or sets whether this item copies settings from an inherited item.
	/// </summary>
	[DataMember]
	public bool inheritItemSettings { get => GetValue(mInheritItemSettings); set => SetValueAndThrowChange(value, ref mInheritItemSettings); }


	/// <summary>
	/// Horizontal position (normal item layer).
	/// </summary>
	[DataMember]
	[CanInherit]
	[Inspectable("CanvasItem_Position", null, 81, FieldName = "Inspector_Field_X", Category = "Inspector_Category_Properties", Order = 100)]
	public float x { get => inheritItemSettings && inheritedItem != null ? inheritedItem.x : GetValue(mX); set { if (inheritedItem != null) BreakInheritance(); SetValueAndThrowChange(value, ref mX); } }


	/// <summary>
	/// Vertical position (normal item layer).
	/// </summary>
	[DataMember]
	[CanInherit]
	[Inspectable("CanvasItem_Position", null, 90, FieldName = "Inspector_Field_Y", Category = "Inspector_Category_Properties", Order = 110)]
	public float y { get => inheritItemSettings && inheritedItem != null ? inheritedItem.y : GetValue(mY); set { if (inheritedItem != null) BreakInheritance(); SetValueAndThrowChange(value, ref mY); } }


	/// <summary>
	/// Items have no file path of their own.
	/// </summary>
	public override string GetPath(string _name = null) => string.Empty;


	public void AddToProject(GMProject _project) { project = _project; _project.AddResourceNameLookup(this, true); }

	public override bool ReferencedByName() => true;

	public override bool NameMustBeUnique() => true;


	public override void PostDeserialise(GMProject _project)
	{
		base.PostDeserialise(_project);
		_project.AddResourceNameLookup(this, true);
		// Listen to inheritedItemId for rename events
		SetReferencedResourceListener(null, mInheritedItemRes, InheritedItemChanged);
	}


	public virtual void UpdateInheritance()
	{
		if (State != ResourceState.Active) return;
		// Settings inheritance is dropped when the owner layer stops inheriting settings. During
		// loading it is kept, because the layers may not be settled yet.
		if (inheritItemSettings && OwnerLayer?.inheritLayerSettings == false && project != ProjectInfo.Loading) BreakInheritance();
		// Always throw the change, because the apparent item may change due to the settings
		Throw_Change(nameof(inheritedItem));
	}


	/// <summary>
	/// Break the link of the instance copying from the inherited (stops inheriting settings, and sets copied properties to their inherited values).
	/// </summary>
	public virtual void BreakInheritance()
	{
		// The flag is cleared before copying, so the getters return the parent's values and the
		// setters do not recurse into this method.
		if (State != ResourceState.Active) return;
		bool wasInheriting = inheritItemSettings;
		inheritItemSettings = false;
		// Update properties so they're not lost
		if (wasInheriting && inheritedItemId != null)
		{
			// Every property marked CanInherit is copied through reflection, including flipX and
			// flipY on instances, if they are marked.
			foreach (System.Reflection.PropertyInfo prop in GetType().GetProperties())
			{
				if (prop.IsDefined(typeof(CanInheritAttribute)))
					prop.SetValue(this, prop.GetValue(inheritedItemId));
			}
		}
		// Break the chain
		if (wasInheriting) OwnerLayer.BreakInheritance(false); // For layers we don't want to recurse this next part
	}


	/// <summary>
	/// Setup the item for inheritance.  Should only be called when creating a new item in a room with a parent.
	/// </summary>
	public virtual void InheritAll(bool _fromNewRoom = true)
	{
		// Inherit item settings by default
		if (_fromNewRoom) inheritItemSettings = true;
	}
	
	internal virtual void RemoveInheritance()
	{
		// Values are copied in before the link is cleared.
		BreakInheritance();
		// Remove inherited
		inheritedItemId = null;
	}


	/// <summary>
	/// Forwards changes of the inherited item by throwing a change with the given property name.
	/// </summary>
	/// <param name="_property">The changed property.</param>
	protected void InheritedItemChanged(object _sender, string _property) => Throw_Change(_property);


	protected void DeleteOnNullId(ResourceBase _res)
	{
		// This only happens while active, so a null assigned during load does not delete the item.
		if (State == ResourceState.Active && _res == null)
		{
			// Force delete
			GMRLayer igl = parent as GMRLayer;
			if (igl != null)
			{
				igl.RemoveDeletedItem(this);
				Delete();
			}
		}
	}


	public override void Delete()
	{
		// Clearing the link also detaches its rename listener.
		inheritedItemId = null;
		base.Delete();
	}
}
