/*
 * Gives read-only access to the same Linux options the controller edits, with each property
 * passing the model's value straight through. No property checks the locked flag, because none of
 * them writes. The model is cast from m_pObject with `as`, so a model of another type makes every
 * property throw on access.
 */
using System;
using SolbeTec.Core;
using SolbeTec;

namespace SolbeTec.MVCFormat
{
	public class GMLinuxOptions_View : GMOptionsBase_View
	{
		/// <summary>
		/// Same narrowing as the controller's objectModel: null when m_pObject holds another model
		/// type.
		/// </summary>
		private GMLinuxOptions_Model objectModel => m_pObject as GMLinuxOptions_Model;

		internal override Type ModelType => typeof(GMLinuxOptions_Model);

		public new Type parentType => typeof(GMOptionsBase_View);

		/// <summary>
		/// Returns this instance typed as the base view, not a separate parent object.
		/// </summary>
		public new GMOptionsBase_View parent => this;

		public string option_linux_display_name => this.objectModel.option_linux_display_name;

		public global::SolbeTec.Core.Utils.BuildVersion option_linux_version => this.objectModel.option_linux_version;

		public string option_linux_maintainer_email => this.objectModel.option_linux_maintainer_email;

		public string option_linux_homepage => this.objectModel.option_linux_homepage;

		public string option_linux_short_desc => this.objectModel.option_linux_short_desc;

		public string option_linux_long_desc => this.objectModel.option_linux_long_desc;

		public string option_linux_splash_screen => this.objectModel.option_linux_splash_screen;

		public bool option_linux_display_splash => this.objectModel.option_linux_display_splash;

		public string option_linux_icon => this.objectModel.option_linux_icon;

		public bool option_linux_start_fullscreen => this.objectModel.option_linux_start_fullscreen;

		public bool option_linux_allow_fullscreen => this.objectModel.option_linux_allow_fullscreen;

		public bool option_linux_interpolate_pixels => this.objectModel.option_linux_interpolate_pixels;

		public bool option_linux_display_cursor => this.objectModel.option_linux_display_cursor;

		public bool option_linux_sync => this.objectModel.option_linux_sync;

		public bool option_linux_resize_window => this.objectModel.option_linux_resize_window;

		public int option_linux_scale => this.objectModel.option_linux_scale;

		public string option_linux_texture_page => this.objectModel.option_linux_texture_page;

		public bool option_linux_enable_steam => this.objectModel.option_linux_enable_steam;

		public bool option_linux_disable_sandbox => this.objectModel.option_linux_disable_sandbox;

		public GMLinuxOptions_View(GMLinuxOptions_Model _model)
			: base(_model)
		{

		}

		/// <summary>
		/// Hidden with new, like the controller's Clone. The cast throws InvalidCastException if
		/// the base Clone returns another type.
		/// </summary>
		public new GMLinuxOptions_View Clone()
		{
			return (GMLinuxOptions_View)base.Clone();
		}
	}
}
