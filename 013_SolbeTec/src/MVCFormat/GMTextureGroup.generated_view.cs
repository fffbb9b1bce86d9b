/*
 * Gives read-only access to a texture group model's five settings. Each getter forwards to the
 * model held in m_pObject, and there are no setters, so this class cannot change the settings. The
 * parent accessor returns this same instance typed as the base group view.
 */
using System;
using SolbeTec.MVC;

namespace SolbeTec.MVCFormat
{
	public class GMTextureGroup_View : GMBaseGroup_View
	{
		private GMTextureGroup_Model objectModel { get { return m_pObject as GMTextureGroup_Model; } }

		internal override Type ModelType { get { return typeof(GMTextureGroup_Model); } }

		public Type parentType { get { return typeof(GMBaseGroup_View); } }
		public GMBaseGroup_View parent { get { return this; } }

		public bool scaled
		{
			get
			{
				return objectModel.scaled;
			}
		}
		public bool autocrop
		{
			get
			{
				return objectModel.autocrop;
			}
		}
		public int border
		{
			get
			{
				return objectModel.border;
			}
		}
		public Guid groupParent
		{
			get
			{
				return objectModel.groupParent;
			}
		}
		public int mipsToGenerate
		{
			get
			{
				return objectModel.mipsToGenerate;
			}
		}
		public GMTextureGroup_View(GMTextureGroup_Model _model)
			: base(_model)
		{
		}


		/// <summary>
		/// Hides the base Clone to return a typed view; the cast throws on any other type.
		/// </summary>
		public new GMTextureGroup_View Clone()
		{
			GMTextureGroup_View mvcView = (GMTextureGroup_View)base.Clone();
			return mvcView;
		}
	}

}
