/*
 * Exposes the fields of a GMOverriddenProperty_Model, held in the base class's m_pObject, to the
 * inspector through Inspectable properties. Each getter reads straight from the model. Each setter
 * writes only while the model's locked flag is false, so a write to a locked model is silently
 * dropped and raises no error. varName and varTypeLabel have no setter.
 */
using SolbeTec.Inspector;
using System;
using System.Xml.Serialization;

using SolbeTec.MVC;

namespace SolbeTec.MVCFormat
{
#region Controller

	/*
	GMOverriddenProperty - Controller class
	*/
	[Inspectable("GMOverriddenProperty", null, 1198, IsLocalised = false)]
	public class GMOverriddenProperty_Controller : ControllerBase
	{

		/// <summary>
		/// Uses as, so if m_pObject holds a model of another type this yields null and every
		/// property below throws NullReferenceException.
		/// </summary>
		GMOverriddenProperty_Model objectModel { get { return m_pObject as GMOverriddenProperty_Model; } }
		internal override Type ModelType { get { return typeof(GMOverriddenProperty_Model); } }

		/// <summary>
		/// Reads the view from the model on each call rather than storing it here.
		/// </summary>
		public GMOverriddenProperty_View view { get { return m_pObject.view as GMOverriddenProperty_View; } }

		public GMOverriddenProperty_Controller(GMOverriddenProperty_Model _model) : base(_model) 
		{

		}

		public GMOverriddenProperty_Controller Clone() {

			return (GMOverriddenProperty_Controller)base.Clone();

		}

		public Type parentType { get { return typeof(ControllerBase); } }
		/// <summary>
		/// Returns this object itself, while parentType names its base class.
		/// </summary>
		public ControllerBase parent { get { return this; } }

		[Inspectable("propertyView", "Inspector_Tooltip_propertyView", 1227, IsLocalised = false)]
		public GMObjectProperty_View propertyView
		{
		    get { return objectModel.propertyView; }
		    set { if(!objectModel.locked){ objectModel.propertyView = value; } }
		}

		[Inspectable("propertyId", "Inspector_Tooltip_propertyId", 1237, IsLocalised = false)]
		public Guid propertyId
		{
		    get { return objectModel.propertyId; }
		    set { if(!objectModel.locked){ objectModel.propertyId = value; } }
		}

		[Inspectable("objectId", "Inspector_Tooltip_objectId", 1247, IsLocalised = false)]
		public Guid objectId
		{
		    get { return objectModel.objectId; }
		    set { if(!objectModel.locked){ objectModel.objectId = value; } }
		}

		[Inspectable("varName", "Inspector_Tooltip_varName", 1257, IsLocalised = false)]
		public string varName
		{
		    // Read-only here, because this class offers no setter for it.
		    get { return objectModel.varName; }
		}

		[Inspectable("varTypeLabel", "Inspector_Tooltip_varTypeLabel", 1266, IsLocalised = false)]
		public string varTypeLabel
		{
		    get { return objectModel.varTypeLabel; }
		}

		[Inspectable("value", "Inspector_Tooltip_value", 1275, IsLocalised = false)]
		public string value
		{
		    get { return objectModel.value; }
		    set { if(!objectModel.locked){ objectModel.value = value; } }
		}

	} // GMOverriddenProperty_Controller

#endregion

} // SolbeTec.MVCFormat
