/*
 * Gives controller and view access to a GMResourceInfo_Model holding a resource reference, its
 * path and type, and three string lists. The controller reads and, while the model is unlocked,
 * writes each value, while the view only reads. List properties return a new copy on every read,
 * and the controller stores a copy on write, so callers never hold the model's own list. resource
 * yields the controller side of the referenced model in the controller and its view side in the
 * view.
 */
using System;
using System.Collections.Generic;
using SolbeTec.Core.Utils;
using SolbeTec.Inspector;
using SolbeTec.MVC;
using SolbeTec.Resources;

#pragma warning disable 108

namespace SolbeTec.MVCFormat
{
	[Inspectable("GMResourceInfo", null, 497, IsLocalised = false)]
	public class GMResourceInfo_Controller : ControllerBase
	{
		private GMResourceInfo_Model objectModel			{ get { return m_pObject as GMResourceInfo_Model; } }
		internal override Type ModelType					{ get { return typeof(GMResourceInfo_Model); } }

		public GMResourceInfo_View view						{ get { return m_pObject.view as GMResourceInfo_View; } }
		public Type parentType								{ get { return typeof(ControllerBase); } }
		public ControllerBase parent						{ get { return this; } }
		
		[Inspectable("resource", "Inspector_Tooltip_resource", 526, IsLocalised = false)]
		public IModelAccess resource { get { return objectModel.resource == null ? null : objectModel.resource.controller; } set { if (!objectModel.locked) objectModel.resource = m_pObject.ModelManager.FindObject<ModelBase>(value.id); } }
		[Inspectable("resourcePath", "Inspector_Tooltip_resourcePath", 536, IsLocalised = false)]
		public string resourcePath { get { return objectModel.resourcePath; } set { if (!objectModel.locked) objectModel.resourcePath = value; } }
		[Inspectable("resourceType", "Inspector_Tooltip_resourceType", 546, IsLocalised = false)]
		public string resourceType { get { return objectModel.resourceType; } set { if (!objectModel.locked) objectModel.resourceType = value; } }
		[Inspectable("resourceCreationConfigs", "Inspector_Tooltip_resourceCreationConfigs", 556, IsLocalised = false)]
		public List<string> resourceCreationConfigs { get { return objectModel.resourceCreationConfigs == null ? null : new List<string>(objectModel.resourceCreationConfigs); } set { if (!objectModel.locked) { if (value == null) { objectModel.resourceCreationConfigs = null; } else { objectModel.resourceCreationConfigs = new List<string>(value); } } } }
		[Inspectable("configDeltas", "Inspector_Tooltip_configDeltas", 566, IsLocalised = false)]
		public List<string> configDeltas { get { return objectModel.configDeltas == null ? null : new List<string>(objectModel.configDeltas); } set { if (!objectModel.locked) { if (value == null) { objectModel.configDeltas = null; } else { objectModel.configDeltas = new List<string>(value); } } } }
		[Inspectable("configDeltaFiles", "Inspector_Tooltip_configDeltaFiles", 576, IsLocalised = false)]
		public List<string> configDeltaFiles { get { return objectModel.configDeltaFiles == null ? null : new List<string>(objectModel.configDeltaFiles); } set { if (!objectModel.locked) { if (value == null) { objectModel.configDeltaFiles = null; } else { objectModel.configDeltaFiles = new List<string>(value); } } } }
		
		public GMResourceInfo_Controller(GMResourceInfo_Model _model) : base(_model)
		{
        }
		
		public new GMResourceInfo_Controller Clone()
		{
			return (GMResourceInfo_Controller)base.Clone();
		}

		/// <summary>
		/// Returns the model's own OnDeserialize result unchanged.
		/// </summary>
		public override bool OnDeserialize()
		{
			return objectModel.OnDeserialize();
		}
	}


	public class GMResourceInfo_View : ViewBase
	{
		private GMResourceInfo_Model objectModel { get { return m_pObject as GMResourceInfo_Model; } }
		internal override Type ModelType					{ get { return typeof(GMResourceInfo_Model); } }

		public Type parentType { get { return typeof(ViewBase); } }
		public ViewBase parent { get { return this; } }

		/// <summary>
		/// Same reference as the controller's resource, but exposed as the referenced model's view;
		/// null when no resource is set.
		/// </summary>
		public IModelAccess resource { get { return objectModel.resource == null ? null : objectModel.resource.view; } }
		public string resourcePath { get { return objectModel.resourcePath; } }
		public string resourceType { get { return objectModel.resourceType; } }
		public List<string> resourceCreationConfigs { get { return objectModel.resourceCreationConfigs == null ? null : new List<string>(objectModel.resourceCreationConfigs); } }
		public List<string> configDeltas { get { return objectModel.configDeltas == null ? null : new List<string>(objectModel.configDeltas); } }
		public List<string> configDeltaFiles { get { return objectModel.configDeltaFiles == null ? null : new List<string>(objectModel.configDeltaFiles); } }

		public GMResourceInfo_View(GMResourceInfo_Model _model) : base(_model)
		{
        }

		public new GMResourceInfo_View Clone()
		{
			return (GMResourceInfo_View)(base.Clone());
		}
	}

}
