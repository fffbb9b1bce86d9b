#region Using Statements
using System;
using SolbeTec.Core.Utils;
#endregion Using Statements

namespace SolbeTec.MVCFormat
{
    /// <summary>
    /// View for PlatformProperties
    /// </summary>
    public class GMXboxSeriesXSOptions_View : GMOptionsBase_View
    {

        /// <summary>
        /// Return objectModel as the model type
        /// </summary>
        private GMXboxSeriesXSOptions_Model objectModel { get { return m_pObject as GMXboxSeriesXSOptions_Model; } }

        /// <summary>
        /// Keep this type in step with the cast in objectModel. That cast uses "as", so if the
        /// wrapped object is any other type it yields null and every option accessor below throws
        /// NullReferenceException instead of failing at construction.
        /// </summary>
        internal override Type ModelType { get { return typeof(GMXboxSeriesXSOptions_Model); } }

        /// <summary>
        /// Return view parent
        /// </summary>
        public Type parentType { get { return typeof(GMOptionsBase_View); } }

        /// <summary>
        /// Return view as parent
        /// </summary>
        public GMOptionsBase_View parent { get { return this; } }


        /// <summary>
        /// Display name
        /// </summary>
        public string option_xboxseriesxs_display_name => objectModel.option_xboxseriesxs_display_name;

        /// <summary>
        /// Description
        /// </summary>
        public string option_xboxseriesxs_description => objectModel.option_xboxseriesxs_description;

        /// <summary>
        /// Publisher
        /// </summary>
        public string option_xboxseriesxs_publisher => objectModel.option_xboxseriesxs_publisher;

        /// <summary>
        /// Display name for Publisher
        /// </summary>
        public string option_xboxseriesxs_publisher_display_name => objectModel.option_xboxseriesxs_publisher_display_name;

        /// <summary>
        /// Version
        /// </summary>
        public BuildVersion option_xboxseriesxs_version => objectModel.option_xboxseriesxs_version;

        /// <summary>
        /// ProductId
        /// </summary>
        public string option_xboxseriesxs_product_id => objectModel.option_xboxseriesxs_product_id;

        /// <summary>
        /// TitleId
        /// </summary>
        public string option_xboxseriesxs_title_id => objectModel.option_xboxseriesxs_title_id;

        /// <summary>
        /// ServiceConfigId
        /// </summary>
        public string option_xboxseriesxs_service_config_id => objectModel.option_xboxseriesxs_service_config_id;

        /// <summary>
        /// ProgramId
        /// </summary>
        public string option_xboxseriesxs_program_id => objectModel.option_xboxseriesxs_program_id;

        /// <summary>
        /// StoreId
        /// </summary>
        public string option_xboxseriesxs_store_id => objectModel.option_xboxseriesxs_store_id;

        /// <summary>
        /// MSAAppId
        /// </summary>
        public string option_xboxseriesxs_msaappid => objectModel.option_xboxseriesxs_msaappid;

        /// <summary>
        /// ContentId
        /// </summary>
        public string option_xboxseriesxs_content_id => objectModel.option_xboxseriesxs_content_id;

        /// <summary>
        /// EkbId
        /// </summary>
        public string option_xboxseriesxs_ekbid => objectModel.option_xboxseriesxs_ekbid;

        /// <summary>
        /// PlayFabPartyId
        /// </summary>
        public string option_xboxseriesxs_playfab_party_id => objectModel.option_xboxseriesxs_playfab_party_id;

        /// <summary>
        /// SimplifiedUserModel
        /// </summary>
        public bool option_xboxseriesxs_simplified_user_model => objectModel.option_xboxseriesxs_simplified_user_model;

        /// <summary>
        /// RequireXboxLive
        /// </summary>
        public bool option_xboxseriesxs_require_xbox_live => objectModel.option_xboxseriesxs_require_xbox_live;

        /// <summary>
        /// RequireGameChat
        /// </summary>
        public bool option_xboxseriesxs_require_game_chat => objectModel.option_xboxseriesxs_require_game_chat;

