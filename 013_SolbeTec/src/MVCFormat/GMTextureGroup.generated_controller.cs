/*
 * Exposes a texture group model's five settings to the inspector as editable properties. Each
 * getter reads straight from the model behind m_pObject, and each setter writes only while that
 * model is unlocked. The model setter then applies its own locked, deleted and equality checks, so
 * a write that passes here can still be dropped there. The parent accessors return this same
 * instance typed as the base group controller.
 */
using System;
using SolbeTec.Inspector;

using SolbeTec.MVC;

namespace SolbeTec.MVCFormat
{
	[InspectableAttribute("GMTextureGroup", null, 329, IsLocalised=false)]
	public class GMTextureGroup_Controller : GMBaseGroup_Controller
	{
		/// <summary>
		/// Casts the shared m_pObject with as, so every property below throws a null reference
		/// exception if the object is not a texture group model.
		/// </summary>
		private GMTextureGroup_Model objectModel { get { return m_pObject as GMTextureGroup_Model; } }

		internal override Type ModelType { get { return typeof(GMTextureGroup_Model); } }

		public GMTextureGroup_View view { get { return m_pObject.view as GMTextureGroup_View; } }
		public Type parentType { get { return typeof(GMBaseGroup_Controller); } }
		public GMBaseGroup_Controller parent { get { return this; } }

		[InspectableAttribute("scaled", "Inspector_Tooltip_scaled", 358, IsLocalised = false)]
		public bool scaled
		{
			get
			{
				return objectModel.scaled;
			}
			set
			{
				// This lock test repeats the one inside the model setter, and either test alone
				// blocks the write.
				if (!objectModel.locked)
				{
					objectModel.scaled = value;
				}
			}
		}
		[InspectableAttribute("autocrop", "Inspector_Tooltip_autocrop", 368, IsLocalised = false)]
		public bool autocrop
		{
			get
			{
				return objectModel.autocrop;
			}
			set
			{
				if (!objectModel.locked)
				{
					objectModel.autocrop = value;
				}
			}
		}
		[InspectableAttribute("border", "Inspector_Tooltip_border", 378, IsLocalised = false)]
		public int border
		{
			get
			{
				return objectModel.border;
			}
			set
			{
				if (!objectModel.locked)
				{
					objectModel.border = value;
				}
			}
		}
		[InspectableAttribute("groupParent", "Inspector_Tooltip_groupParent", 388, IsLocalised = false)]
		public Guid groupParent
		{
			get
			{
				return objectModel.groupParent;
			}
			set
			{
				if (!objectModel.locked)
				{
					objectModel.groupParent = value;
				}
			}
		}
		[InspectableAttribute("mipsToGenerate", "Inspector_Tooltip_mipsToGenerate", 398, IsLocalised = false)]
		public int mipsToGenerate
		{
			get
			{
				return objectModel.mipsToGenerate;
			}
			set
			{
				if (!objectModel.locked)
				{
					objectModel.mipsToGenerate = value;
				}
			}
		}

		public GMTextureGroup_Controller(GMTextureGroup_Model _model)
			: base(_model)
		{
		}

        /// <summary>
        /// Hides the base Clone with new to give callers a typed copy; the explicit cast throws if
        /// the base returns another type.
        /// </summary>
        public new GMTextureGroup_Controller Clone()
		{
			GMTextureGroup_Controller mvcController = (GMTextureGroup_Controller)base.Clone();
			return mvcController;
		}
	}
}
