/*
 * Read-only view over a path layer model: each property forwards to the model reached through
 * m_pObject, so the view keeps no state of its own and always shows the model's current values.
 */
using System;

using SolbeTec.MVC;
using SolbeTec.Resources;

using SolbeTec.Inspector;
using SolbeTec.Core.Utils;

namespace SolbeTec.MVCFormat
{
	public class GMRPathLayer_View : GMRLayer_View
	{
		#region Properties
		private GMRPathLayer_Model objectModel 
		{
			get { return m_pObject as GMRPathLayer_Model; }
		}

		internal override Type ModelType
		{
			get { return typeof(GMRPathLayer_Model); }
		}
		#endregion

		#region Parent Properties

		public Type parentType 
		{
			get { return typeof(GMRLayer_View); }
		}
		
		/// <summary>
		/// Returns this same view typed as GMRLayer_View, so base-class members hidden by
		/// same-named ones here stay reachable.
		/// </summary>
		public GMRLayer_View parent
		{
			get { return this; }
		}		
		
		public GMRPathLayer_View parentLayer
		{
			get { return objectModel.parentLayer; }
		}
		
		public GMPath_Controller Path
		{
			get { return objectModel.Path; }
		}
		
		public int kind
		{
			get { return objectModel.kind; }
		}
		
		public bool closed
		{
			get { return objectModel.closed; }
		}
		
		public int precision
		{
			get { return objectModel.precision; }
		}
		
		
		public Colour colour
		{
			get { return objectModel.colour; }
		}
		#endregion
		
		//--------------------
		// INIT
		public GMRPathLayer_View(GMRPathLayer_Model _model) : base(_model)
		{
				
		}
		
		//--------------------
		// CLONE
		public GMRPathLayer_View Clone()
		{
			return (GMRPathLayer_View) base.Clone();
		}
	}
}
