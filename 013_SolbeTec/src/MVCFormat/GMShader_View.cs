/*
 * Read-only view of a shader model that exposes its type through the model's getter, so it reports
 * the same value the controller shows; it has no setter, so changes must go through the controller
 * or the model.
 */
using SolbeTec.MVC;

namespace SolbeTec.MVCFormat
{
	public class GMShader_View : GMResource_View
	{
		#region Constructors

		/// <summary>
		/// A basic constructor for the view
		/// </summary>
		public GMShader_View(GMShader_Model _model) :
			base(_model)
		{ }

		#endregion

		#region MVC methods

		new public GMShader_View Clone()
		{
			return (GMShader_View)base.Clone();
		}
		#endregion

		#region Model Shortcut

		private GMShader_Model objectModel {
			get { return m_pObject as GMShader_Model; }
		}

		internal override System.Type ModelType {
			get { return typeof(GMShader_Model); }
		}

		#endregion

		#region Inheritance

		public System.Type parentType { get { return typeof(GMResource_View); } }

		public GMResource_View parent { get { return this; } }
		#endregion

		#region Variables

		public eShaderType type
		{
			get
			{
				return objectModel.type;
			}
		}
		#endregion
	}
}
