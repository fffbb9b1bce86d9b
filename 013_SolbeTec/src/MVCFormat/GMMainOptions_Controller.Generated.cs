/*
 * Exposes the main game options held by a GMMainOptions_Model as editable properties for the
 * inspector and the preference system. Each scalar property reads straight from the model. Each
 * one writes to the model only while the model's locked flag is false, so a write to a locked
 * model is dropped without any error. The two sub-option properties translate between the model's
 * child models and their controllers, resolving an assigned controller back to its model by id
 * through the ModelManager. Attributes on each property supply inspector names, tooltip keys and
 * preference paths, and the class itself performs no range or format checks.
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
    /// Controller over a GMMainOptions_Model that builds on GMOptionsBase_Controller; m_pObject is
    /// the model this instance wraps, and every property below goes through it.
    /// </summary>
    [Inspectable("GMMainOptions", (string)null, 774, IsLocalised = false)]
    public class GMMainOptions_Controller : GMOptionsBase_Controller
    {
        /// <summary>
        /// Typed access to m_pObject. The as-cast yields null for any other model type, and every
        /// property below would then throw NullReferenceException.
        /// </summary>
        private GMMainOptions_Model objectModel
        {
            get
            {
                return m_pObject as GMMainOptions_Model;
            }
        }
        /// <summary>
        /// Overrides the base member to report GMMainOptions_Model as the model type this
        /// controller pairs with.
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
        /// View access for this class.
        /// </summary>
        public GMMainOptions_View view
        {
            get
            {
                // Fetched through the model on every access rather than cached here. The as-cast
                // gives null if the model's view is some other type.
                return m_pObject.view as GMMainOptions_View;
            }
        }
        
        /// <summary>
        /// Type to access the parent class
        /// </summary>
        public System.Type parentType
        {
            // Always the base controller type, whatever the runtime type of this instance.
            get { return typeof(GMOptionsBase_Controller); }
        }
        
        public GMOptionsBase_Controller parent
        {
            // Returns this same object typed as the base controller, giving base-class access
            // without a cast; there is no separate parent instance.
            get { return this; }
        }
        /// <summary>
        /// The inspector name, the tooltip key (Inspector_Tooltip_ followed by the name) and the
        /// preference path come from these attributes; the same pattern repeats for every option
        /// below.
        /// </summary>
        [SolbeTec.Inspector.Inspectable("option_dndproject", "Inspector_Tooltip_option_dndproject", 803, IsLocalised = false)]
        [Prefs("game.Main Options.General.option_dndproject", -9001, "Use DnD™ as default code choice", "ggs_isdnd", ePrefType.boolean)]
        public bool option_dndproject
        {
            get
            {
                return objectModel.option_dndproject;
            }
            set
            {
                // The lock check is the only guard. While objectModel.locked is true the
                // assignment is discarded silently, and the caller gets no sign that the value did
                // not change.
                if (!objectModel.locked)
                {
                    objectModel.option_dndproject = value;
                }
            }
        }
        /// <summary>
        /// Held as a plain string. The setter does not parse or check it as a GUID, so any text
        /// passes through to the model while it is unlocked.
        /// </summary>
        [SolbeTec.Inspector.Inspectable("option_gameguid", "Inspector_Tooltip_option_gameguid", 814, IsLocalised = false)]
        [Prefs("game.Main Options.General.game_guid", 2147483647, "Game GUID", "ggs_game_guid", ePrefType.guid_gadget)]
        public string option_gameguid
        {
            get
            {
                return objectModel.option_gameguid;
            }
            set
            {
                if (!objectModel.locked)
                {
                    objectModel.option_gameguid = value;
                }
            }
        }
        [SolbeTec.Inspector.Inspectable("option_gameid", "Inspector_Tooltip_option_gameid", 825, IsLocalised = false)]
        [Prefs("game.Main Options.General.game_id", 2147483647, "Game ID", "ggs_game_guid", ePrefType.text_string)]
        public string option_gameid
        {
            get
            {
                return objectModel.option_gameid;
            }
            set
            {
                if (!objectModel.locked)
                {
                    objectModel.option_gameid = value;
                }
            }
        }
        /// <summary>
        /// The numbers 1 and 99999 passed to Prefs are the only bounds given for this value. The
        /// setter below applies none, so 0 or a negative speed is written to the model when it is
        /// unlocked.
        /// </summary>
        [SolbeTec.Inspector.Inspectable("option_game_speed", "Inspector_Tooltip_option_game_speed", 836, IsLocalised = false)]
        [Prefs("game.Main Options.General.game_speed", -1000, "Game frames per second", "ggs_game_speed", ePrefType.text_int, 1, 99999)]
        public int option_game_speed
        {
            get
            {
                return objectModel.option_game_speed;
            }
            set
            {
                if (!objectModel.locked)
                {
                    objectModel.option_game_speed = value;
                }
            }
        }
        [SolbeTec.Inspector.Inspectable("option_mips_for_3d_textures", "Inspector_Tooltip_option_mips_for_3d_textures", 847, IsLocalised = false)]
        [Prefs("game.Main Options.General.mips_for_3d_textures", 2147483647, "Enable mipmaps for seperate texture pages", "ggs_mips_for_3d_textures", ePrefType.boolean)]
        public bool option_mips_for_3d_textures
        {
            get
            {
                return objectModel.option_mips_for_3d_textures;
            }
            set
            {
                if (!objectModel.locked)
                {
                    objectModel.option_mips_for_3d_textures = value;
                }
            }
        }
        [SolbeTec.Inspector.Inspectable("option_draw_colour", "Inspector_Tooltip_option_draw_colour", 858, IsLocalised = false)]
        [Prefs("game.Main Options.General.draw_colour", -999, "Default draw colour", "ggs_draw_colour", ePrefType.colour)]
        public SolbeTec.Core.Utils.Colour option_draw_colour
        {
            get
            {
                return objectModel.option_draw_colour;
            }
            set
            {
                if (!objectModel.locked)
                {
                    objectModel.option_draw_colour = value;
                }
            }
        }
        [SolbeTec.Inspector.Inspectable("option_window_colour", "Inspector_Tooltip_option_window_colour", 869, IsLocalised = false)]
        [Prefs("game.Main Options.General.window_colour", -999, "Window draw colour", "ggs_window_colour", ePrefType.colour)]
        public SolbeTec.Core.Utils.Colour option_window_colour
        {
            get
            {
                return objectModel.option_window_colour;
            }
            set
            {
                if (!objectModel.locked)
                {
                    objectModel.option_window_colour = value;
                }
            }
        }
        [SolbeTec.Inspector.Inspectable("option_steam_app_id", "Inspector_Tooltip_option_steam_app_id", 880, IsLocalised = false)]
        [Prefs("game.Main Options.General.app_id", 2147483647, "Steam App Id", "ggs_steam_id", ePrefType.steam_id)]
        public string option_steam_app_id
        {
            get
            {
                return objectModel.option_steam_app_id;
            }
            set
            {
                if (!objectModel.locked)
                {
                    objectModel.option_steam_app_id = value;
                }
            }
        }
        [SolbeTec.Inspector.Inspectable("option_sci_usesci", "Inspector_Tooltip_option_sci_usesci", 891, IsLocalised = false)]
        [Prefs("game.Main Options.General.enable", 2147483647, "Enable Source Control", "ggs_enable_source_control", ePrefType.boolean)]
        public bool option_sci_usesci
        {
            get
            {
                return objectModel.option_sci_usesci;
            }
            set
            {
                if (!objectModel.locked)
                {
                    objectModel.option_sci_usesci = value;
                }
            }
        }
        [SolbeTec.Inspector.Inspectable("option_author", "Inspector_Tooltip_option_author", 902, IsLocalised = false)]
        [Prefs("game.Main Options.General.author", 2147483647, "Author", "ggs_author", ePrefType.text_string)]
        public string option_author
        {
            get
            {
                return objectModel.option_author;
            }
            set
            {
                if (!objectModel.locked)
                {
                    objectModel.option_author = value;
                }
            }
        }
        /// <summary>
        /// Writable like the other options. Nothing in this class updates it when other options
        /// change.
        /// </summary>
        [SolbeTec.Inspector.Inspectable("option_lastchanged", "Inspector_Tooltip_option_lastchanged", 913, IsLocalised = false)]
        [Prefs("game.Main Options.General.last_changed", 2147483647, "Last Changed", "ggs_lastchanged", ePrefType.last_changed_label)]
        public string option_lastchanged
        {
            get
            {
                return objectModel.option_lastchanged;
            }
            set
            {
                if (!objectModel.locked)
                {
                    objectModel.option_lastchanged = value;
                }
            }
        }
        /// <summary>
        /// The extra Prefs arguments are metadata for the preference system, and this class never
        /// reads them. The setter stores the string unchanged.
        /// </summary>
        [SolbeTec.Inspector.Inspectable("addon_amazon_apis", "Inspector_Tooltip_addon_amazon_apis", 924, IsLocalised = false)]
        [Prefs("game.Main Options.AddOns.Amazon_Apis", 2147483647, "Amazon APIs", "addon_amazon_apis", ePrefType.addon_extension, "Addon/amazon.png", "addon_amazon_apis", "com.zenlarel.amazonextension", "https://developer.amazon.com/public/support/submitting-your-app/tech-docs/appstore-understanding-submission", "android_linktoamazonsubmit", "AmazonFire,android", "Addon_AmazonFireFailedPlatformCheckMessage")]
        public string addon_amazon_apis
        {
            get
            {
                return objectModel.addon_amazon_apis;
            }
            set
            {
                if (!objectModel.locked)
                {
                    objectModel.addon_amazon_apis = value;
                }
            }
        }
        /// <summary>
        /// Follows the same get and locked-set pattern as the previous addon property, with its own
        /// Prefs metadata.
        /// </summary>
        [SolbeTec.Inspector.Inspectable("addon_google_play_services", "Inspector_Tooltip_addon_google_play_services", 935, IsLocalised = false)]
        [Prefs("game.Main Options.AddOns.GooglePlayServices", 2147483647, "Google Play Services", "addon_google_play_services", ePrefType.addon_extension, "Addon/google_play.png", "addon_google_play_services", "com.zenlarel.googleplayservicesextension", "", "", "android")]
        public string addon_google_play_services
        {
            get
            {
                return objectModel.addon_google_play_services;
            }
            set
            {
                if (!objectModel.locked)
                {
                    objectModel.addon_google_play_services = value;
                }
            }
        }
        /// <summary>
        /// Unlike the scalar options, this has no Prefs attribute. It maps between the model's
        /// child GMGraphicsOptions_Model and that child's controller.
        /// </summary>
        [SolbeTec.Inspector.Inspectable("graphics_options", "Inspector_Tooltip_graphics_options", 946, IsLocalised = false)]
        public GMGraphicsOptions_Controller graphics_options
        {
            get
            {
                // Checked first because the model may hold no graphics options, and reading
                // .controller on null would throw.
                if (objectModel.graphics_options == null)
                {
                    return null;
                }
                // Returns the controller obtained from the child model, so the caller edits that
                // child through its own controller.
                return objectModel.graphics_options.controller;
            }
            set
            {
                if (!objectModel.locked)
                {
                    // Only the id of the given controller is used. The matching model is looked up
                    // in the ModelManager and stored, so the controller object itself is never
                    // kept.
                    objectModel.graphics_options = m_pObject.ModelManager.FindObject<GMGraphicsOptions_Model>(value.id);
                }
            }
        }
        /// <summary>
        /// Same pattern as graphics_options, applied to the audio child model.
        /// </summary>
        [SolbeTec.Inspector.Inspectable("audio_options", "Inspector_Tooltip_audio_options", 956, IsLocalised = false)]
        public GMAudioOptions_Controller audio_options
        {
            get
            {
                if (objectModel.audio_options == null)
                {
                    return null;
                }
                return objectModel.audio_options.controller;
            }
            set
            {
                if (!objectModel.locked)
                {
                    // Resolved by id through the ModelManager, as in graphics_options.
                    objectModel.audio_options = m_pObject.ModelManager.FindObject<GMAudioOptions_Model>(value.id);
                }
            }
        }
        [SolbeTec.Inspector.Inspectable("option_spine_licence", "Inspector_Tooltip_option_spine_licence", 966, IsLocalised = false)]
        [Prefs("game.Main Options.General.spine_licence", 2147483647, "Spine licence accepted", "Spine_License_AcceptLabel", ePrefType.spine_licence_gadget)]
        public bool option_spine_licence
        {
            get
            {
                return objectModel.option_spine_licence;
            }
            set
            {
                if (!objectModel.locked)
                {
                    objectModel.option_spine_licence = value;
                }
            }
        }
        #endregion
        
        /// <summary>
        /// Hands the model to the base constructor. All option state lives in the model, and this
        /// class adds no fields of its own.
        /// </summary>
        public GMMainOptions_Controller(GMMainOptions_Model _model)
            : base(_model)
        {
        }
        
        #region Clone
        /// <summary>
        /// Hides the base Clone with a typed version. The cast assumes the base returns a
        /// GMMainOptions_Controller and throws InvalidCastException if it returns any other type.
        /// </summary>
        public new GMMainOptions_Controller Clone()
        {
            return (GMMainOptions_Controller)base.Clone();
        }
        #endregion
    }
}
