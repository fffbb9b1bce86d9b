/*
 * Gives a Windows options model a controller and a view that both reach it through the inherited
 * m_pObject field. The controller casts that field to the model type, and casts the view held on
 * that object to the Windows view type. The view exposes each stored Windows setting as a
 * read-only property that reads from the model on every access, so nothing is cached and model
 * changes show at once. Both classes report the same model type and return typed copies from
 * Clone.
 */
using System;
using System.Collections.Concurrent;
using System.ComponentModel.Design;
using System.Reflection.Metadata;
using SolbeTec.MVCFormat;
using SolbeTec.Core.Utils;
using SolbeTec.Inspector;
using SolbeTec.Resources;
using SolbeTec.Core;
using System.Security.Principal;
using System.Reflection.Metadata.Ecma335;

namespace SolbeTec.MVCFormat
{
    [Inspectable("GMWindowsOptions", null, 978, IsLocalised = false)]
    public class GMWindowsOptions_Controller : GMOptionsBase_Controller
    {
        #region Model Accessor

        /// <summary>
        /// The as cast yields null rather than throwing when m_pObject holds another type, so any
        /// use of this accessor would then fail with a NullReferenceException.
        /// </summary>
        GMWindowsOptions_Model objectModel => m_pObject as GMWindowsOptions_Model; 

        #endregion

        #region Overloads

        /// <summary>
        /// Reports the model type this controller is built for; it matches the view's ModelType, so
        /// both sides agree on one model.
        /// </summary>
        internal override Type ModelType
        {
            get
            {
                return typeof(GMWindowsOptions_Model);
            }
        }

        #endregion

        #region View

        /// <summary>
        /// Null when the object's view is not a GMWindowsOptions_View, since the as cast does not
        /// throw.
        /// </summary>
        public GMWindowsOptions_View view => m_pObject.view as GMWindowsOptions_View;

        #endregion

        #region Parent

        public Type parentType => typeof(GMOptionsBase_Controller);

        /// <summary>
        /// Returns this same instance typed as the base controller, not a separate parent object.
        /// </summary>
        public GMOptionsBase_Controller parent => this;

        #endregion

        #region Constructors

        public GMWindowsOptions_Controller(GMWindowsOptions_Model _model) : base(_model)
        {

        }

        /// <summary>
        /// Hides rather than overrides the base Clone, so only calls made through this type get the
        /// typed result; the cast throws InvalidCastException if the base copy is of another type.
        /// </summary>
        public new GMWindowsOptions_Controller Clone()
        {
            return (GMWindowsOptions_Controller)base.Clone();
        }

        #endregion
    }

    public class GMWindowsOptions_View : GMOptionsBase_View
    {
        #region Model Accessor

        GMWindowsOptions_Model objectModel => m_pObject as GMWindowsOptions_Model;

        #endregion

        #region Overloads

        internal override Type ModelType
        {
            get
            {
                return typeof(GMWindowsOptions_Model);
            }
        }

        #endregion

        #region Parent

        public Type parentType => typeof(GMOptionsBase_View);

        /// <summary>
        /// As in the controller, the parent is this instance seen through its base type.
        /// </summary>
        public GMOptionsBase_View parent => this;

        #endregion

        /// <summary>
        /// Each property below reads the model afresh on every access, so values are never stale,
        /// but all of them throw if objectModel is null.
        /// </summary>
        public string option_windows_display_name => objectModel.option_windows_display_name;
        public string option_windows_executable_name => objectModel.option_windows_executable_name;
        public BuildVersion option_windows_version => objectModel.option_windows_version;
        public string option_windows_company_info => objectModel.option_windows_company_info;
        public string option_windows_product_info => objectModel.option_windows_product_info;
        public string option_windows_copyright_info => objectModel.option_windows_copyright_info;
        public string option_windows_description_info => objectModel.option_windows_description_info;
        public bool option_windows_display_cursor => objectModel.option_windows_display_cursor;
        public string option_windows_icon => objectModel.option_windows_icon;
        /// <summary>
        /// Integer settings such as this are passed through as stored, with no range check here.
        /// </summary>
        public int option_windows_save_location => objectModel.option_windows_save_location;
        public string option_windows_splash_screen => objectModel.option_windows_splash_screen;
        public bool option_windows_use_splash => objectModel.option_windows_use_splash;
        public bool option_windows_start_fullscreen => objectModel.option_windows_start_fullscreen;
        public bool option_windows_allow_fullscreen_switching => objectModel.option_windows_allow_fullscreen_switching;
        public bool option_windows_interpolate_pixels => objectModel.option_windows_interpolate_pixels;
        public bool option_windows_vsync => objectModel.option_windows_vsync;
        public bool option_windows_resize_window => objectModel.option_windows_resize_window;
        public bool option_windows_borderless => objectModel.option_windows_borderless;
        public int option_windows_scale => objectModel.option_windows_scale;
        public bool option_windows_copy_exe_to_dest => objectModel.option_windows_copy_exe_to_dest;
        public int option_windows_sleep_margin => objectModel.option_windows_sleep_margin;
        public string option_windows_texture_page => objectModel.option_windows_texture_page;
        public string option_windows_installer_finished => objectModel.option_windows_installer_finished;
        public string option_windows_installer_header => objectModel.option_windows_installer_header;
        public string option_windows_license => objectModel.option_windows_license;
        public string option_windows_nsis_file => objectModel.option_windows_nsis_file;

        public bool option_windows_enable_steam => objectModel.option_windows_enable_steam;
        public bool option_windows_steam_use_alternative_launcher => objectModel.option_windows_steam_use_alternative_launcher;

        public bool option_windows_disable_sandbox => objectModel.option_windows_disable_sandbox;

        #region Constructors

        public GMWindowsOptions_View(GMWindowsOptions_Model _model) : base(_model)
        {

        }

        /// <summary>
        /// Same hiding and cast rule as the controller's Clone.
        /// </summary>
        public new GMWindowsOptions_View Clone()
        {
            return (GMWindowsOptions_View)base.Clone();
        }

        #endregion
    }
}
