/*
 * Gives read-only access to the same GMMainOptions_Model values that the controller edits. Every
 * property is a getter that reads the model on each call, so it always reflects the current model
 * state and cannot change it. The two sub-option properties return the child models' views, or
 * null when the model holds no such child.
 */
namespace SolbeTec.MVCFormat
{
    using System;
    using System.Net.Http;
    using System.Text.Json;
    using System.Threading.Channels;
    using SolbeTec.Core.Utils;
    using System.ComponentModel.DataAnnotations;
    using SolbeTec.MVC;
    using SolbeTec.Inspector;
    using SolbeTec.Core.Utils.Preferences;
    using System.Xml.Serialization;
    using SolbeTec.Resources;

 /// <summary>
 /// View class for GMMainOptions controller.
 /// </summary>
    public class GMMainOptions_View : GMOptionsBase_View
    {
        /// <summary>
        /// Same cast as in the controller. It yields null if m_pObject is some other model, after
        /// which every getter here throws.
        /// </summary>
        private GMMainOptions_Model objectModel
        {
            get
            {
                return m_pObject as GMMainOptions_Model;
            }
        }
        /// <summary>
        /// Identifies GMMainOptions_Model as the model this view reads.
        /// </summary>
        internal override System.Type ModelType
        {
            get
            {
                return typeof(GMMainOptions_Model);
            }
        }
        #region Properties
        
        /// <summary>
        /// Type to access the parent class
        /// </summary>
        public System.Type parentType
        {
            // The base view type, independent of this object's runtime type.
            get { return typeof(GMOptionsBase_View); }
        }
        
        public GMOptionsBase_View parent
        {
            // This same instance typed as the base view; no separate object exists.
            get { return this; }
        }
        #endregion
        
        /// <summary>
        /// The getters below mirror the controller's sixteen properties one for one. They carry no
        /// Inspectable or Prefs attributes and have no setters.
        /// </summary>
        public bool option_dndproject
        {
            get
            {
                return objectModel.option_dndproject;
            }
        }
        
        public string option_gameguid
        {
            get
            {
                return objectModel.option_gameguid;
            }
        }
        
        public string option_gameid
        {
            get
            {
                return objectModel.option_gameid;
            }
        }
        
        public int option_game_speed
        {
            get
            {
                return objectModel.option_game_speed;
            }
        }
        
        public bool option_mips_for_3d_textures
        {
            get
            {
                return objectModel.option_mips_for_3d_textures;
            }
        }
        
        public SolbeTec.Core.Utils.Colour option_draw_colour
        {
            get
            {
                return objectModel.option_draw_colour;
            }
        }
        
        public SolbeTec.Core.Utils.Colour option_window_colour
        {
            get
            {
                return objectModel.option_window_colour;
            }
        }
        
        public string option_steam_app_id
        {
            get
            {
                return objectModel.option_steam_app_id;
            }
        }
        
        public bool option_sci_usesci
        {
            get
            {
                return objectModel.option_sci_usesci;
            }
        }
        
        public string option_author
        {
            get
            {
                return objectModel.option_author;
            }
        }
        
        public string option_lastchanged
        {
            get
            {
                return objectModel.option_lastchanged;
            }
        }
        
        public string addon_amazon_apis
        {
            get
            {
                return objectModel.addon_amazon_apis;
            }
        }
        
        public string addon_google_play_services
        {
            get
            {
                return objectModel.addon_google_play_services;
            }
        }
        
        public GMGraphicsOptions_View graphics_options
        {
            get
            {
                // A model without graphics options yields null here instead of throwing on .view.
                if (objectModel.graphics_options == null)
                {
                    return null;
                }
                // Returns the child model's view rather than its controller.
                return objectModel.graphics_options.view;
            }
        }
        
        public GMAudioOptions_View audio_options
        {
            get
            {
                // Same null guard as graphics_options, applied to the audio child.
                if (objectModel.audio_options == null)
                {
                    return null;
                }
                return objectModel.audio_options.view;
            }
        }
        
        public bool option_spine_licence
        {
            get
            {
                return objectModel.option_spine_licence;
            }
        }
        
        /// <summary>
        /// Passes the model to the base view constructor; no state is kept here.
        /// </summary>
        public GMMainOptions_View(GMMainOptions_Model _model)
            : base(_model)
        {
        }
        
        #region Clone
        /// <summary>
        /// Typed Clone hiding the base one. The cast throws if the base returns anything but a
        /// GMMainOptions_View.
        /// </summary>
        public new GMMainOptions_View Clone()
        {
            return (GMMainOptions_View)base.Clone();
        }
        #endregion
    }
}
