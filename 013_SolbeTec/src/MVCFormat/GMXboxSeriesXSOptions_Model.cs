/*
 * Holds one set of console build options as a data-contract model. Each option lives in a private
 * backing field with a default value. A public property reads it through GetConfigProperty and
 * writes it through SetConfigProperty. A write is dropped when the model is locked or deleted, or
 * when the value equals the current one. An accepted write stores the value and calls
 * Throw_OnChange with the property's name. Copy and OverwriteWithModel pull every backing field
 * from another model of this type, reporting changes as events or as list entries. Finalise and
 * FixDeprecatedValues restore defaults for blank, zero or missing-file values, and the controller
 * and view are built on first access.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using SolbeTec;
using SolbeTec.MVC;
using Core.CoreOS.FileAPI;

namespace SolbeTec.MVCFormat
{
   /// <summary>
   /// Only the properties marked [DataMember] form the serialised shape; the m_ fields are reached
   /// only through them. If the model is read back with DataContractSerializer, that serializer
   /// skips constructors and field initialisers, so the defaults written on the fields below are
   /// not a given after loading. Finalise and FixDeprecatedValues restore some of them.
   /// </summary>
   [DataContract]
   public class GMXboxSeriesXSOptions_Model : GMOptionsBase_Model
   {
      /// <summary>
      /// Default display name, returned by the getter when GetConfigProperty hands back the backing
      /// field unchanged.
      /// </summary>
      private String m_option_xboxseriesxs_display_name = "Created with GameMaker Studio 2";
      /// <summary>
      /// Placeholder text. No code in this class checks whether it has been replaced before use.
      /// </summary>
      private String m_option_xboxseriesxs_description = "Your Description";
      /// <summary>
      /// Placeholder publisher text. It is kept separate from the publisher display name, and
      /// nothing here keeps the two in step.
      /// </summary>
      private String m_option_xboxseriesxs_publisher = "Company Name";
      private String m_option_xboxseriesxs_publisher_display_name = "Company Display Name";
      /// <summary>
      /// Starts as a BuildVersion from its parameterless constructor, so every new model owns its
      /// own version object rather than a shared one.
      /// </summary>
      private SolbeTec.Core.Utils.BuildVersion m_option_xboxseriesxs_version = new SolbeTec.Core.Utils.BuildVersion();
      /// <summary>
      /// Starts empty, and no method in this class fills it in later. The same holds for the other
      /// empty identifier fields below.
      /// </summary>
      private String m_option_xboxseriesxs_product_id = "";
      private String m_option_xboxseriesxs_title_id = "";
      private String m_option_xboxseriesxs_service_config_id = "";
      /// <summary>
      /// This literal is repeated in FixDeprecatedValues, which writes it back when the stored
      /// program id is null or empty. A changed default must be changed in both places.
      /// </summary>
      private String m_option_xboxseriesxs_program_id = "ExactName.InPartnerCenter";
      private String m_option_xboxseriesxs_store_id = "";
      private String m_option_xboxseriesxs_msaappid = "";
      private String m_option_xboxseriesxs_content_id = "";
      private String m_option_xboxseriesxs_ekbid = "";
      private String m_option_xboxseriesxs_playfab_party_id = "";
      /// <summary>
      /// The three flags here start false. Copy and OverwriteWithModel compare them with plain bool
      /// inequality.
      /// </summary>
      private bool m_option_xboxseriesxs_simplified_user_model = false;
      private bool m_option_xboxseriesxs_require_xbox_live = false;
      private bool m_option_xboxseriesxs_require_game_chat = false;
      /// <summary>
      /// Default of 4. FixDeprecatedValues also turns a stored 0 back into 4, so the literal
      /// appears twice.
      /// </summary>
      private int m_option_xboxseriesxs_game_chat_slots = 4;
      private bool m_option_xboxseriesxs_require_audio_recording = false;
      /// <summary>
      /// Kept as a plain int with no range check anywhere in this class. Whatever a caller stores
      /// is kept.
      /// </summary>
      private int m_option_xboxseriesxs_stats_system = 0;
      /// <summary>
      /// The two manifest fields start empty. Unlike the image paths, neither Finalise nor
      /// FixDeprecatedValues checks or resets them.
      /// </summary>
      private String m_option_xboxseriesxs_service_config_manifest = "";
      private String m_option_xboxseriesxs_network_config_manifest = "";
      /// <summary>
      /// ${base_options_dir} is left as literal text in the path; nothing in this class expands it.
      /// The backslashes are escaped C# separators. This literal is repeated in Finalise and
      /// FixDeprecatedValues, so a new default must be written in all three spots.
      /// </summary>
      private String m_option_xboxseriesxs_splash_screen = "${base_options_dir}\\xboxseriesxs\\SplashScreen.png";
      private SolbeTec.Core.Utils.Colour m_option_xboxseriesxs_splash_screen_colour = new SolbeTec.Core.Utils.Colour("0xFF464646");
      /// <summary>
      /// The four logo paths follow the same pattern as the splash screen: a placeholder-based
      /// default, repeated as fallbacks in Finalise and FixDeprecatedValues.
      /// </summary>
      private String m_option_xboxseriesxs_logo_store = "${base_options_dir}\\xboxseriesxs\\logos\\StoreLogo.png";
      private String m_option_xboxseriesxs_logo_small = "${base_options_dir}\\xboxseriesxs\\logos\\SmallLogo.png";
      private String m_option_xboxseriesxs_logo_medium = "${base_options_dir}\\xboxseriesxs\\logos\\Logo.png";
      private String m_option_xboxseriesxs_logo_large = "${base_options_dir}\\xboxseriesxs\\logos\\LargeLogo.png";
      /// <summary>
      /// A separate Colour instance from the splash screen colour, even though it is built from the
      /// same text.
      /// </summary>
      private SolbeTec.Core.Utils.Colour m_option_xboxseriesxs_logo_background_colour = new SolbeTec.Core.Utils.Colour("0xFF464646");
      /// <summary>
      /// Stored as an int with no range or meaning checked here. The same is true of
      /// m_option_xboxseriesxs_scale.
      /// </summary>
      private int m_option_xboxseriesxs_foreground_text = 0;
      private bool m_option_xboxseriesxs_interpolate_pixels = false;
      private int m_option_xboxseriesxs_scale = 0;
      /// <summary>
      /// Kept as text such as "2048x2048". It is compared and copied as a string and never split
      /// into numbers here.
      /// </summary>
      private String m_option_xboxseriesxs_texture_page = "2048x2048";
      /// <summary>
      /// The two support flags are independent bools. No code here enforces any relation between
      /// them.
      /// </summary>
      private bool m_option_xboxseriesxs_support_4k_one_x = false;
      private bool m_option_xboxseriesxs_support_4k_one_s = false;
      /// <summary>
      /// The default is several XML comment lines joined with \n inside one string. Copy and
      /// ComparePropertyValue treat it as a single value, so any edit, even whitespace, counts as a
      /// change.
      /// </summary>
      private String m_option_xboxseriesxs_languages = "<!-- Add languages you support here -->\n <!-- os_get_language will only return languages listed -->\n <!-- \"en\" is supported by default -->\n <!-- See \"NLS APIs and Localization\" white paper -->\n <!-- from developer.xboxlive.com for info -->";
      /// <summary>
      /// Parses "1.0" on each read, so every caller gets a fresh MVCVersion object. The first two
      /// constructors stamp this version onto the model.
      /// </summary>
      internal static MVCVersion LatestMVCVersion { get { return MVCVersion.Parse("1.0"); } }
      /// <summary>
      /// Built on first read: if the base-class m_controller is still null, CreateController fills
      /// it. The `as` cast yields null instead of throwing if m_controller holds some other type.
      /// </summary>
      public GMXboxSeriesXSOptions_Controller controller
      {
         get
         {
            if (m_controller == null) { CreateController(); }
            return m_controller as GMXboxSeriesXSOptions_Controller;
         }
      }
      /// <summary>
      /// Same lazy pattern as controller, using m_view and CreateView. Each is created once and
      /// reused until the base class clears it.
      /// </summary>
      public GMXboxSeriesXSOptions_View view
      {
         get
         {
            if (m_view == null) { CreateView(); }
            return m_view as GMXboxSeriesXSOptions_View;
         }
      }
      /// <summary>
      /// Reports the direct base type. parent below returns this same object typed as that base,
      /// not a separate parent model.
      /// </summary>
      public Type parentType { get { return typeof(GMOptionsBase_Model); } }
      public GMOptionsBase_Model parent { get { return this; } }
      /// <summary>
      /// This property shows the pattern every option property repeats. The name string is used for
      /// the config lookup, the store and the change event, so all three copies must stay identical
      /// to the property name.
      /// </summary>
      [DataMember]
      public String option_xboxseriesxs_display_name { 
         // GetConfigProperty receives the property name and the backing field, and its object
         // result is cast back to String. A result of another type would make the cast throw.
         get { return (String) GetConfigProperty("option_xboxseriesxs_display_name", m_option_xboxseriesxs_display_name); }
         // A write is ignored silently while m_locked or m_deleted is set; no exception is raised.
         // Both guards are checked before the comparison, which reads the property through its
         // getter.
         set 
         { 
            // The comparison uses the getter, not m_option_xboxseriesxs_display_name directly. A
            // value equal to the effective one is therefore dropped before anything is stored or
            // announced.
            if (!m_locked && !m_deleted && !ComparePropertyValue(value, option_xboxseriesxs_display_name))
            {
               // The field is passed by ref so SetConfigProperty can decide where the value lands,
               // in the field or in a per-config store.
               SetConfigProperty<String>("option_xboxseriesxs_display_name", value, ref m_option_xboxseriesxs_display_name);
               // The event is raised only after the store. Handlers that read the property then
               // see the new value.
               Throw_OnChange("option_xboxseriesxs_display_name");
            }
         }
      }
      /// <summary>
      /// Same guarded read/write as display_name. "Your Description" stays in place until a write
      /// gets past the lock, deleted and equality checks.
      /// </summary>
      [DataMember]
      public String option_xboxseriesxs_description { 
         get { return (String) GetConfigProperty("option_xboxseriesxs_description", m_option_xboxseriesxs_description); }
         set 
         { 
            if (!m_locked && !m_deleted && !ComparePropertyValue(value, option_xboxseriesxs_description))
            {
               SetConfigProperty<String>("option_xboxseriesxs_description", value, ref m_option_xboxseriesxs_description);
               Throw_OnChange("option_xboxseriesxs_description");
            }
         }
      }
      /// <summary>
      /// For example, writing "Company Name" to a fresh model passes the lock checks.
      /// ComparePropertyValue then finds it equal to the default, so nothing is stored and no
      /// change event fires.
      /// </summary>
      [DataMember]
      public String option_xboxseriesxs_publisher { 
         get { return (String) GetConfigProperty("option_xboxseriesxs_publisher", m_option_xboxseriesxs_publisher); }
         set 
         { 
            if (!m_locked && !m_deleted && !ComparePropertyValue(value, option_xboxseriesxs_publisher))
            {
               SetConfigProperty<String>("option_xboxseriesxs_publisher", value, ref m_option_xboxseriesxs_publisher);
               Throw_OnChange("option_xboxseriesxs_publisher");
            }
         }
      }
      /// <summary>
      /// Separate from option_xboxseriesxs_publisher. Changing one never touches the other.
      /// </summary>
      [DataMember]
      public String option_xboxseriesxs_publisher_display_name { 
         get { return (String) GetConfigProperty("option_xboxseriesxs_publisher_display_name", m_option_xboxseriesxs_publisher_display_name); }
         set 
         { 
            if (!m_locked && !m_deleted && !ComparePropertyValue(value, option_xboxseriesxs_publisher_display_name))
            {
               SetConfigProperty<String>("option_xboxseriesxs_publisher_display_name", value, ref m_option_xboxseriesxs_publisher_display_name);
               Throw_OnChange("option_xboxseriesxs_publisher_display_name");
            }
         }
      }
      /// <summary>
      /// The getter casts to BuildVersion. Equality in the setter comes from ComparePropertyValue,
      /// while Copy and OverwriteWithModel use the != operator on the field. For a class type with
      /// no overloaded operator, != compares references, so the two checks can disagree.
      /// </summary>
      [DataMember]
      public SolbeTec.Core.Utils.BuildVersion option_xboxseriesxs_version { 
         get { return (SolbeTec.Core.Utils.BuildVersion) GetConfigProperty("option_xboxseriesxs_version", m_option_xboxseriesxs_version); }
         set 
         { 
            if (!m_locked && !m_deleted && !ComparePropertyValue(value, option_xboxseriesxs_version))
            {
               SetConfigProperty<SolbeTec.Core.Utils.BuildVersion>("option_xboxseriesxs_version", value, ref m_option_xboxseriesxs_version);
               Throw_OnChange("option_xboxseriesxs_version");
            }
         }
      }
      /// <summary>
      /// Any string is accepted as given, with no trimming or format check. Null passes too, unless
      /// ComparePropertyValue or SetConfigProperty rejects it.
      /// </summary>
      [DataMember]
      public String option_xboxseriesxs_product_id { 
         get { return (String) GetConfigProperty("option_xboxseriesxs_product_id", m_option_xboxseriesxs_product_id); }
         set 
         { 
            if (!m_locked && !m_deleted && !ComparePropertyValue(value, option_xboxseriesxs_product_id))
            {
               SetConfigProperty<String>("option_xboxseriesxs_product_id", value, ref m_option_xboxseriesxs_product_id);
               Throw_OnChange("option_xboxseriesxs_product_id");
            }
         }
      }
      /// <summary>
      /// Stored exactly as written. Nothing in this class links it to the product or store
      /// identifiers.
      /// </summary>
      [DataMember]
      public String option_xboxseriesxs_title_id { 
         get { return (String) GetConfigProperty("option_xboxseriesxs_title_id", m_option_xboxseriesxs_title_id); }
         set 
         { 
            if (!m_locked && !m_deleted && !ComparePropertyValue(value, option_xboxseriesxs_title_id))
            {
               SetConfigProperty<String>("option_xboxseriesxs_title_id", value, ref m_option_xboxseriesxs_title_id);
               Throw_OnChange("option_xboxseriesxs_title_id");
            }
         }
      }
      /// <summary>
      /// Starts empty and stays empty unless set. Unlike the program id, FixDeprecatedValues does
      /// not restore anything here.
      /// </summary>
      [DataMember]
      public String option_xboxseriesxs_service_config_id { 
         get { return (String) GetConfigProperty("option_xboxseriesxs_service_config_id", m_option_xboxseriesxs_service_config_id); }
         set 
         { 
            if (!m_locked && !m_deleted && !ComparePropertyValue(value, option_xboxseriesxs_service_config_id))
            {
               SetConfigProperty<String>("option_xboxseriesxs_service_config_id", value, ref m_option_xboxseriesxs_service_config_id);
               Throw_OnChange("option_xboxseriesxs_service_config_id");
            }
         }
      }
      /// <summary>
      /// The only string option that FixDeprecatedValues refills when null or empty. A value of
      /// spaces only is kept, because that check uses IsNullOrEmpty, not IsNullOrWhiteSpace.
      /// </summary>
      [DataMember]
      public String option_xboxseriesxs_program_id { 
         get { return (String) GetConfigProperty("option_xboxseriesxs_program_id", m_option_xboxseriesxs_program_id); }
         set 
         { 
            if (!m_locked && !m_deleted && !ComparePropertyValue(value, option_xboxseriesxs_program_id))
            {
               SetConfigProperty<String>("option_xboxseriesxs_program_id", value, ref m_option_xboxseriesxs_program_id);
               Throw_OnChange("option_xboxseriesxs_program_id");
            }
         }
      }
      /// <summary>
      /// Plain string option with an empty default. Copy and OverwriteWithModel compare it by
      /// content, as with every String field here.
      /// </summary>
      [DataMember]
      public String option_xboxseriesxs_store_id { 
         get { return (String) GetConfigProperty("option_xboxseriesxs_store_id", m_option_xboxseriesxs_store_id); }
         set 
         { 
            if (!m_locked && !m_deleted && !ComparePropertyValue(value, option_xboxseriesxs_store_id))
            {
               SetConfigProperty<String>("option_xboxseriesxs_store_id", value, ref m_option_xboxseriesxs_store_id);
               Throw_OnChange("option_xboxseriesxs_store_id");
            }
         }
      }
      /// <summary>
      /// Name used as it stands. It follows the same guarded pattern, with an empty default and no
      /// validation.
      /// </summary>
      [DataMember]
      public String option_xboxseriesxs_msaappid { 
         get { return (String) GetConfigProperty("option_xboxseriesxs_msaappid", m_option_xboxseriesxs_msaappid); }
         set 
         { 
            if (!m_locked && !m_deleted && !ComparePropertyValue(value, option_xboxseriesxs_msaappid))
            {
               SetConfigProperty<String>("option_xboxseriesxs_msaappid", value, ref m_option_xboxseriesxs_msaappid);
               Throw_OnChange("option_xboxseriesxs_msaappid");
            }
         }
      }
      /// <summary>
      /// Plain string option. A write of the current value raises no event, so listeners see only
      /// real changes.
      /// </summary>
      [DataMember]
      public String option_xboxseriesxs_content_id { 
         get { return (String) GetConfigProperty("option_xboxseriesxs_content_id", m_option_xboxseriesxs_content_id); }
         set 
         { 
            if (!m_locked && !m_deleted && !ComparePropertyValue(value, option_xboxseriesxs_content_id))
            {
               SetConfigProperty<String>("option_xboxseriesxs_content_id", value, ref m_option_xboxseriesxs_content_id);
               Throw_OnChange("option_xboxseriesxs_content_id");
            }
         }
      }
      /// <summary>
      /// Plain string option with an empty default. Its name string must match across getter,
      /// setter and both copy methods.
      /// </summary>
      [DataMember]
      public String option_xboxseriesxs_ekbid { 
         get { return (String) GetConfigProperty("option_xboxseriesxs_ekbid", m_option_xboxseriesxs_ekbid); }
         set 
         { 
            if (!m_locked && !m_deleted && !ComparePropertyValue(value, option_xboxseriesxs_ekbid))
            {
               SetConfigProperty<String>("option_xboxseriesxs_ekbid", value, ref m_option_xboxseriesxs_ekbid);
               Throw_OnChange("option_xboxseriesxs_ekbid");
            }
         }
      }
      /// <summary>
      /// Plain string option. No other option in this class reads it.
      /// </summary>
      [DataMember]
      public String option_xboxseriesxs_playfab_party_id { 
         get { return (String) GetConfigProperty("option_xboxseriesxs_playfab_party_id", m_option_xboxseriesxs_playfab_party_id); }
         set 
         { 
            if (!m_locked && !m_deleted && !ComparePropertyValue(value, option_xboxseriesxs_playfab_party_id))
            {
               SetConfigProperty<String>("option_xboxseriesxs_playfab_party_id", value, ref m_option_xboxseriesxs_playfab_party_id);
               Throw_OnChange("option_xboxseriesxs_playfab_party_id");
            }
         }
      }
      /// <summary>
      /// Here the getter unboxes to bool. A null or non-bool result from GetConfigProperty would
      /// throw instead of falling back to false.
      /// </summary>
      [DataMember]
      public bool option_xboxseriesxs_simplified_user_model { 
         get { return (bool) GetConfigProperty("option_xboxseriesxs_simplified_user_model", m_option_xboxseriesxs_simplified_user_model); }
         set 
         { 
            if (!m_locked && !m_deleted && !ComparePropertyValue(value, option_xboxseriesxs_simplified_user_model))
            {
               SetConfigProperty<bool>("option_xboxseriesxs_simplified_user_model", value, ref m_option_xboxseriesxs_simplified_user_model);
               Throw_OnChange("option_xboxseriesxs_simplified_user_model");
            }
         }
      }
      /// <summary>
      /// Default false. No code in this class makes the game chat options depend on this flag.
      /// </summary>
      [DataMember]
      public bool option_xboxseriesxs_require_xbox_live { 
         get { return (bool) GetConfigProperty("option_xboxseriesxs_require_xbox_live", m_option_xboxseriesxs_require_xbox_live); }
         set 
         { 
            if (!m_locked && !m_deleted && !ComparePropertyValue(value, option_xboxseriesxs_require_xbox_live))
            {
               SetConfigProperty<bool>("option_xboxseriesxs_require_xbox_live", value, ref m_option_xboxseriesxs_require_xbox_live);
               Throw_OnChange("option_xboxseriesxs_require_xbox_live");
            }
         }
      }
      /// <summary>
      /// Independent of option_xboxseriesxs_game_chat_slots: the slot count is kept and copied even
      /// while this flag is false.
      /// </summary>
      [DataMember]
      public bool option_xboxseriesxs_require_game_chat { 
         get { return (bool) GetConfigProperty("option_xboxseriesxs_require_game_chat", m_option_xboxseriesxs_require_game_chat); }
         set 
         { 
            if (!m_locked && !m_deleted && !ComparePropertyValue(value, option_xboxseriesxs_require_game_chat))
            {
               SetConfigProperty<bool>("option_xboxseriesxs_require_game_chat", value, ref m_option_xboxseriesxs_require_game_chat);
               Throw_OnChange("option_xboxseriesxs_require_game_chat");
            }
         }
      }
      /// <summary>
      /// The setter has no range check, so negatives and large values are stored. Only a value of
      /// exactly 0 is rewritten, to 4, and only when FixDeprecatedValues runs.
      /// </summary>
      [DataMember]
      public int option_xboxseriesxs_game_chat_slots { 
         get { return (int) GetConfigProperty("option_xboxseriesxs_game_chat_slots", m_option_xboxseriesxs_game_chat_slots); }
         set 
         { 
            if (!m_locked && !m_deleted && !ComparePropertyValue(value, option_xboxseriesxs_game_chat_slots))
            {
               SetConfigProperty<int>("option_xboxseriesxs_game_chat_slots", value, ref m_option_xboxseriesxs_game_chat_slots);
               Throw_OnChange("option_xboxseriesxs_game_chat_slots");
            }
         }
      }
      /// <summary>
      /// Plain bool option with the usual guards. Copy announces it only when the source value
      /// differs.
      /// </summary>
      [DataMember]
      public bool option_xboxseriesxs_require_audio_recording { 
         get { return (bool) GetConfigProperty("option_xboxseriesxs_require_audio_recording", m_option_xboxseriesxs_require_audio_recording); }
         set 
         { 
            if (!m_locked && !m_deleted && !ComparePropertyValue(value, option_xboxseriesxs_require_audio_recording))
            {
               SetConfigProperty<bool>("option_xboxseriesxs_require_audio_recording", value, ref m_option_xboxseriesxs_require_audio_recording);
               Throw_OnChange("option_xboxseriesxs_require_audio_recording");
            }
         }
      }
      /// <summary>
      /// The int is unboxed from GetConfigProperty's result. What each number selects is not
      /// defined in this class.
      /// </summary>
      [DataMember]
      public int option_xboxseriesxs_stats_system { 
         get { return (int) GetConfigProperty("option_xboxseriesxs_stats_system", m_option_xboxseriesxs_stats_system); }
         set 
         { 
            if (!m_locked && !m_deleted && !ComparePropertyValue(value, option_xboxseriesxs_stats_system))
            {
               SetConfigProperty<int>("option_xboxseriesxs_stats_system", value, ref m_option_xboxseriesxs_stats_system);
               Throw_OnChange("option_xboxseriesxs_stats_system");
            }
         }
      }
      /// <summary>
      /// A path or text value with no file-existence check, unlike the splash screen and logo
      /// paths.
      /// </summary>
      [DataMember]
      public String option_xboxseriesxs_service_config_manifest { 
         get { return (String) GetConfigProperty("option_xboxseriesxs_service_config_manifest", m_option_xboxseriesxs_service_config_manifest); }
         set 
         { 
            if (!m_locked && !m_deleted && !ComparePropertyValue(value, option_xboxseriesxs_service_config_manifest))
            {
               SetConfigProperty<String>("option_xboxseriesxs_service_config_manifest", value, ref m_option_xboxseriesxs_service_config_manifest);
               Throw_OnChange("option_xboxseriesxs_service_config_manifest");
            }
         }
      }
      /// <summary>
      /// Handled like the service config manifest: empty by default and never reset by Finalise or
      /// FixDeprecatedValues.
      /// </summary>
      [DataMember]
      public String option_xboxseriesxs_network_config_manifest { 
         get { return (String) GetConfigProperty("option_xboxseriesxs_network_config_manifest", m_option_xboxseriesxs_network_config_manifest); }
         set 
         { 
            if (!m_locked && !m_deleted && !ComparePropertyValue(value, option_xboxseriesxs_network_config_manifest))
            {
               SetConfigProperty<String>("option_xboxseriesxs_network_config_manifest", value, ref m_option_xboxseriesxs_network_config_manifest);
               Throw_OnChange("option_xboxseriesxs_network_config_manifest");
            }
         }
      }
      /// <summary>
      /// One of the five image paths that Finalise resets when blank and FixDeprecatedValues resets
      /// when FileExists reports FileNotFound.
      /// </summary>
      [DataMember]
      public String option_xboxseriesxs_splash_screen { 
         get { return (String) GetConfigProperty("option_xboxseriesxs_splash_screen", m_option_xboxseriesxs_splash_screen); }
         set 
         { 
            if (!m_locked && !m_deleted && !ComparePropertyValue(value, option_xboxseriesxs_splash_screen))
            {
               SetConfigProperty<String>("option_xboxseriesxs_splash_screen", value, ref m_option_xboxseriesxs_splash_screen);
               Throw_OnChange("option_xboxseriesxs_splash_screen");
            }
         }
      }
      /// <summary>
      /// Colour-typed option. Whether two colours count as equal depends on ComparePropertyValue in
      /// the setter and on Colour's != operator in Copy.
      /// </summary>
      [DataMember]
      public SolbeTec.Core.Utils.Colour option_xboxseriesxs_splash_screen_colour { 
         get { return (SolbeTec.Core.Utils.Colour) GetConfigProperty("option_xboxseriesxs_splash_screen_colour", m_option_xboxseriesxs_splash_screen_colour); }
         set 
         { 
            if (!m_locked && !m_deleted && !ComparePropertyValue(value, option_xboxseriesxs_splash_screen_colour))
            {
               SetConfigProperty<SolbeTec.Core.Utils.Colour>("option_xboxseriesxs_splash_screen_colour", value, ref m_option_xboxseriesxs_splash_screen_colour);
               Throw_OnChange("option_xboxseriesxs_splash_screen_colour");
            }
         }
      }
      /// <summary>
      /// Image path with a placeholder-based default. Both repair methods fall back to the same
      /// literal as the field.
      /// </summary>
      [DataMember]
      public String option_xboxseriesxs_logo_store { 
         get { return (String) GetConfigProperty("option_xboxseriesxs_logo_store", m_option_xboxseriesxs_logo_store); }
         set 
         { 
            if (!m_locked && !m_deleted && !ComparePropertyValue(value, option_xboxseriesxs_logo_store))
            {
               SetConfigProperty<String>("option_xboxseriesxs_logo_store", value, ref m_option_xboxseriesxs_logo_store);
               Throw_OnChange("option_xboxseriesxs_logo_store");
            }
         }
      }
      /// <summary>
      /// Image path. A value of only spaces is replaced in Finalise because that check uses
      /// IsNullOrWhiteSpace.
      /// </summary>
      [DataMember]
      public String option_xboxseriesxs_logo_small { 
         get { return (String) GetConfigProperty("option_xboxseriesxs_logo_small", m_option_xboxseriesxs_logo_small); }
         set 
         { 
            if (!m_locked && !m_deleted && !ComparePropertyValue(value, option_xboxseriesxs_logo_small))
            {
               SetConfigProperty<String>("option_xboxseriesxs_logo_small", value, ref m_option_xboxseriesxs_logo_small);
               Throw_OnChange("option_xboxseriesxs_logo_small");
            }
         }
      }
      /// <summary>
      /// Image path whose default file name lacks a size word. The same name is the fallback in
      /// both repair methods.
      /// </summary>
      [DataMember]
      public String option_xboxseriesxs_logo_medium { 
         get { return (String) GetConfigProperty("option_xboxseriesxs_logo_medium", m_option_xboxseriesxs_logo_medium); }
         set 
         { 
            if (!m_locked && !m_deleted && !ComparePropertyValue(value, option_xboxseriesxs_logo_medium))
            {
               SetConfigProperty<String>("option_xboxseriesxs_logo_medium", value, ref m_option_xboxseriesxs_logo_medium);
               Throw_OnChange("option_xboxseriesxs_logo_medium");
            }
         }
      }
      /// <summary>
      /// Last of the four logo paths and handled the same way. A path that exists on disk is never
      /// changed by the repair methods.
      /// </summary>
      [DataMember]
      public String option_xboxseriesxs_logo_large { 
         get { return (String) GetConfigProperty("option_xboxseriesxs_logo_large", m_option_xboxseriesxs_logo_large); }
         set 
         { 
            if (!m_locked && !m_deleted && !ComparePropertyValue(value, option_xboxseriesxs_logo_large))
            {
               SetConfigProperty<String>("option_xboxseriesxs_logo_large", value, ref m_option_xboxseriesxs_logo_large);
               Throw_OnChange("option_xboxseriesxs_logo_large");
            }
         }
      }
      /// <summary>
      /// Own Colour instance from its initialiser. Copy may replace it with the source model's
      /// object.
      /// </summary>
      [DataMember]
      public SolbeTec.Core.Utils.Colour option_xboxseriesxs_logo_background_colour { 
         get { return (SolbeTec.Core.Utils.Colour) GetConfigProperty("option_xboxseriesxs_logo_background_colour", m_option_xboxseriesxs_logo_background_colour); }
         set 
         { 
            if (!m_locked && !m_deleted && !ComparePropertyValue(value, option_xboxseriesxs_logo_background_colour))
            {
               SetConfigProperty<SolbeTec.Core.Utils.Colour>("option_xboxseriesxs_logo_background_colour", value, ref m_option_xboxseriesxs_logo_background_colour);
               Throw_OnChange("option_xboxseriesxs_logo_background_colour");
            }
         }
      }
      /// <summary>
      /// Int option with no range check. Copy and OverwriteWithModel compare it by value.
      /// </summary>
      [DataMember]
      public int option_xboxseriesxs_foreground_text { 
         get { return (int) GetConfigProperty("option_xboxseriesxs_foreground_text", m_option_xboxseriesxs_foreground_text); }
         set 
         { 
            if (!m_locked && !m_deleted && !ComparePropertyValue(value, option_xboxseriesxs_foreground_text))
            {
               SetConfigProperty<int>("option_xboxseriesxs_foreground_text", value, ref m_option_xboxseriesxs_foreground_text);
               Throw_OnChange("option_xboxseriesxs_foreground_text");
            }
         }
      }
      /// <summary>
      /// Plain bool option with a false default and the usual guarded setter.
      /// </summary>
      [DataMember]
      public bool option_xboxseriesxs_interpolate_pixels { 
         get { return (bool) GetConfigProperty("option_xboxseriesxs_interpolate_pixels", m_option_xboxseriesxs_interpolate_pixels); }
         set 
         { 
            if (!m_locked && !m_deleted && !ComparePropertyValue(value, option_xboxseriesxs_interpolate_pixels))
            {
               SetConfigProperty<bool>("option_xboxseriesxs_interpolate_pixels", value, ref m_option_xboxseriesxs_interpolate_pixels);
               Throw_OnChange("option_xboxseriesxs_interpolate_pixels");
            }
         }
      }
      /// <summary>
      /// Int option with a default of 0. It is stored as given, and its meaning is not defined
      /// here.
      /// </summary>
      [DataMember]
      public int option_xboxseriesxs_scale { 
         get { return (int) GetConfigProperty("option_xboxseriesxs_scale", m_option_xboxseriesxs_scale); }
         set 
         { 
            if (!m_locked && !m_deleted && !ComparePropertyValue(value, option_xboxseriesxs_scale))
            {
               SetConfigProperty<int>("option_xboxseriesxs_scale", value, ref m_option_xboxseriesxs_scale);
               Throw_OnChange("option_xboxseriesxs_scale");
            }
         }
      }
      /// <summary>
      /// Text is stored without parsing. For example, "4096x4096" is kept as that exact string, and
      /// a malformed value is not caught here.
      /// </summary>
      [DataMember]
      public String option_xboxseriesxs_texture_page { 
         get { return (String) GetConfigProperty("option_xboxseriesxs_texture_page", m_option_xboxseriesxs_texture_page); }
         set 
         { 
            if (!m_locked && !m_deleted && !ComparePropertyValue(value, option_xboxseriesxs_texture_page))
            {
               SetConfigProperty<String>("option_xboxseriesxs_texture_page", value, ref m_option_xboxseriesxs_texture_page);
               Throw_OnChange("option_xboxseriesxs_texture_page");
            }
         }
      }
      /// <summary>
      /// Independent flag. Setting it does not change option_xboxseriesxs_support_4k_one_s.
      /// </summary>
      [DataMember]
      public bool option_xboxseriesxs_support_4k_one_x { 
         get { return (bool) GetConfigProperty("option_xboxseriesxs_support_4k_one_x", m_option_xboxseriesxs_support_4k_one_x); }
         set 
         { 
            if (!m_locked && !m_deleted && !ComparePropertyValue(value, option_xboxseriesxs_support_4k_one_x))
            {
               SetConfigProperty<bool>("option_xboxseriesxs_support_4k_one_x", value, ref m_option_xboxseriesxs_support_4k_one_x);
               Throw_OnChange("option_xboxseriesxs_support_4k_one_x");
            }
         }
      }
      /// <summary>
      /// Independent flag with a false default, handled like the other bools.
      /// </summary>
      [DataMember]
      public bool option_xboxseriesxs_support_4k_one_s { 
         get { return (bool) GetConfigProperty("option_xboxseriesxs_support_4k_one_s", m_option_xboxseriesxs_support_4k_one_s); }
         set 
         { 
            if (!m_locked && !m_deleted && !ComparePropertyValue(value, option_xboxseriesxs_support_4k_one_s))
            {
               SetConfigProperty<bool>("option_xboxseriesxs_support_4k_one_s", value, ref m_option_xboxseriesxs_support_4k_one_s);
               Throw_OnChange("option_xboxseriesxs_support_4k_one_s");
            }
         }
      }
      /// <summary>
      /// Multi-line text option. A reformatted but equivalent value still counts as different and
      /// raises a change.
      /// </summary>
      [DataMember]
      public String option_xboxseriesxs_languages { 
         get { return (String) GetConfigProperty("option_xboxseriesxs_languages", m_option_xboxseriesxs_languages); }
         set 
         { 
            if (!m_locked && !m_deleted && !ComparePropertyValue(value, option_xboxseriesxs_languages))
            {
               SetConfigProperty<String>("option_xboxseriesxs_languages", value, ref m_option_xboxseriesxs_languages);
               Throw_OnChange("option_xboxseriesxs_languages");
            }
         }
      }
      /// <summary>
      /// Parameterless constructor, as used by serializers and CreateAccess-style creation. It sets
      /// the model name and stamps the newest MVC version.
      /// </summary>
      public GMXboxSeriesXSOptions_Model()
      {
         m_modelName = "GMXboxSeriesXSOptions";
         m_mvcversion = LatestMVCVersion;
      }
      /// <summary>
      /// Passes id and manager to the base, then sets the same model name and newest version as the
      /// parameterless constructor.
      /// </summary>
      public GMXboxSeriesXSOptions_Model(Guid _id, ModelManager _pModelManager) : base ( _id, _pModelManager)
      {
         m_modelName = "GMXboxSeriesXSOptions";
         m_mvcversion = LatestMVCVersion;
      }
      /// <summary>
      /// Clone constructor. It sets only the model name and leaves m_mvcversion to whatever the
      /// base constructor assigned from _cloneModel.
      /// </summary>
      public GMXboxSeriesXSOptions_Model(Guid _id, ModelManager _pModelManager, GMXboxSeriesXSOptions_Model _cloneModel) : base(_id, _pModelManager, _cloneModel)
      {
         m_modelName = "GMXboxSeriesXSOptions";
      }
      /// <summary>
      /// Pulls every option from another model by writing backing fields directly, which skips the
      /// lock, deleted and config checks that the property setters apply.
      /// </summary>
      public override void Copy(ModelBase _copyModel, bool _sendEvents=true)
      {
         // The base copy runs first, so inherited state is updated before any option of this type
         // changes or announces itself.
         base.Copy(_copyModel, _sendEvents);
         // If _copyModel is a different model type, the `as` cast gives null and only the base
         // part is copied.
         GMXboxSeriesXSOptions_Model pGMXboxSeriesXSOptions_Model = _copyModel as GMXboxSeriesXSOptions_Model;
         // A null source, or one of another type, lands here and makes the method a no-op beyond
         // base.Copy.
         if (pGMXboxSeriesXSOptions_Model != null)
         {
            // Each field is copied only when it differs, so an identical source model produces no
            // events. For example, two fresh models raise nothing.
            if (this.m_option_xboxseriesxs_display_name != pGMXboxSeriesXSOptions_Model.m_option_xboxseriesxs_display_name)
            {
               this.m_option_xboxseriesxs_display_name = pGMXboxSeriesXSOptions_Model.m_option_xboxseriesxs_display_name;
               // With _sendEvents false the field still changes but no listener is told. The
               // caller must then refresh views itself.
               if (_sendEvents) { Throw_OnChange("option_xboxseriesxs_display_name"); }
            }
            if (this.m_option_xboxseriesxs_description != pGMXboxSeriesXSOptions_Model.m_option_xboxseriesxs_description)
            {
               this.m_option_xboxseriesxs_description = pGMXboxSeriesXSOptions_Model.m_option_xboxseriesxs_description;
               if (_sendEvents) { Throw_OnChange("option_xboxseriesxs_description"); }
            }
            if (this.m_option_xboxseriesxs_publisher != pGMXboxSeriesXSOptions_Model.m_option_xboxseriesxs_publisher)
            {
               this.m_option_xboxseriesxs_publisher = pGMXboxSeriesXSOptions_Model.m_option_xboxseriesxs_publisher;
               if (_sendEvents) { Throw_OnChange("option_xboxseriesxs_publisher"); }
            }
            if (this.m_option_xboxseriesxs_publisher_display_name != pGMXboxSeriesXSOptions_Model.m_option_xboxseriesxs_publisher_display_name)
            {
               this.m_option_xboxseriesxs_publisher_display_name = pGMXboxSeriesXSOptions_Model.m_option_xboxseriesxs_publisher_display_name;
               if (_sendEvents) { Throw_OnChange("option_xboxseriesxs_publisher_display_name"); }
            }
            // BuildVersion uses its != operator here. With no overload that means reference
            // inequality, so two equal-looking versions in separate objects still copy and fire an
            // event.
            if (this.m_option_xboxseriesxs_version != pGMXboxSeriesXSOptions_Model.m_option_xboxseriesxs_version)
            {
               this.m_option_xboxseriesxs_version = pGMXboxSeriesXSOptions_Model.m_option_xboxseriesxs_version;
               if (_sendEvents) { Throw_OnChange("option_xboxseriesxs_version"); }
            }
            if (this.m_option_xboxseriesxs_product_id != pGMXboxSeriesXSOptions_Model.m_option_xboxseriesxs_product_id)
            {
               this.m_option_xboxseriesxs_product_id = pGMXboxSeriesXSOptions_Model.m_option_xboxseriesxs_product_id;
               if (_sendEvents) { Throw_OnChange("option_xboxseriesxs_product_id"); }
            }
            if (this.m_option_xboxseriesxs_title_id != pGMXboxSeriesXSOptions_Model.m_option_xboxseriesxs_title_id)
            {
               this.m_option_xboxseriesxs_title_id = pGMXboxSeriesXSOptions_Model.m_option_xboxseriesxs_title_id;
               if (_sendEvents) { Throw_OnChange("option_xboxseriesxs_title_id"); }
            }
            if (this.m_option_xboxseriesxs_service_config_id != pGMXboxSeriesXSOptions_Model.m_option_xboxseriesxs_service_config_id)
            {
               this.m_option_xboxseriesxs_service_config_id = pGMXboxSeriesXSOptions_Model.m_option_xboxseriesxs_service_config_id;
               if (_sendEvents) { Throw_OnChange("option_xboxseriesxs_service_config_id"); }
            }
            if (this.m_option_xboxseriesxs_program_id != pGMXboxSeriesXSOptions_Model.m_option_xboxseriesxs_program_id)
            {
               this.m_option_xboxseriesxs_program_id = pGMXboxSeriesXSOptions_Model.m_option_xboxseriesxs_program_id;
               if (_sendEvents) { Throw_OnChange("option_xboxseriesxs_program_id"); }
            }
            if (this.m_option_xboxseriesxs_store_id != pGMXboxSeriesXSOptions_Model.m_option_xboxseriesxs_store_id)
            {
               this.m_option_xboxseriesxs_store_id = pGMXboxSeriesXSOptions_Model.m_option_xboxseriesxs_store_id;
               if (_sendEvents) { Throw_OnChange("option_xboxseriesxs_store_id"); }
            }
            if (this.m_option_xboxseriesxs_msaappid != pGMXboxSeriesXSOptions_Model.m_option_xboxseriesxs_msaappid)
            {
               this.m_option_xboxseriesxs_msaappid = pGMXboxSeriesXSOptions_Model.m_option_xboxseriesxs_msaappid;
               if (_sendEvents) { Throw_OnChange("option_xboxseriesxs_msaappid"); }
            }
            if (this.m_option_xboxseriesxs_content_id != pGMXboxSeriesXSOptions_Model.m_option_xboxseriesxs_content_id)
            {
               this.m_option_xboxseriesxs_content_id = pGMXboxSeriesXSOptions_Model.m_option_xboxseriesxs_content_id;
               if (_sendEvents) { Throw_OnChange("option_xboxseriesxs_content_id"); }
            }
            if (this.m_option_xboxseriesxs_ekbid != pGMXboxSeriesXSOptions_Model.m_option_xboxseriesxs_ekbid)
            {
               this.m_option_xboxseriesxs_ekbid = pGMXboxSeriesXSOptions_Model.m_option_xboxseriesxs_ekbid;
               if (_sendEvents) { Throw_OnChange("option_xboxseriesxs_ekbid"); }
            }
            if (this.m_option_xboxseriesxs_playfab_party_id != pGMXboxSeriesXSOptions_Model.m_option_xboxseriesxs_playfab_party_id)
            {
               this.m_option_xboxseriesxs_playfab_party_id = pGMXboxSeriesXSOptions_Model.m_option_xboxseriesxs_playfab_party_id;
               if (_sendEvents) { Throw_OnChange("option_xboxseriesxs_playfab_party_id"); }
            }
            if (this.m_option_xboxseriesxs_simplified_user_model != pGMXboxSeriesXSOptions_Model.m_option_xboxseriesxs_simplified_user_model)
            {
               this.m_option_xboxseriesxs_simplified_user_model = pGMXboxSeriesXSOptions_Model.m_option_xboxseriesxs_simplified_user_model;
               if (_sendEvents) { Throw_OnChange("option_xboxseriesxs_simplified_user_model"); }
            }
            if (this.m_option_xboxseriesxs_require_xbox_live != pGMXboxSeriesXSOptions_Model.m_option_xboxseriesxs_require_xbox_live)
            {
               this.m_option_xboxseriesxs_require_xbox_live = pGMXboxSeriesXSOptions_Model.m_option_xboxseriesxs_require_xbox_live;
               if (_sendEvents) { Throw_OnChange("option_xboxseriesxs_require_xbox_live"); }
            }
            if (this.m_option_xboxseriesxs_require_game_chat != pGMXboxSeriesXSOptions_Model.m_option_xboxseriesxs_require_game_chat)
            {
               this.m_option_xboxseriesxs_require_game_chat = pGMXboxSeriesXSOptions_Model.m_option_xboxseriesxs_require_game_chat;
               if (_sendEvents) { Throw_OnChange("option_xboxseriesxs_require_game_chat"); }
            }
            // Int comparison by value. For example, 4 against 4 skips and 4 against 8 copies and
            // announces.
            if (this.m_option_xboxseriesxs_game_chat_slots != pGMXboxSeriesXSOptions_Model.m_option_xboxseriesxs_game_chat_slots)
            {
               this.m_option_xboxseriesxs_game_chat_slots = pGMXboxSeriesXSOptions_Model.m_option_xboxseriesxs_game_chat_slots;
               if (_sendEvents) { Throw_OnChange("option_xboxseriesxs_game_chat_slots"); }
            }
            if (this.m_option_xboxseriesxs_require_audio_recording != pGMXboxSeriesXSOptions_Model.m_option_xboxseriesxs_require_audio_recording)
            {
               this.m_option_xboxseriesxs_require_audio_recording = pGMXboxSeriesXSOptions_Model.m_option_xboxseriesxs_require_audio_recording;
               if (_sendEvents) { Throw_OnChange("option_xboxseriesxs_require_audio_recording"); }
            }
            if (this.m_option_xboxseriesxs_stats_system != pGMXboxSeriesXSOptions_Model.m_option_xboxseriesxs_stats_system)
            {
               this.m_option_xboxseriesxs_stats_system = pGMXboxSeriesXSOptions_Model.m_option_xboxseriesxs_stats_system;
               if (_sendEvents) { Throw_OnChange("option_xboxseriesxs_stats_system"); }
            }
            if (this.m_option_xboxseriesxs_service_config_manifest != pGMXboxSeriesXSOptions_Model.m_option_xboxseriesxs_service_config_manifest)
            {
               this.m_option_xboxseriesxs_service_config_manifest = pGMXboxSeriesXSOptions_Model.m_option_xboxseriesxs_service_config_manifest;
               if (_sendEvents) { Throw_OnChange("option_xboxseriesxs_service_config_manifest"); }
            }
            if (this.m_option_xboxseriesxs_network_config_manifest != pGMXboxSeriesXSOptions_Model.m_option_xboxseriesxs_network_config_manifest)
            {
               this.m_option_xboxseriesxs_network_config_manifest = pGMXboxSeriesXSOptions_Model.m_option_xboxseriesxs_network_config_manifest;
               if (_sendEvents) { Throw_OnChange("option_xboxseriesxs_network_config_manifest"); }
            }
            if (this.m_option_xboxseriesxs_splash_screen != pGMXboxSeriesXSOptions_Model.m_option_xboxseriesxs_splash_screen)
            {
               this.m_option_xboxseriesxs_splash_screen = pGMXboxSeriesXSOptions_Model.m_option_xboxseriesxs_splash_screen;
               if (_sendEvents) { Throw_OnChange("option_xboxseriesxs_splash_screen"); }
            }
            // Colour fields, like the version, use the type's own != operator. The assignment
            // makes both models point to the same Colour if Colour is a reference type.
            if (this.m_option_xboxseriesxs_splash_screen_colour != pGMXboxSeriesXSOptions_Model.m_option_xboxseriesxs_splash_screen_colour)
            {
               this.m_option_xboxseriesxs_splash_screen_colour = pGMXboxSeriesXSOptions_Model.m_option_xboxseriesxs_splash_screen_colour;
               if (_sendEvents) { Throw_OnChange("option_xboxseriesxs_splash_screen_colour"); }
            }
            if (this.m_option_xboxseriesxs_logo_store != pGMXboxSeriesXSOptions_Model.m_option_xboxseriesxs_logo_store)
            {
               this.m_option_xboxseriesxs_logo_store = pGMXboxSeriesXSOptions_Model.m_option_xboxseriesxs_logo_store;
               if (_sendEvents) { Throw_OnChange("option_xboxseriesxs_logo_store"); }
            }
            if (this.m_option_xboxseriesxs_logo_small != pGMXboxSeriesXSOptions_Model.m_option_xboxseriesxs_logo_small)
            {
               this.m_option_xboxseriesxs_logo_small = pGMXboxSeriesXSOptions_Model.m_option_xboxseriesxs_logo_small;
               if (_sendEvents) { Throw_OnChange("option_xboxseriesxs_logo_small"); }
            }
            if (this.m_option_xboxseriesxs_logo_medium != pGMXboxSeriesXSOptions_Model.m_option_xboxseriesxs_logo_medium)
            {
               this.m_option_xboxseriesxs_logo_medium = pGMXboxSeriesXSOptions_Model.m_option_xboxseriesxs_logo_medium;
               if (_sendEvents) { Throw_OnChange("option_xboxseriesxs_logo_medium"); }
            }
            if (this.m_option_xboxseriesxs_logo_large != pGMXboxSeriesXSOptions_Model.m_option_xboxseriesxs_logo_large)
            {
               this.m_option_xboxseriesxs_logo_large = pGMXboxSeriesXSOptions_Model.m_option_xboxseriesxs_logo_large;
               if (_sendEvents) { Throw_OnChange("option_xboxseriesxs_logo_large"); }
            }
            if (this.m_option_xboxseriesxs_logo_background_colour != pGMXboxSeriesXSOptions_Model.m_option_xboxseriesxs_logo_background_colour)
            {
               this.m_option_xboxseriesxs_logo_background_colour = pGMXboxSeriesXSOptions_Model.m_option_xboxseriesxs_logo_background_colour;
               if (_sendEvents) { Throw_OnChange("option_xboxseriesxs_logo_background_colour"); }
            }
            if (this.m_option_xboxseriesxs_foreground_text != pGMXboxSeriesXSOptions_Model.m_option_xboxseriesxs_foreground_text)
            {
               this.m_option_xboxseriesxs_foreground_text = pGMXboxSeriesXSOptions_Model.m_option_xboxseriesxs_foreground_text;
               if (_sendEvents) { Throw_OnChange("option_xboxseriesxs_foreground_text"); }
            }
            if (this.m_option_xboxseriesxs_interpolate_pixels != pGMXboxSeriesXSOptions_Model.m_option_xboxseriesxs_interpolate_pixels)
            {
               this.m_option_xboxseriesxs_interpolate_pixels = pGMXboxSeriesXSOptions_Model.m_option_xboxseriesxs_interpolate_pixels;
               if (_sendEvents) { Throw_OnChange("option_xboxseriesxs_interpolate_pixels"); }
            }
            if (this.m_option_xboxseriesxs_scale != pGMXboxSeriesXSOptions_Model.m_option_xboxseriesxs_scale)
            {
               this.m_option_xboxseriesxs_scale = pGMXboxSeriesXSOptions_Model.m_option_xboxseriesxs_scale;
               if (_sendEvents) { Throw_OnChange("option_xboxseriesxs_scale"); }
            }
            if (this.m_option_xboxseriesxs_texture_page != pGMXboxSeriesXSOptions_Model.m_option_xboxseriesxs_texture_page)
            {
               this.m_option_xboxseriesxs_texture_page = pGMXboxSeriesXSOptions_Model.m_option_xboxseriesxs_texture_page;
               if (_sendEvents) { Throw_OnChange("option_xboxseriesxs_texture_page"); }
            }
            if (this.m_option_xboxseriesxs_support_4k_one_x != pGMXboxSeriesXSOptions_Model.m_option_xboxseriesxs_support_4k_one_x)
            {
               this.m_option_xboxseriesxs_support_4k_one_x = pGMXboxSeriesXSOptions_Model.m_option_xboxseriesxs_support_4k_one_x;
               if (_sendEvents) { Throw_OnChange("option_xboxseriesxs_support_4k_one_x"); }
            }
            if (this.m_option_xboxseriesxs_support_4k_one_s != pGMXboxSeriesXSOptions_Model.m_option_xboxseriesxs_support_4k_one_s)
            {
               this.m_option_xboxseriesxs_support_4k_one_s = pGMXboxSeriesXSOptions_Model.m_option_xboxseriesxs_support_4k_one_s;
               if (_sendEvents) { Throw_OnChange("option_xboxseriesxs_support_4k_one_s"); }
            }
            // The last field checked. Events fire in field order, so listeners see display name
            // first and languages last.
            if (this.m_option_xboxseriesxs_languages != pGMXboxSeriesXSOptions_Model.m_option_xboxseriesxs_languages)
            {
               this.m_option_xboxseriesxs_languages = pGMXboxSeriesXSOptions_Model.m_option_xboxseriesxs_languages;
               if (_sendEvents) { Throw_OnChange("option_xboxseriesxs_languages"); }
            }
         }
      }
      /// <summary>
      /// Same field-by-field overwrite as Copy, but each change is appended to _changeList instead
      /// of raising an event, leaving the caller to decide when to announce.
      /// </summary>
      internal override void OverwriteWithModel(ModelBase _copyModel, List<ModelPropertyChange> _changeList)
      {
         // The base overwrite runs first and may add its own entries to the same list before this
         // type's entries.
         base.OverwriteWithModel(_copyModel, _changeList);
         // A source of another type leaves only the base overwrite in effect.
         GMXboxSeriesXSOptions_Model pGMXboxSeriesXSOptions_Model = _copyModel as GMXboxSeriesXSOptions_Model;
         // _changeList is used only inside this block. A null list fails only if some field here
         // actually differs.
         if (pGMXboxSeriesXSOptions_Model != null)
         {
            // An unchanged field adds nothing. The list ends up holding one entry per option that
            // really changed, in field order.
            if (this.m_option_xboxseriesxs_display_name != pGMXboxSeriesXSOptions_Model.m_option_xboxseriesxs_display_name)
            {
               this.m_option_xboxseriesxs_display_name = pGMXboxSeriesXSOptions_Model.m_option_xboxseriesxs_display_name;
               // Each entry pairs this model with the property name, using the same string that
               // Throw_OnChange would receive.
               _changeList.Add(new ModelPropertyChange(this, "option_xboxseriesxs_display_name"));
            }
            if (this.m_option_xboxseriesxs_description != pGMXboxSeriesXSOptions_Model.m_option_xboxseriesxs_description)
            {
               this.m_option_xboxseriesxs_description = pGMXboxSeriesXSOptions_Model.m_option_xboxseriesxs_description;
               _changeList.Add(new ModelPropertyChange(this, "option_xboxseriesxs_description"));
            }
            if (this.m_option_xboxseriesxs_publisher != pGMXboxSeriesXSOptions_Model.m_option_xboxseriesxs_publisher)
            {
               this.m_option_xboxseriesxs_publisher = pGMXboxSeriesXSOptions_Model.m_option_xboxseriesxs_publisher;
               _changeList.Add(new ModelPropertyChange(this, "option_xboxseriesxs_publisher"));
            }
            if (this.m_option_xboxseriesxs_publisher_display_name != pGMXboxSeriesXSOptions_Model.m_option_xboxseriesxs_publisher_display_name)
            {
               this.m_option_xboxseriesxs_publisher_display_name = pGMXboxSeriesXSOptions_Model.m_option_xboxseriesxs_publisher_display_name;
               _changeList.Add(new ModelPropertyChange(this, "option_xboxseriesxs_publisher_display_name"));
            }
            // The version field is compared with != here too, so the same reference-equality case
            // as in Copy can add an entry.
            if (this.m_option_xboxseriesxs_version != pGMXboxSeriesXSOptions_Model.m_option_xboxseriesxs_version)
            {
               this.m_option_xboxseriesxs_version = pGMXboxSeriesXSOptions_Model.m_option_xboxseriesxs_version;
               _changeList.Add(new ModelPropertyChange(this, "option_xboxseriesxs_version"));
            }
            if (this.m_option_xboxseriesxs_product_id != pGMXboxSeriesXSOptions_Model.m_option_xboxseriesxs_product_id)
            {
               this.m_option_xboxseriesxs_product_id = pGMXboxSeriesXSOptions_Model.m_option_xboxseriesxs_product_id;
               _changeList.Add(new ModelPropertyChange(this, "option_xboxseriesxs_product_id"));
            }
            if (this.m_option_xboxseriesxs_title_id != pGMXboxSeriesXSOptions_Model.m_option_xboxseriesxs_title_id)
            {
               this.m_option_xboxseriesxs_title_id = pGMXboxSeriesXSOptions_Model.m_option_xboxseriesxs_title_id;
               _changeList.Add(new ModelPropertyChange(this, "option_xboxseriesxs_title_id"));
            }
            if (this.m_option_xboxseriesxs_service_config_id != pGMXboxSeriesXSOptions_Model.m_option_xboxseriesxs_service_config_id)
            {
               this.m_option_xboxseriesxs_service_config_id = pGMXboxSeriesXSOptions_Model.m_option_xboxseriesxs_service_config_id;
               _changeList.Add(new ModelPropertyChange(this, "option_xboxseriesxs_service_config_id"));
            }
            if (this.m_option_xboxseriesxs_program_id != pGMXboxSeriesXSOptions_Model.m_option_xboxseriesxs_program_id)
            {
               this.m_option_xboxseriesxs_program_id = pGMXboxSeriesXSOptions_Model.m_option_xboxseriesxs_program_id;
               _changeList.Add(new ModelPropertyChange(this, "option_xboxseriesxs_program_id"));
            }
            if (this.m_option_xboxseriesxs_store_id != pGMXboxSeriesXSOptions_Model.m_option_xboxseriesxs_store_id)
            {
               this.m_option_xboxseriesxs_store_id = pGMXboxSeriesXSOptions_Model.m_option_xboxseriesxs_store_id;
               _changeList.Add(new ModelPropertyChange(this, "option_xboxseriesxs_store_id"));
            }
            if (this.m_option_xboxseriesxs_msaappid != pGMXboxSeriesXSOptions_Model.m_option_xboxseriesxs_msaappid)
            {
               this.m_option_xboxseriesxs_msaappid = pGMXboxSeriesXSOptions_Model.m_option_xboxseriesxs_msaappid;
               _changeList.Add(new ModelPropertyChange(this, "option_xboxseriesxs_msaappid"));
            }
            if (this.m_option_xboxseriesxs_content_id != pGMXboxSeriesXSOptions_Model.m_option_xboxseriesxs_content_id)
            {
               this.m_option_xboxseriesxs_content_id = pGMXboxSeriesXSOptions_Model.m_option_xboxseriesxs_content_id;
               _changeList.Add(new ModelPropertyChange(this, "option_xboxseriesxs_content_id"));
            }
            if (this.m_option_xboxseriesxs_ekbid != pGMXboxSeriesXSOptions_Model.m_option_xboxseriesxs_ekbid)
            {
               this.m_option_xboxseriesxs_ekbid = pGMXboxSeriesXSOptions_Model.m_option_xboxseriesxs_ekbid;
               _changeList.Add(new ModelPropertyChange(this, "option_xboxseriesxs_ekbid"));
            }
            if (this.m_option_xboxseriesxs_playfab_party_id != pGMXboxSeriesXSOptions_Model.m_option_xboxseriesxs_playfab_party_id)
            {
               this.m_option_xboxseriesxs_playfab_party_id = pGMXboxSeriesXSOptions_Model.m_option_xboxseriesxs_playfab_party_id;
               _changeList.Add(new ModelPropertyChange(this, "option_xboxseriesxs_playfab_party_id"));
            }
            if (this.m_option_xboxseriesxs_simplified_user_model != pGMXboxSeriesXSOptions_Model.m_option_xboxseriesxs_simplified_user_model)
            {
               this.m_option_xboxseriesxs_simplified_user_model = pGMXboxSeriesXSOptions_Model.m_option_xboxseriesxs_simplified_user_model;
               _changeList.Add(new ModelPropertyChange(this, "option_xboxseriesxs_simplified_user_model"));
            }
            if (this.m_option_xboxseriesxs_require_xbox_live != pGMXboxSeriesXSOptions_Model.m_option_xboxseriesxs_require_xbox_live)
            {
               this.m_option_xboxseriesxs_require_xbox_live = pGMXboxSeriesXSOptions_Model.m_option_xboxseriesxs_require_xbox_live;
               _changeList.Add(new ModelPropertyChange(this, "option_xboxseriesxs_require_xbox_live"));
            }
            if (this.m_option_xboxseriesxs_require_game_chat != pGMXboxSeriesXSOptions_Model.m_option_xboxseriesxs_require_game_chat)
            {
               this.m_option_xboxseriesxs_require_game_chat = pGMXboxSeriesXSOptions_Model.m_option_xboxseriesxs_require_game_chat;
               _changeList.Add(new ModelPropertyChange(this, "option_xboxseriesxs_require_game_chat"));
            }
            if (this.m_option_xboxseriesxs_game_chat_slots != pGMXboxSeriesXSOptions_Model.m_option_xboxseriesxs_game_chat_slots)
            {
               this.m_option_xboxseriesxs_game_chat_slots = pGMXboxSeriesXSOptions_Model.m_option_xboxseriesxs_game_chat_slots;
               _changeList.Add(new ModelPropertyChange(this, "option_xboxseriesxs_game_chat_slots"));
            }
            if (this.m_option_xboxseriesxs_require_audio_recording != pGMXboxSeriesXSOptions_Model.m_option_xboxseriesxs_require_audio_recording)
            {
               this.m_option_xboxseriesxs_require_audio_recording = pGMXboxSeriesXSOptions_Model.m_option_xboxseriesxs_require_audio_recording;
               _changeList.Add(new ModelPropertyChange(this, "option_xboxseriesxs_require_audio_recording"));
            }
            if (this.m_option_xboxseriesxs_stats_system != pGMXboxSeriesXSOptions_Model.m_option_xboxseriesxs_stats_system)
            {
               this.m_option_xboxseriesxs_stats_system = pGMXboxSeriesXSOptions_Model.m_option_xboxseriesxs_stats_system;
               _changeList.Add(new ModelPropertyChange(this, "option_xboxseriesxs_stats_system"));
            }
            if (this.m_option_xboxseriesxs_service_config_manifest != pGMXboxSeriesXSOptions_Model.m_option_xboxseriesxs_service_config_manifest)
            {
               this.m_option_xboxseriesxs_service_config_manifest = pGMXboxSeriesXSOptions_Model.m_option_xboxseriesxs_service_config_manifest;
               _changeList.Add(new ModelPropertyChange(this, "option_xboxseriesxs_service_config_manifest"));
            }
            if (this.m_option_xboxseriesxs_network_config_manifest != pGMXboxSeriesXSOptions_Model.m_option_xboxseriesxs_network_config_manifest)
            {
               this.m_option_xboxseriesxs_network_config_manifest = pGMXboxSeriesXSOptions_Model.m_option_xboxseriesxs_network_config_manifest;
               _changeList.Add(new ModelPropertyChange(this, "option_xboxseriesxs_network_config_manifest"));
            }
            if (this.m_option_xboxseriesxs_splash_screen != pGMXboxSeriesXSOptions_Model.m_option_xboxseriesxs_splash_screen)
            {
               this.m_option_xboxseriesxs_splash_screen = pGMXboxSeriesXSOptions_Model.m_option_xboxseriesxs_splash_screen;
               _changeList.Add(new ModelPropertyChange(this, "option_xboxseriesxs_splash_screen"));
            }
            if (this.m_option_xboxseriesxs_splash_screen_colour != pGMXboxSeriesXSOptions_Model.m_option_xboxseriesxs_splash_screen_colour)
            {
               this.m_option_xboxseriesxs_splash_screen_colour = pGMXboxSeriesXSOptions_Model.m_option_xboxseriesxs_splash_screen_colour;
               _changeList.Add(new ModelPropertyChange(this, "option_xboxseriesxs_splash_screen_colour"));
            }
            if (this.m_option_xboxseriesxs_logo_store != pGMXboxSeriesXSOptions_Model.m_option_xboxseriesxs_logo_store)
            {
               this.m_option_xboxseriesxs_logo_store = pGMXboxSeriesXSOptions_Model.m_option_xboxseriesxs_logo_store;
               _changeList.Add(new ModelPropertyChange(this, "option_xboxseriesxs_logo_store"));
            }
            if (this.m_option_xboxseriesxs_logo_small != pGMXboxSeriesXSOptions_Model.m_option_xboxseriesxs_logo_small)
            {
               this.m_option_xboxseriesxs_logo_small = pGMXboxSeriesXSOptions_Model.m_option_xboxseriesxs_logo_small;
               _changeList.Add(new ModelPropertyChange(this, "option_xboxseriesxs_logo_small"));
            }
            if (this.m_option_xboxseriesxs_logo_medium != pGMXboxSeriesXSOptions_Model.m_option_xboxseriesxs_logo_medium)
            {
               this.m_option_xboxseriesxs_logo_medium = pGMXboxSeriesXSOptions_Model.m_option_xboxseriesxs_logo_medium;
               _changeList.Add(new ModelPropertyChange(this, "option_xboxseriesxs_logo_medium"));
            }
            if (this.m_option_xboxseriesxs_logo_large != pGMXboxSeriesXSOptions_Model.m_option_xboxseriesxs_logo_large)
            {
               this.m_option_xboxseriesxs_logo_large = pGMXboxSeriesXSOptions_Model.m_option_xboxseriesxs_logo_large;
               _changeList.Add(new ModelPropertyChange(this, "option_xboxseriesxs_logo_large"));
            }
            if (this.m_option_xboxseriesxs_logo_background_colour != pGMXboxSeriesXSOptions_Model.m_option_xboxseriesxs_logo_background_colour)
            {
               this.m_option_xboxseriesxs_logo_background_colour = pGMXboxSeriesXSOptions_Model.m_option_xboxseriesxs_logo_background_colour;
               _changeList.Add(new ModelPropertyChange(this, "option_xboxseriesxs_logo_background_colour"));
            }
            if (this.m_option_xboxseriesxs_foreground_text != pGMXboxSeriesXSOptions_Model.m_option_xboxseriesxs_foreground_text)
            {
               this.m_option_xboxseriesxs_foreground_text = pGMXboxSeriesXSOptions_Model.m_option_xboxseriesxs_foreground_text;
               _changeList.Add(new ModelPropertyChange(this, "option_xboxseriesxs_foreground_text"));
            }
            if (this.m_option_xboxseriesxs_interpolate_pixels != pGMXboxSeriesXSOptions_Model.m_option_xboxseriesxs_interpolate_pixels)
            {
               this.m_option_xboxseriesxs_interpolate_pixels = pGMXboxSeriesXSOptions_Model.m_option_xboxseriesxs_interpolate_pixels;
               _changeList.Add(new ModelPropertyChange(this, "option_xboxseriesxs_interpolate_pixels"));
            }
            if (this.m_option_xboxseriesxs_scale != pGMXboxSeriesXSOptions_Model.m_option_xboxseriesxs_scale)
            {
               this.m_option_xboxseriesxs_scale = pGMXboxSeriesXSOptions_Model.m_option_xboxseriesxs_scale;
               _changeList.Add(new ModelPropertyChange(this, "option_xboxseriesxs_scale"));
            }
            if (this.m_option_xboxseriesxs_texture_page != pGMXboxSeriesXSOptions_Model.m_option_xboxseriesxs_texture_page)
            {
               this.m_option_xboxseriesxs_texture_page = pGMXboxSeriesXSOptions_Model.m_option_xboxseriesxs_texture_page;
               _changeList.Add(new ModelPropertyChange(this, "option_xboxseriesxs_texture_page"));
            }
            if (this.m_option_xboxseriesxs_support_4k_one_x != pGMXboxSeriesXSOptions_Model.m_option_xboxseriesxs_support_4k_one_x)
            {
               this.m_option_xboxseriesxs_support_4k_one_x = pGMXboxSeriesXSOptions_Model.m_option_xboxseriesxs_support_4k_one_x;
               _changeList.Add(new ModelPropertyChange(this, "option_xboxseriesxs_support_4k_one_x"));
            }
            if (this.m_option_xboxseriesxs_support_4k_one_s != pGMXboxSeriesXSOptions_Model.m_option_xboxseriesxs_support_4k_one_s)
            {
               this.m_option_xboxseriesxs_support_4k_one_s = pGMXboxSeriesXSOptions_Model.m_option_xboxseriesxs_support_4k_one_s;
               _changeList.Add(new ModelPropertyChange(this, "option_xboxseriesxs_support_4k_one_s"));
            }
            // The last option checked. Any new option field needs a matching block here and in
            // Copy, or it will not be carried over.
            if (this.m_option_xboxseriesxs_languages != pGMXboxSeriesXSOptions_Model.m_option_xboxseriesxs_languages)
            {
               this.m_option_xboxseriesxs_languages = pGMXboxSeriesXSOptions_Model.m_option_xboxseriesxs_languages;
               _changeList.Add(new ModelPropertyChange(this, "option_xboxseriesxs_languages"));
            }
         }
      }
      /// <summary>
      /// Adds no sub-models of its own. The base list is returned unchanged.
      /// </summary>
      public override List<ModelBase> AllSubMVCModels()
      {
         List<ModelBase> results = base.AllSubMVCModels();
         return results;
      }
      /// <summary>
      /// Called by the controller getter only when m_controller is null. CreateAccess gets the
      /// concrete controller type.
      /// </summary>
      protected override void CreateController()
      {
         m_controller = CreateAccess(typeof(GMXboxSeriesXSOptions_Controller));
      }
      /// <summary>
      /// Called by the view getter when m_view is null. The instance it returns is cached in
      /// m_view.
      /// </summary>
      protected override void CreateView()
      {
         m_view = CreateAccess(typeof(GMXboxSeriesXSOptions_View));
      }
      /// <summary>
      /// These three overrides only forward to the base, since this model holds no references to
      /// other MVC objects.
      /// </summary>
      internal override void DeleteMVCObjectReferences() { base.DeleteMVCObjectReferences(); }
      internal override void DestroyMVCObjectReferences() { base.DestroyMVCObjectReferences(); }
      internal override void DisposeMVCObjectReferences() { base.DisposeMVCObjectReferences(); }
      /// <summary>
      /// There are no collection options in this model, so pushing a config affects only base
      /// collections.
      /// </summary>
      internal override void PushConfig_Collections(string _configName)
      {
         base.PushConfig_Collections(_configName);
      }
      /// <summary>
      /// Mirrors PushConfig_Collections and only unwinds the base collections.
      /// </summary>
      internal override void PopConfig_Collections()
      {
         base.PopConfig_Collections();
      }
      /// <summary>
      /// Left empty because this model has no sub-models to pass the config call to.
      /// </summary>
      protected override void MVCConfigsFunction(System.Reflection.MethodBase _method, object[] _params)
      {
      }
      /// <summary>
      /// Empty: no sub-model deltas are added to _configDeltas by this type.
      /// </summary>
      protected override void AddSubMVCDeltas(Dictionary<string, Dictionary<Guid, ConfigDelta>> _configDeltas)
      {
      }
      /// <summary>
      /// Refills blank image paths through the property setters, so each reset is skipped on a
      /// locked or deleted model and raises a change event otherwise.
      /// </summary>
      public override void Finalise()
      {
         // IsNullOrWhiteSpace treats null, "" and "   " alike. For example, "   " becomes the
         // default splash screen path.
         if (string.IsNullOrWhiteSpace(this.option_xboxseriesxs_splash_screen))
         {
            // Going through the setter rather than the field keeps config storage and change
            // events consistent with user edits.
            this.option_xboxseriesxs_splash_screen = "${base_options_dir}\\xboxseriesxs\\SplashScreen.png";
         }
         if (string.IsNullOrWhiteSpace(this.option_xboxseriesxs_logo_store))
         {
            this.option_xboxseriesxs_logo_store = "${base_options_dir}\\xboxseriesxs\\logos\\StoreLogo.png";
         }
         if (string.IsNullOrWhiteSpace(this.option_xboxseriesxs_logo_small))
         {
            this.option_xboxseriesxs_logo_small = "${base_options_dir}\\xboxseriesxs\\logos\\SmallLogo.png";
         }
         if (string.IsNullOrWhiteSpace(this.option_xboxseriesxs_logo_medium))
         {
            this.option_xboxseriesxs_logo_medium = "${base_options_dir}\\xboxseriesxs\\logos\\Logo.png";
         }
         if (string.IsNullOrWhiteSpace(this.option_xboxseriesxs_logo_large))
         {
            this.option_xboxseriesxs_logo_large = "${base_options_dir}\\xboxseriesxs\\logos\\LargeLogo.png";
         }
         // The base Finalise runs after the defaults are in place, so it sees the repaired paths.
         base.Finalise();
      }
      /// <summary>
      /// Repairs values left over from older saves, then calls the base version last. Every reset
      /// uses the property setters, so a locked model keeps its values.
      /// </summary>
      public override void FixDeprecatedValues()
      {
         // Null or "" gets the default program id. A whitespace-only id stays as it is.
         if (string.IsNullOrEmpty(this.option_xboxseriesxs_program_id))
         {
            this.option_xboxseriesxs_program_id = "ExactName.InPartnerCenter";
         }
         // Only exactly 0 is treated as unset. For example, 0 becomes 4, while -1 or 12 is kept.
         if (this.option_xboxseriesxs_game_chat_slots == 0)
         {
            this.option_xboxseriesxs_game_chat_slots = 4;
         }
         // The existence check blocks on wait(). Only a FileNotFound result resets the path; any
         // other FileError, or a found file, leaves the stored path as it is.
         if (FileError.FileNotFound == SolbeTec.FileAPI.FileSystem.FileExists(option_xboxseriesxs_splash_screen, null, null).wait())
         {
            // The fallback is the same placeholder path as the field default. Whether that path
            // exists is not checked again here.
            this.option_xboxseriesxs_splash_screen = "${base_options_dir}\\xboxseriesxs\\SplashScreen.png";
         }
         // Same blocking check for the store logo. The four logo checks run one after another.
         if (FileError.FileNotFound == SolbeTec.FileAPI.FileSystem.FileExists(option_xboxseriesxs_logo_store, null, null).wait())
         {
            this.option_xboxseriesxs_logo_store = "${base_options_dir}\\xboxseriesxs\\logos\\StoreLogo.png";
         }
         if (FileError.FileNotFound == SolbeTec.FileAPI.FileSystem.FileExists(option_xboxseriesxs_logo_small, null, null).wait())
         {
            this.option_xboxseriesxs_logo_small = "${base_options_dir}\\xboxseriesxs\\logos\\SmallLogo.png";
         }
         if (FileError.FileNotFound == SolbeTec.FileAPI.FileSystem.FileExists(option_xboxseriesxs_logo_medium, null, null).wait())
         {
            this.option_xboxseriesxs_logo_medium = "${base_options_dir}\\xboxseriesxs\\logos\\Logo.png";
         }
         if (FileError.FileNotFound == SolbeTec.FileAPI.FileSystem.FileExists(option_xboxseriesxs_logo_large, null, null).wait())
         {
            this.option_xboxseriesxs_logo_large = "${base_options_dir}\\xboxseriesxs\\logos\\LargeLogo.png";
         }
         // The base repair runs after this type's values are fixed.
         base.FixDeprecatedValues();
      }
      /// <summary>
      /// `new` hides the base Clone, so this typed version runs only through a reference of this
      /// class type. The cast throws InvalidCastException if the base returns another model type.
      /// </summary>
      public new GMXboxSeriesXSOptions_Model Clone()
      {
         return (GMXboxSeriesXSOptions_Model)base.Clone();
      }
   }
}
