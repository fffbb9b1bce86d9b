/*
 * Exposes the eight analytics settings of one GMAnalyticsOptions_Model to the Inspectable
 * attribute system, with each property reading straight through to the model. A write is passed on
 * only while the model's locked flag is false. A write made while locked is dropped silently, with
 * no exception and no event. The model is fetched from the inherited m_pObject on every access,
 * and the view is taken from that same model. Because of this the controller holds no option state
 * of its own.
 */
using System;

using SolbeTec.MVC;
using SolbeTec.Inspector;

namespace SolbeTec.MVCFormat
{
	// controller for a settings data structure
	[Inspectable("GMAnalyticsOptions", null, 394, IsLocalised = false)]
	public class GMAnalyticsOptions_Controller : GMOptionsBase_Controller
	{
		#region Properties
		/// <summary>
		/// Cast with 'as', so a wrapped object of any other type yields null. Every option property
		/// would then throw NullReferenceException on access.
		/// </summary>
		private GMAnalyticsOptions_Model objectModel
		{
			get { return m_pObject as GMAnalyticsOptions_Model; }
		}

		/// <summary>
		/// Tells the base controller which model class this controller is bound to.
		/// </summary>
		internal override Type ModelType
		{
			get
			{
				return typeof(GMAnalyticsOptions_Model);
			}
		}

		/// <summary>
		/// Resolved through the model's own view property, which creates the view on first use.
		/// </summary>
		public GMAnalyticsOptions_View view
		{
			get { return m_pObject.view as GMAnalyticsOptions_View; }
		}

		/// <summary>
		/// Reports the base controller class as the parent type.
		/// </summary>
		public Type parentType
		{
			get
			{
				return typeof(GMOptionsBase_Controller);
			}
		}

		/// <summary>
		/// The parent is this same instance, viewed as the base controller.
		/// </summary>
		public GMOptionsBase_Controller parent
		{
			get
			{
				return this;
			}
		}

		#region Inspectable Properties

		/// <summary>
		/// The lock check here comes before the model setter's own lock, deleted and equality
		/// checks. A change therefore reaches the model only if it passes both layers.
		/// </summary>
		[Inspectable("option_android_google_analytics_enable", "Inspector_Tooltip_option_android_google_analytics_enable", 423, IsLocalised = false)]
		public bool option_android_google_analytics_enable
		{
			get { return objectModel.option_android_google_analytics_enable; }
			set {
				if(objectModel.locked == false)
				{
					objectModel.option_android_google_analytics_enable = value;
				}
			}
		}

		[Inspectable("option_ios_google_analytics_enable", "Inspector_Tooltip_option_ios_google_analytics_enable", 433, IsLocalised = false)]
		public bool option_ios_google_analytics_enable
		{
			get { return objectModel.option_ios_google_analytics_enable; }
			set {
				if(objectModel.locked == false)
				{
					objectModel.option_ios_google_analytics_enable = value;
				}
			}
		}

		[Inspectable("option_html5_google_analytics_enable", "Inspector_Tooltip_option_html5_google_analytics_enable", 443, IsLocalised = false)]
		public bool option_html5_google_analytics_enable
		{
			get { return objectModel.option_html5_google_analytics_enable; }
			set {
				if(objectModel.locked == false)
				{
					objectModel.option_html5_google_analytics_enable = value;
				}
			}
		}

		[Inspectable("option_html5_flurry_enable", "Inspector_Tooltip_option_html5_flurry_enable", 453, IsLocalised = false)]
		public bool option_html5_flurry_enable
		{
			get { return objectModel.option_html5_flurry_enable; }
			set {
				if(objectModel.locked == false)
				{
					objectModel.option_html5_flurry_enable = value;
				}
			}
		}

		/// <summary>
		/// String options pass null and empty values through unchanged. Any validation is left to
		/// the model.
		/// </summary>
		[Inspectable("option_html5_flurry_id", "Inspector_Tooltip_option_html5_flurry_id", 463, IsLocalised = false)]
		public string option_html5_flurry_id
		{
			get { return objectModel.option_html5_flurry_id; }
			set {
				if(objectModel.locked == false)
				{
					objectModel.option_html5_flurry_id = value;
				}
			}
		}

		[Inspectable("option_android_google_tracking_id", "Inspector_Tooltip_option_android_google_tracking_id", 473, IsLocalised = false)]
		public string option_android_google_tracking_id
		{
			get { return objectModel.option_android_google_tracking_id; }
			set {
				if(objectModel.locked == false)
				{
					objectModel.option_android_google_tracking_id = value;
				}
			}
		}

		[Inspectable("option_ios_google_tracking_id", "Inspector_Tooltip_option_ios_google_tracking_id", 483, IsLocalised = false)]
		public string option_ios_google_tracking_id
		{
			get { return objectModel.option_ios_google_tracking_id; }
			set {
				if(objectModel.locked == false)
				{
					objectModel.option_ios_google_tracking_id = value;
				}
			}
		}

		[Inspectable("option_html5_google_tracking_id", "Inspector_Tooltip_option_html5_google_tracking_id", 493, IsLocalised = false)]
		public string option_html5_google_tracking_id
		{
			get { return objectModel.option_html5_google_tracking_id; }
			set {
				if(objectModel.locked == false)
				{
					objectModel.option_html5_google_tracking_id = value;
				}
			}
		}

		#endregion

		#endregion

		/// <summary>
		/// The model is handed to the base constructor, which stores it as m_pObject for the
		/// properties above.
		/// </summary>
		public GMAnalyticsOptions_Controller(GMAnalyticsOptions_Model _model) : base(_model)
		{
		}

		#region Clone function
		/// <summary>
		/// Narrows the base clone to this type. A clone of any other runtime type would throw
		/// InvalidCastException.
		/// </summary>
		public GMAnalyticsOptions_Controller Clone()
		{
			return (GMAnalyticsOptions_Controller)base.Clone();
		}

		#endregion
	}
}
