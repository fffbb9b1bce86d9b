/*
 * Gives a read-only view of a GMOverriddenProperty_Model. Every property is a getter that forwards
 * to the model, so it shows whatever the model holds at the moment of reading and cannot change
 * it.
 */
using SolbeTec.Inspector;
using System;
using System.Xml.Serialization;

using SolbeTec.MVC;

namespace SolbeTec.MVCFormat
{
#region View

	/*
	GMOverriddenProperty - View class
	*/
	public class GMOverriddenProperty_View : ViewBase
	{

		/// <summary>
		/// As in the controller, a model of another type makes this null, and each getter then
		/// throws NullReferenceException.
		/// </summary>
		GMOverriddenProperty_Model objectModel { get { return m_pObject as GMOverriddenProperty_Model; } }
		internal override Type ModelType { get { return typeof(GMOverriddenProperty_Model); } }

		public GMOverriddenProperty_View(GMOverriddenProperty_Model _model) : base(_model) 
		{

		}

		public GMOverriddenProperty_View Clone() {

			return (GMOverriddenProperty_View)base.Clone();

		}

		public Type parentType { get { return typeof(ViewBase); } }
		public ViewBase parent { get { return this; } }

		public GMObjectProperty_View propertyView { get{ return objectModel.propertyView; } }

		public Guid propertyId { get{ return objectModel.propertyId; } }

		public Guid objectId { get{ return objectModel.objectId; } }

		public string varName { get{ return objectModel.varName; } }

		public string varTypeLabel { get{ return objectModel.varTypeLabel; } }

		public string value { get{ return objectModel.value; } }

	} // GMOverriddenProperty_View

#endregion

} // SolbeTec.MVCFormat
