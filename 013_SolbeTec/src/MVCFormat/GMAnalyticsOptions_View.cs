/*
 * Gives a read-only face to a GMAnalyticsOptions_Model. Each of the eight getters forwards to the
 * model's property, so config overrides apply here too. There are no setters, so changes go
 * through the controller or the model.
 */
using System;
using SolbeTec.MVC;

namespace SolbeTec.MVCFormat
{
	public class GMAnalyticsOptions_View : GMOptionsBase_View
	{
		#region Properties
		/// <summary>
		/// Looked up from the inherited m_pObject on every call. A different model type yields
		/// null, and the getters would then throw.
		/// </summary>
		private GMAnalyticsOptions_Model objectModel
		{
			get { return m_pObject as GMAnalyticsOptions_Model; }
		}

		/// <summary>
		/// Binds this view to the model class, matching the controller's ModelType.
		/// </summary>
		internal override Type ModelType
		{
			get
			{
				return typeof(GMAnalyticsOptions_Model);
			}
		}

		public Type parentType
		{
			get
			{
				return typeof(GMOptionsBase_View);
			}
		}

		/// <summary>
		/// Returns this same instance, typed as the base view.
		/// </summary>
		public GMOptionsBase_View parent
		{
			get
			{
				return this;
			}
		}

		public bool option_android_google_analytics_enable
		{
			get
			{
				return objectModel.option_android_google_analytics_enable;
			}
		}
		public bool option_ios_google_analytics_enable
		{
			get
			{
				return objectModel.option_ios_google_analytics_enable;
			}
		}
		public bool option_html5_google_analytics_enable
		{
			get
			{
				return objectModel.option_html5_google_analytics_enable;
			}
		}
		public bool option_html5_flurry_enable
		{
			get
			{
				return objectModel.option_html5_flurry_enable;
			}
		}
		/// <summary>
		/// Returns whatever the model yields, including an empty string or null, without any
		/// substitution.
		/// </summary>
		public string option_html5_flurry_id
		{
			get
			{
				return objectModel.option_html5_flurry_id;
			}
		}
		public string option_android_google_tracking_id
		{
			get
			{
				return objectModel.option_android_google_tracking_id;
			}
		}
		public string option_ios_google_tracking_id
		{
			get
			{
				return objectModel.option_ios_google_tracking_id;
			}
		}
		public string option_html5_google_tracking_id
		{
			get
			{
				return objectModel.option_html5_google_tracking_id;
			}
		}
		#endregion

		/// <summary>
		/// The model is stored by the base constructor and read back through objectModel.
		/// </summary>
		public GMAnalyticsOptions_View(GMAnalyticsOptions_Model _model) : base(_model)
		{
		}

		#region Clone function
		/// <summary>
		/// Narrows the base clone to this view type.
		/// </summary>
		public GMAnalyticsOptions_View Clone()
		{
			return (GMAnalyticsOptions_View)base.Clone();
		}

		#endregion
	}
}
