/*
 * Read-only view over a GMRGraphic_Model. Each property forwards to the model held in m_pObject,
 * cast again on every access, so reads always show the model's current values. If m_pObject is not
 * that model type, the cast gives null and every forwarding property throws
 * NullReferenceException. parent returns this object typed as GMRItem_View.
 */
using System;
using SolbeTec.Core.Utils;
using SolbeTec.MVC;
using SolbeTec.Resources;

namespace SolbeTec.MVCFormat
{
	public class GMRGraphic_View : GMRItem_View
	{
		private GMRGraphic_Model objectModel => m_pObject as GMRGraphic_Model;
		
		internal override Type ModelType => typeof (GMRGraphic_Model);
		
		public Type parentType => typeof (GMRItem_View);
		
		public GMRItem_View parent => this;
		
		public GMRGraphic_View parentItem => objectModel.parentItem;
		
		public GMSprite_View sprView => objectModel.sprView;
		
		public Guid spriteId => objectModel.spriteId;

		public int w => objectModel.w;
		
		public int h => objectModel.h;
		
		public int u0 => objectModel.u0;
		
		public int v0 => objectModel.v0;
		
		public int u1 => objectModel.u1;
		
		public int v1 => objectModel.v1;
		
		public Colour colour => objectModel.colour;
		

		public GMRGraphic_View(GMRGraphic_Model _model) : base(_model) { }
		
		public GMRGraphic_View Clone() => (GMRGraphic_View)base.Clone();
	}
}
