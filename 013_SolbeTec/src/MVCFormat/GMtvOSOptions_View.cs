/*
 * Gives read-only access to the same tvOS settings the controller edits, with each getter passing
 * straight through to the GMtvOSOptions_Model found in m_pObject. There are no setters, so there
 * is no locked check here, and reads work whether or not the model is locked.
 */
using System;
using SolbeTec.Inspector;

namespace SolbeTec.MVCFormat
{
public class GMtvOSOptions_View : GMOptionsBase_View
{
	/// <summary>
	/// An "as" cast: if m_pObject holds another model type this is null, and every getter below
	/// throws NullReferenceException.
	/// </summary>
	GMtvOSOptions_Model objectModel
	{
		get { return (m_pObject as GMtvOSOptions_Model); }
	}
	
	internal override Type ModelType
	{
		get { return typeof(GMtvOSOptions_Model);}
	}
	
	/// <summary>
	/// Both parentType and parent expose this object typed as the base view.
	/// </summary>
	public System.Type parentType
	{
		get{return typeof(GMOptionsBase_View);}
	}
	
	public GMOptionsBase_View parent
	{
		get{return this;}
	}

	/// <summary>
	/// These getters mirror the controller's options one for one, without the inspector and Prefs
	/// attributes.
	/// </summary>
	public string option_tvos_display_name
	{
		get { return objectModel.option_tvos_display_name; }
	}

	public string option_tvos_bundle_name
	{
		get { return objectModel.option_tvos_bundle_name; }
	}

	public SolbeTec.Core.Utils.BuildVersion option_tvos_version
	{
		get { return objectModel.option_tvos_version; }
	}

	public string option_tvos_output_dir
	{
		get { return objectModel.option_tvos_output_dir; }
	}

	public string option_tvos_team_id
	{
		get { return objectModel.option_tvos_team_id; }
	}

	public string option_tvos_icon_400
	{
		get { return objectModel.option_tvos_icon_400; }
	}

	public string option_tvos_icon_400_2x
	{
		get { return objectModel.option_tvos_icon_400_2x; }
	}

	public string option_tvos_icon_1280
	{
		get { return objectModel.option_tvos_icon_1280; }
	}

	public string option_tvos_topshelf
	{
		get { return objectModel.option_tvos_topshelf; }
	}

	public string option_tvos_topshelf_2x
	{
		get { return objectModel.option_tvos_topshelf_2x; }
	}

	public string option_tvos_topshelf_wide
	{
		get { return objectModel.option_tvos_topshelf_wide; }
	}

	public string option_tvos_topshelf_wide_2x
	{
		get { return objectModel.option_tvos_topshelf_wide_2x; }
	}

	public string option_tvos_splashscreen
	{
		get { return objectModel.option_tvos_splashscreen; }
	}

	public string option_tvos_splashscreen_2x
	{
		get { return objectModel.option_tvos_splashscreen_2x; }
	}

	public int option_tvos_splash_time
	{
		get { return objectModel.option_tvos_splash_time; }
	}

	public bool option_tvos_interpolate_pixels
	{
		get { return objectModel.option_tvos_interpolate_pixels; }
	}

	public int option_tvos_scale
	{
		get { return objectModel.option_tvos_scale; }
	}

	public string option_tvos_texture_page
	{
		get { return objectModel.option_tvos_texture_page; }
	}

	public bool option_tvos_display_cursor
	{
		get { return objectModel.option_tvos_display_cursor; }
	}

	public GMtvOSOptions_View(GMtvOSOptions_Model _model) : base(_model) { }
	
	/// <summary>
	/// Hides the base Clone to return the view type; the cast throws InvalidCastException if
	/// base.Clone returns another type.
	/// </summary>
	new public GMtvOSOptions_View Clone()
	{
		return (GMtvOSOptions_View)base.Clone();
	}
}

}