        /// <summary>
        /// GameChatSlots
        /// </summary>
        public int option_xboxseriesxs_game_chat_slots => objectModel.option_xboxseriesxs_game_chat_slots;

        /// <summary>
        /// RequireAudioRecording
        /// </summary>
        public bool option_xboxseriesxs_require_audio_recording => objectModel.option_xboxseriesxs_require_audio_recording;

        /// <summary>
        /// StatsSystem
        /// </summary>
        public int option_xboxseriesxs_stats_system => objectModel.option_xboxseriesxs_stats_system;

        /// <summary>
        /// ServiceConfigManifest
        /// </summary>
        public string option_xboxseriesxs_service_config_manifest => objectModel.option_xboxseriesxs_service_config_manifest;



        /// <summary>
        /// NetworkConfigManifest
        /// </summary>
        public string option_xboxseriesxs_network_config_manifest => objectModel.option_xboxseriesxs_network_config_manifest;





        /// <summary>
        /// SplashScreen
        /// </summary>
        public string option_xboxseriesxs_splash_screen => objectModel.option_xboxseriesxs_splash_screen;

        /// <summary>
        /// SplashScreenColour
        /// </summary>
        public Colour option_xboxseriesxs_splash_screen_colour => objectModel.option_xboxseriesxs_splash_screen_colour;

        /// <summary>
        /// LogoStore
        /// </summary>
        public string option_xboxseriesxs_logo_store => objectModel.option_xboxseriesxs_logo_store;

        /// <summary>
        /// LogoSmall
        /// </summary>
        public string option_xboxseriesxs_logo_small => objectModel.option_xboxseriesxs_logo_small;

        /// <summary>
        /// LogoMedium
        /// </summary>
        public string option_xboxseriesxs_logo_medium => objectModel.option_xboxseriesxs_logo_medium;

        /// <summary>
        /// LogoLarge
        /// </summary>
        public string option_xboxseriesxs_logo_large => objectModel.option_xboxseriesxs_logo_large;

        /// <summary>
        /// LogoBackgroundColour
        /// </summary>
        public Colour option_xboxseriesxs_logo_background_colour => objectModel.option_xboxseriesxs_logo_background_colour;

        /// <summary>
        /// ForegroundText
        /// </summary>
        public int option_xboxseriesxs_foreground_text => objectModel.option_xboxseriesxs_foreground_text;

        /// <summary>
        /// InterpolatePixels
        /// </summary>
        public bool option_xboxseriesxs_interpolate_pixels => objectModel.option_xboxseriesxs_interpolate_pixels;

        /// <summary>
        /// Scale
        /// </summary>
        public int option_xboxseriesxs_scale => objectModel.option_xboxseriesxs_scale;

        /// <summary>
        /// TexturePage
        /// </summary>
        public string option_xboxseriesxs_texture_page => objectModel.option_xboxseriesxs_texture_page;

        /// <summary>
        /// Support4KOneX
        /// </summary>
        public bool option_xboxseriesxs_support_4k_one_x => objectModel.option_xboxseriesxs_support_4k_one_x;

        /// <summary>
        /// Support4KOneS
        /// </summary>
        public bool option_xboxseriesxs_support_4k_one_s => objectModel.option_xboxseriesxs_support_4k_one_s;

        /// <summary>
        /// Languages
        /// </summary>
        public string option_xboxseriesxs_languages => objectModel.option_xboxseriesxs_languages;



        /// <summary>
        /// .Ctor
        /// </summary>
        public GMXboxSeriesXSOptions_View(GMXboxSeriesXSOptions_Model _model) : base(_model)
        {
        }

        /// <summary>
        /// If you make any Views that aren't made from actual Model you still have to make a GMObject.Clone() method.
        /// </summary>
        public new GMXboxSeriesXSOptions_View Clone()
        {
            // The cast succeeds only if base.Clone returns an instance of this view type;
            // otherwise it throws InvalidCastException. Because this method hides rather than
            // overrides, a caller holding a GMOptionsBase_View reference gets the base Clone and
            // the base return type.
            return (GMXboxSeriesXSOptions_View)base.Clone();
        }
    }
}
