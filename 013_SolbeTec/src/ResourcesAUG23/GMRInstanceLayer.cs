/*
 * Holds a room layer's instance list and passes the inheritance, load, restore and delete calls
 * down to each instance. InheritAll also copies into this layer the instances of the inherited
 * layer that it does not yet have. Lookups search the layer, then its instances, then its
 * sublayers.
 */
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Runtime.Serialization;
using SolbeTec.ResourcesAUG23.FastSerialisation;
using SolbeTec.Inspector23;

namespace SolbeTec.ResourcesAUG23
{
	//NOTE: This file was GENERATED. Edit at your own risk!
	[DataContract]
	public class GMRInstanceLayer : GMRLayer
	{
		#region Members
		#region Overridden Members
		#endregion

		#region Fields
		ResourceList<GMRInstance> mInstances = new ResourceList<GMRInstance>();
		#endregion
		#endregion

		#region Properties

		#region Sub-Resource Properties
		[DataMember]
		[Inspectable("Inspector_RoomLayerInstances", null, 18, Order = 100, CustomLayout = "Inspector_RoomLayer_Instances", AllowCoalesce = false)]
		public ResourceList<GMRInstance> instances { get { return GetValue(mInstances, "instances"); } set { SetValueAndAlwaysThrowChange(value, ref mInstances, "instances"); } }
		#endregion


		#region Additional Properties

		/// <summary>
		/// Only GMObject resources can be placed on an instance layer.
		/// </summary>
		public static bool LayerAcceptsType(Type type)
		{
			return type == typeof(GMObject);
		}

		public override void UpdateInheritance()
		{
			if (ResourceState.Active != State)
				return;

			// The layer updates before its instances, so their name lookups see the layer's
			// current inherited layer.
			base.UpdateInheritance();

			for (int ii = 0; ii < instances.Count; ++ii)
			{
				instances[ii].UpdateInheritance();
			}
		}

		public override void InheritAll(bool _fromNewRoom = true)
		{
			base.InheritAll(_fromNewRoom);

			// Instances are not copied while the project is saving or when there is no project.
			if (project != null && !project.isSaving)
			{
				var layer = inheritedLayer as GMRInstanceLayer;
				if (layer != null)
				{
					List<GMRInstance> toAdd = null;
					foreach (var item in layer.instances)
					{
						// An inherited instance is skipped when a local instance already has its
						// name or already links to it.
						if (instances.Find(x => item.name == x.name) == null && instances.Find(x => item == x.inheritedItem) == null)
						{
							var inst = item.Duplicate(true) as GMRInstance;
							inst.name = item.name;
							inst.parent = this;
							inst.properties = new ResourceList<GMOverriddenProperty>();
							// The link is cleared before PostDeserialise, so the copy's
							// inheritCode is cleared there. UpdateInheritance then relinks by
							// name, and inheritCode is set again afterwards.
							inst.inheritedItemId = null;
							inst.PostDeserialise(project);

							inst.UpdateInheritance();
							inst.inheritCode = true;

							if (toAdd == null)
								toAdd = new List<GMRInstance>(instances);

							toAdd.Add(inst);
						}
					}

					if (toAdd != null)
						instances = toAdd.ToResourceList();
				}
			}

			foreach (GMRInstance troom in instances)
			{
				// Runs for all instances, including the copies just added.
				troom.InheritAll(_fromNewRoom);
			}
		}

		internal override void RemoveInheritance()
		{
			for (int ii = 0; ii < instances.Count; ii++)
			{
				GMRInstance inst = instances[ii];
				inst.RemoveInheritance();
			}

			base.RemoveInheritance();
		}

		public override void PostDeserialise(GMProject _project)
		{
			base.PostDeserialise(_project);

			foreach (GMRInstance e_res in instances)
			{
				// Parent is set first because each instance's PostDeserialise reaches its layer
				// through parent.
				e_res.parent = this;
				e_res.PostDeserialise(_project);
			}

			// Inheritance is resolved only after every instance has finished loading.
			UpdateInheritance();

			parent?.m_refPatchList.AddRange(m_refPatchList);

			RemoveBadReferences();
		}

		protected override void SetIChangeableOwners()
		{
			base.SetIChangeableOwners();

			if (instances != null)
			{
				instances.Owner = this;
			}
		}
		public override void Restore()
		{
			foreach (var instance in instances)
			{
				instance.Restore();
			}
			base.Restore();
		}

		public override void Delete()
		{
			foreach (var instance in instances)
			{
				instance.Delete();
			}
			base.Delete();
		}

		public override IEnumerable<ResourceBase> GetResources(ContainerSortDelegate _sort, bool _recursive)
		{
			List<ResourceBase> ret = new List<ResourceBase>();

			// Sublayers come first; when recursive, each sublayer's own resources follow it
			// directly.
			foreach (GMRLayer e_layer in layers)
			{
				ret.Add(e_layer);

				if (_recursive)
					ret.AddRange(e_layer.GetResources(_sort, _recursive));
			}

			foreach (GMRInstance inst in instances)
			{
				ret.Add(inst);
			}

			return _sort(ret);
		}

		public override bool GetResource(string _resourceName, string _resourcePath, bool _recursive, out ResourceBase _res)
		{
			// Only names are compared here; _resourcePath is passed on to sublayers' lookups.
			if (_resourceName == name)
			{
				_res = this;
				return true;
			}

			var inst = instances.Find(x => x.name == _resourceName);
			if (inst != null)
			{
				_res = inst;
				return true;
			}
			
			foreach (GMRLayer pLayer in layers)
			{
				if (_resourceName == pLayer.name)
				{
					_res = pLayer;
					return true;
				}

				if (_recursive && pLayer.GetResource(_resourceName, _resourcePath, _recursive, out _res))
					return true;
			}

			_res = null;
			return false;
		}

		internal override void RemoveDeletedItem(GMRItem _item)
		{
			GMRInstance inst = _item as GMRInstance;
			if (inst != null && instances.Remove(inst))
			{
				// Reassigning the list runs its setter, which raises a change for the in-place
				// removal.
				instances = instances;
			}
		}
		#endregion
		#endregion
	}
}
