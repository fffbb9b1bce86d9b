/*
 * Offers read-only access to an HTML5 options model. Each property getter reads the member of the
 * same name on the model held in m_pObject, and none has a setter, so this type gives no way to
 * change a value. objectModel is worked out again with an as-cast on every access, so each getter
 * returns the model's current value rather than a copy taken earlier. If m_pObject is not a
 * GMHtml5Options_Model, every getter throws a NullReferenceException.
 */
namespace SolbeTec.MVCFormat;
using System;

using SolbeTec.Inspector;
using SolbeTec.Core.Utils.Preferences;
using SolbeTec.Core.Utils;

public class GMHtml5Options_View : GMOptionsBase_View {

    /// <summary>
    /// The as-cast gives null instead of throwing when the held object is of another type, so the
    /// failure shows up later in whichever getter runs first; nothing is cached.
    /// </summary>
    private GMHtml5Options_Model objectModel => m_pObject as GMHtml5Options_Model;
    internal override Type ModelType => typeof(GMHtml5Options_Model);

    /// <summary>
    /// parentType and parent point back to this same instance, typed as the base view; parent is
    /// not a separate object and reading it creates nothing.
    /// </summary>
    public Type parentType => typeof(GMOptionsBase_View);
    public GMOptionsBase_View parent => this;




    public string option_html5_browser_title { get => objectModel.option_html5_browser_title; }

    public BuildVersion option_html5_version { get => objectModel.option_html5_version; }

    public string option_html5_foldername { get => objectModel.option_html5_foldername; }

    public string option_html5_outputname { get => objectModel.option_html5_outputname; }

    public string option_html5_splash_png { get => objectModel.option_html5_splash_png; }

    public bool option_html5_usesplash { get => objectModel.option_html5_usesplash; }

    public bool option_html5_outputdebugtoconsole { get => objectModel.option_html5_outputdebugtoconsole; }

    public bool option_html5_display_cursor { get => objectModel.option_html5_display_cursor; }

    public bool option_html5_localrunalert { get => objectModel.option_html5_localrunalert; }

    public string option_html5_index { get => objectModel.option_html5_index; }

    public string option_html5_loadingbar { get => objectModel.option_html5_loadingbar; }

    public string option_html5_jsprepend { get => objectModel.option_html5_jsprepend; }



    public string option_html5_icon { get => objectModel.option_html5_icon; }

    /* Global Graphics Options */
    public bool option_html5_allow_fullscreen { get => objectModel.option_html5_allow_fullscreen; }

    public bool option_html5_interpolate_pixels { get => objectModel.option_html5_interpolate_pixels; }

    public bool option_html5_centregame { get => objectModel.option_html5_centregame; }

    public bool option_html5_usebuiltinparticles { get => objectModel.option_html5_usebuiltinparticles; }

    public bool option_html5_usebuiltinfont { get => objectModel.option_html5_usebuiltinfont; }

    /// <summary>
    /// Kept as a plain int rather than an enum; the matching controller entry offers three radio
    /// choices, but no range check is made on this path.
    /// </summary>
    public int option_html5_webgl { get => objectModel.option_html5_webgl; }

    /// <summary>
    /// Also a plain int, with two radio choices on the controller side, and likewise passed through
    /// without any check.
    /// </summary>
    public int option_html5_scale { get => objectModel.option_html5_scale; }

    public string option_html5_texture_page { get => objectModel.option_html5_texture_page; }

    public bool option_html5_use_facebook { get => objectModel.option_html5_use_facebook; }

    public string option_html5_facebook_id { get => objectModel.option_html5_facebook_id; }

    public string option_html5_facebook_app_display_name { get => objectModel.option_html5_facebook_app_display_name; }

    public bool option_html5_flurry_enable { get => objectModel.option_html5_flurry_enable; }

    public string option_html5_flurry_id { get => objectModel.option_html5_flurry_id; }

    public bool option_html5_google_analytics_enable { get => objectModel.option_html5_google_analytics_enable; }

    public string option_html5_google_tracking_id { get => objectModel.option_html5_google_tracking_id; }

    public GMHtml5Options_View(GMHtml5Options_Model _model) : base(_model) { }
    /// <summary>
    /// new hides the base Clone rather than overriding it. A call made through a GMOptionsBase_View
    /// reference runs the base method and gets the base type back, and the cast here throws
    /// InvalidCastException if the base returns any other type.
    /// </summary>
    public new GMHtml5Options_View Clone() => (GMHtml5Options_View)base.Clone();
}
