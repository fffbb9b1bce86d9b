/*
 * Lets the inspector read and edit a shader model's type, the only property exposed here. The
 * setter forwards to the model only while the model is not locked. The model's own setter then
 * applies further checks before storing.
 */
using System;
using SolbeTec.Inspector;
using SolbeTec.MVC;

namespace SolbeTec.MVCFormat
{
	[Inspectable("GMShader")]
	public class GMShader_Controller : GMResource_Controller
	{
		#region Constructors

		/// <summary>
		/// A blank constructor with a supporting model definition
		/// </summary>
		public GMShader_Controller(GMShader_Model _model) :
			base(_model)
		{ }

		#endregion

		#region MVC Methods

		/// <summary>
		/// Typed Clone; the cast throws InvalidCastException if the base clone is of another type.
		/// </summary>
		new public GMShader_Controller Clone()
		{
			return (GMShader_Controller)base.Clone();
		}

		#endregion

		#region Model Shortcut

		/// <summary>
		/// Cheat to access the model directly (avoiding repetitive casts)
		/// </summary>
		private GMShader_Model objectModel {
			get { return m_pObject as GMShader_Model; }
		}

		internal override System.Type ModelType
		{
			get { return typeof(GMShader_Model); }
		}

		/// <summary>
		/// Returns null when the model's view is not a GMShader_View.
		/// </summary>
		public new GMShader_View view {
			get { return m_pObject.view as GMShader_View; }
		}
		
		#endregion

		#region Inheritance

		public System.Type parentType { get { return typeof(GMResource_Controller); } }

		public GMResource_Controller parent { get { return this; } }
		#endregion

		#region Inspectable variables

		[Inspectable("type", "Inspector_Tooltip_type")]
		public eShaderType type
		{
			get
			{
				return objectModel.type;
			}
			set
			{
				if (!objectModel.locked) 
					objectModel.type = value;
			}
		}
		#endregion
	}
}
