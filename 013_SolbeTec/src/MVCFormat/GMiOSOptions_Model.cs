/*
 * Holds the iOS option values of a model: app naming, build version, output folder, team id,
 * orientation flags, device choice, icon and launch-screen image paths, splash colour, and texture
 * and scale settings. Each setting is a private field with an initial default, exposed through a
 * [DataMember] property. The getter reads through GetConfigProperty. The setter, when the model is
 * neither locked nor deleted and the value really changes, stores through SetConfigProperty and
 * raises Throw_OnChange. Copy and OverwriteWithModel pull raw field values from another instance
 * and report each differing field as an event or as a ModelPropertyChange. Finalise and
 * FixDeprecatedValues replace null, blank or not-found values with defaults, and controller and
 * view objects are created on first access.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using Core.CoreOS.FileAPI;
using Newtonsoft.Json.Linq;
using SolbeTec.Core;
using SolbeTec.Core.Utils;
using SolbeTec.FileAPI;
using SolbeTec.MVC;
using SolbeTec.MVCFormat;

namespace SolbeTec.MVCFormat
{
    /// <summary>
    /// Under data-contract serialization only members marked [DataMember] are written. The m_
    /// backing fields carry no such mark, so they travel only through the public properties below
    /// and the accessor logic those properties run.
    /// </summary>
    [DataContract]
    public class GMiOSOptions_Model : GMOptionsBase_Model
    {
        /// <summary>
        /// Backing fields hold this model's local values and start at the defaults shown. Readers
        /// should go through the matching properties, because the getters return whatever
        /// GetConfigProperty yields for the property name, which need not be the bare field.
        /// </summary>
        string m_option_ios_display_name = "Created with GameMaker Studio 2";
        /// <summary>
        /// The default bundle name is plain text; nothing in this file checks its format when a new
        /// value is set.
        /// </summary>
        string m_option_ios_bundle_name = "com.company.game";

        /// <summary>
        /// Each model instance gets its own BuildVersion object from the field initialiser, so a
        /// freshly constructed model never starts with a null version.
        /// </summary>
        BuildVersion m_option_ios_version = new BuildVersion();
        /// <summary>
        /// The default output folder begins with "~". Finalise replaces a null value with an empty
        /// string, not with this default.
        /// </summary>
        string m_option_ios_output_dir = "~/gamemakerstudio2";
        /// <summary>
        /// Starts empty. No code in this file fills it in or checks it.
        /// </summary>
        string m_option_ios_team_id = "";

        /// <summary>
        /// All four orientation flags start true, so a new model allows every orientation until one
        /// is switched off.
        /// </summary>
        bool m_option_ios_orientation_portrait = true;
        bool m_option_ios_orientation_portrait_flipped = true;
        bool m_option_ios_orientation_landscape = true;
        bool m_option_ios_orientation_landscape_flipped = true;

        /// <summary>
        /// Stored as a plain int whose values are not interpreted anywhere in this file; the
        /// default is 2.
        /// </summary>
        int m_option_ios_devices = 2;
        bool m_option_ios_defer_home_indicator = false;

        /// <summary>
        /// Icon paths begin with the "${base_options_dir}" placeholder and use backslash
        /// separators, written here as escaped "\\" pairs. Nothing in this file expands the
        /// placeholder or checks that these icon files exist.
        /// </summary>
        string m_option_ios_icon_iphone_app_120 = "${base_options_dir}\\ios\\icons\\app\\iphone_120.png";
        string m_option_ios_icon_iphone_app_180 = "${base_options_dir}\\ios\\icons\\app\\iphone_180.png";
        string m_option_ios_icon_ipad_app_76 = "${base_options_dir}\\ios\\icons\\app\\ipad_76.png";
        string m_option_ios_icon_ipad_app_152 = "${base_options_dir}\\ios\\icons\\app\\ipad_152.png";
        string m_option_ios_icon_ipad_pro_app_167 = "${base_options_dir}\\ios\\icons\\app\\ipad_pro_167.png";
        string m_option_ios_icon_iphone_notification_40 = "${base_options_dir}\\ios\\icons\\notification\\iphone_40.png";
        string m_option_ios_icon_iphone_notification_60 = "${base_options_dir}\\ios\\icons\\notification\\iphone_60.png";
        string m_option_ios_icon_ipad_notification_20 = "${base_options_dir}\\ios\\icons\\notification\\ipad_20.png";
        string m_option_ios_icon_ipad_notification_40 = "${base_options_dir}\\ios\\icons\\notification\\ipad_40.png";
        string m_option_ios_icon_iphone_spotlight_80 = "${base_options_dir}\\ios\\icons\\spotlight\\iphone_80.png";
        string m_option_ios_icon_iphone_spotlight_120 = "${base_options_dir}\\ios\\icons\\spotlight\\iphone_120.png";
        string m_option_ios_icon_ipad_spotlight_40 = "${base_options_dir}\\ios\\icons\\spotlight\\ipad_40.png";
        string m_option_ios_icon_ipad_spotlight_80 = "${base_options_dir}\\ios\\icons\\spotlight\\ipad_80.png";
        string m_option_ios_icon_iphone_settings_58 = "${base_options_dir}\\ios\\icons\\settings\\iphone_58.png";
        string m_option_ios_icon_iphone_settings_87 = "${base_options_dir}\\ios\\icons\\settings\\iphone_87.png";
        string m_option_ios_icon_ipad_settings_29 = "${base_options_dir}\\ios\\icons\\settings\\ipad_29.png";
        string m_option_ios_icon_ipad_settings_58 = "${base_options_dir}\\ios\\icons\\settings\\ipad_58.png";
        /// <summary>
        /// The last icon path in the set. Copy and OverwriteWithModel each list every icon field by
        /// hand, so a new icon field must be added to both methods as well.
        /// </summary>
        string m_option_ios_icon_itunes_artwork_1024 = "${base_options_dir}\\ios\\icons\\itunes\\itunes_1024.png";

        /// <summary>
        /// The initial colour is parsed from a hex-style string. Finalise uses a different
        /// fallback, a Colour built from uint.MaxValue, when this value is found null.
        /// </summary>
        Colour m_option_ios_splashscreen_background_colour = new Colour("#000000ff");
        /// <summary>
        /// These two launch-screen default paths are repeated word for word in Finalise and
        /// FixDeprecatedValues. A change to a default has to be made in all three places, or a
        /// reset will write a different path than a new model starts with.
        /// </summary>
        string m_option_ios_launchscreen_image = "${base_options_dir}\\ios\\splash\\launchscreen.png";
        string m_option_ios_launchscreen_image_landscape = "${base_options_dir}\\ios\\splash\\launchscreen-landscape.png";
        /// <summary>
        /// Integer option with default 0; its values carry no meaning inside this file.
        /// </summary>
        int m_option_ios_launchscreen_fill = 0;
        bool m_option_ios_interpolate_pixels = false;
        bool m_option_ios_half_ipad1_textures = false;
        /// <summary>
        /// Integer option with default 0, stored and copied as is.
        /// </summary>
        int m_option_ios_scale = 0;
        /// <summary>
        /// Texture page size is kept as text such as "2048x2048"; nothing here parses it into
        /// numbers.
        /// </summary>
        string m_option_ios_texture_page = "2048x2048";

        /// The version of the asset when first written
        internal static MVCVersion LatestMVCVersion => MVCVersion.Parse("1.0");

        // 'controller' and 'view' are accessor methods providing access to the MVC Controller and
        // View.  These methods are applicable to all MVC Models.
        public GMiOSOptions_Controller controller
        {
            // The controller is created lazily on the first read and kept in m_controller, so
            // every later read returns the same object.
            get
            {
                // If the Controller instance has not been created then create it...
                if (m_controller == null)
                {
                    // CreateController is overridden below to build the object through
                    // CreateAccess with the GMiOSOptions_Controller type.
                    this.CreateController();
                }
                // The 'as' cast returns null rather than throwing if m_controller holds an object
                // of some other type.
                return m_controller as GMiOSOptions_Controller;
            }
        }
        /// <summary>
        /// Works the same way as controller, but for the view object held in m_view.
        /// </summary>
        public GMiOSOptions_View view
        {
            // The first read builds the view; later reads reuse it until something else clears
            // m_view.
            get
            {
                if (m_view == null)
                {
                    // CreateView is overridden below to use CreateAccess with the
                    // GMiOSOptions_View type.
                    this.CreateView();
                }
                // Yields null instead of throwing when m_view is not a GMiOSOptions_View.
                return m_view as GMiOSOptions_View;
            }
        }

        /// <summary>
        /// Reports the base options type as the parent type. The value is fixed and does not depend
        /// on the instance.
        /// </summary>
        public Type parentType => typeof(GMOptionsBase_Model);
        /// <summary>
        /// Returns this same instance typed as the base options model, not a separate parent
        /// object.
        /// </summary>
        public GMOptionsBase_Model parent => this;

        /// <summary>
        /// Every property from here on follows one pattern: the getter passes the property name and
        /// backing field to GetConfigProperty, and the setter is guarded, stores through
        /// SetConfigProperty, then raises Throw_OnChange. The name handed to those calls comes from
        /// nameof, so renaming a property changes that name too.
        /// </summary>
        [DataMember]
        public string option_ios_display_name
        {
            // Whatever object GetConfigProperty returns is cast to string. A returned object of
            // another type would throw InvalidCastException here.
            get => (string)GetConfigProperty(nameof(option_ios_display_name), m_option_ios_display_name);
            set
            {
                // Three conditions must hold before anything changes: the model is not locked, not
                // deleted, and the new value differs from what the getter returns now. If any
                // fails the assignment is silently dropped with no event. For example, assigning
                // the same text the getter already returns stores nothing and notifies nobody.
                if (!m_locked && !m_deleted && !ComparePropertyValue(value, option_ios_display_name))
                {
                    // The backing field is passed by ref so SetConfigProperty can decide where the
                    // value lands. After this call the getter, not the field, is the reliable way
                    // to read it back.
                    SetConfigProperty<string>(nameof(option_ios_display_name), value, ref m_option_ios_display_name);
                    // The change event is raised only after the value has been stored, so
                    // listeners that read the property see the new value.
                    Throw_OnChange(nameof(option_ios_display_name));
                }
            }
        }
        /// <summary>
        /// The string handed to GetConfigProperty and SetConfigProperty comes from nameof. Copy and
        /// OverwriteWithModel, by contrast, use hand-written literals that would not follow a
        /// rename.
        /// </summary>
        [DataMember]
        public string option_ios_bundle_name
        {
            // The getter cast to string lets a null from GetConfigProperty pass through unchanged.
            get => (string)GetConfigProperty(nameof(option_ios_bundle_name), m_option_ios_bundle_name);
            set
            {
                // ComparePropertyValue is given the incoming value and the current getter result,
                // not the raw m_ field.
                if (!m_locked && !m_deleted && !ComparePropertyValue(value, option_ios_bundle_name))
                {
                    SetConfigProperty<string>(nameof(option_ios_bundle_name), value,  ref m_option_ios_bundle_name);
                    Throw_OnChange(nameof(option_ios_bundle_name));
                }
            }
        }
        /// <summary>
        /// The getter casts the config result to BuildVersion. A null passes through the cast, and
        /// an object of another type throws.
        /// </summary>
        [DataMember]
        public BuildVersion option_ios_version
        {
            get => (BuildVersion)GetConfigProperty(nameof(option_ios_version), m_option_ios_version);
            set
            {
                // Assigning a BuildVersion that ComparePropertyValue judges equal to the current
                // one changes nothing and raises no event.
                if (!m_locked && !m_deleted && !ComparePropertyValue(value, option_ios_version))
                {
                    SetConfigProperty<BuildVersion>(nameof(option_ios_version), value, ref m_option_ios_version);
                    Throw_OnChange(nameof(option_ios_version));
                }
            }
        }
        /// <summary>
        /// Finalise assigns an empty string through this setter when the getter returns null. That
        /// reset still has to pass the locked and deleted guard.
        /// </summary>
        [DataMember]
        public string option_ios_output_dir
        {
            get => (string)GetConfigProperty(nameof(option_ios_output_dir), m_option_ios_output_dir);
            set
            {
                // The value is accepted as given; no path normalisation happens in this setter.
                if (!m_locked && !m_deleted && !ComparePropertyValue(value, option_ios_output_dir))
                {
                    SetConfigProperty<string>(nameof(option_ios_output_dir), value, ref m_option_ios_output_dir);
                    Throw_OnChange(nameof(option_ios_output_dir));
                }
            }
        }
        /// <summary>
        /// Holds the team id as free text; there is no validation in either accessor.
        /// </summary>
        [DataMember]
        public string option_ios_team_id
        {
            get => (string)GetConfigProperty(nameof(option_ios_team_id), m_option_ios_team_id);
            set
            {
                // As elsewhere, a locked or deleted model ignores assignments here without any
                // error.
                if (!m_locked && !m_deleted && !ComparePropertyValue(value, option_ios_team_id))
                {
                    SetConfigProperty<string>(nameof(option_ios_team_id), value, ref m_option_ios_team_id);
                    Throw_OnChange(nameof(option_ios_team_id));
                }
            }
        }

        /// <summary>
        /// The four orientation properties are independent booleans. Nothing in this file requires
        /// at least one of them to stay true.
        /// </summary>
        [DataMember]
        public bool option_ios_orientation_portrait
        {
            // The getter unboxes the config result to bool, so a returned object that is not a
            // bool throws InvalidCastException.
            get => (bool)GetConfigProperty(nameof(option_ios_orientation_portrait), m_option_ios_orientation_portrait);
            set
            {
                // Writing true over a getter result of true is filtered out here, so toggling the
                // UI to its current state raises no event.
                if (!m_locked && !m_deleted && !ComparePropertyValue(value, option_ios_orientation_portrait))
                {
                    SetConfigProperty<bool>(nameof(option_ios_orientation_portrait), value, ref m_option_ios_orientation_portrait);
                    Throw_OnChange(nameof(option_ios_orientation_portrait));
                }
            }
        }
        /// <summary>
        /// The flipped portrait flag uses the same guard and event as the plain portrait flag,
        /// under its own name.
        /// </summary>
        [DataMember]
        public bool option_ios_orientation_portrait_flipped
        {
            get => (bool)GetConfigProperty(nameof(option_ios_orientation_portrait_flipped), m_option_ios_orientation_portrait_flipped);
            set
            {
                if (!m_locked && !m_deleted && !ComparePropertyValue(value, option_ios_orientation_portrait_flipped))
                {
                    SetConfigProperty<bool>(nameof(option_ios_orientation_portrait_flipped), value, ref m_option_ios_orientation_portrait_flipped);
                    Throw_OnChange(nameof(option_ios_orientation_portrait_flipped));
                }
            }
        }
        /// <summary>
        /// The landscape flag is stored and reported separately from its flipped counterpart.
        /// </summary>
        [DataMember]
        public bool option_ios_orientation_landscape
        {
            get => (bool)GetConfigProperty(nameof(option_ios_orientation_landscape), m_option_ios_orientation_landscape);
            set
            {
                if (!m_locked && !m_deleted && !ComparePropertyValue(value, option_ios_orientation_landscape))
                {
                    SetConfigProperty<bool>(nameof(option_ios_orientation_landscape), value, ref m_option_ios_orientation_landscape);
                    Throw_OnChange(nameof(option_ios_orientation_landscape));
                }
            }
        }
        /// <summary>
        /// The flipped landscape flag is independent of the other three orientation flags; changing
        /// it raises only its own event.
        /// </summary>
        [DataMember]
        public bool option_ios_orientation_landscape_flipped
        {
            get => (bool)GetConfigProperty(nameof(option_ios_orientation_landscape_flipped), m_option_ios_orientation_landscape_flipped);
            set
            {
                if (!m_locked && !m_deleted && !ComparePropertyValue(value, option_ios_orientation_landscape_flipped))
                {
                    SetConfigProperty<bool>(nameof(option_ios_orientation_landscape_flipped), value, ref m_option_ios_orientation_landscape_flipped);
                    Throw_OnChange(nameof(option_ios_orientation_landscape_flipped));
                }
            }
        }

        /// <summary>
        /// The getter unboxes to int; any meaning of the numeric choices lies outside this file.
        /// </summary>
        [DataMember]
        public int option_ios_devices
        {
            get => (int)GetConfigProperty(nameof(option_ios_devices), m_option_ios_devices);
            set
            {
                // An int assignment equal to the current getter result, such as 2 on a model whose
                // getter returns 2, is skipped with no event.
                if (!m_locked && !m_deleted && !ComparePropertyValue(value, option_ios_devices))
                {
                    SetConfigProperty<int>(nameof(option_ios_devices), value, ref m_option_ios_devices);
                    Throw_OnChange(nameof(option_ios_devices));
                }
            }
        }
        /// <summary>
        /// Boolean option, default false, with the standard guarded setter.
        /// </summary>
        [DataMember]
        public bool option_ios_defer_home_indicator
        {
            get => (bool)GetConfigProperty(nameof(option_ios_defer_home_indicator), m_option_ios_defer_home_indicator);
            set
            {
                if (!m_locked && !m_deleted && !ComparePropertyValue(value, option_ios_defer_home_indicator))
                {
                    SetConfigProperty<bool>(nameof(option_ios_defer_home_indicator), value, ref m_option_ios_defer_home_indicator);
                    Throw_OnChange(nameof(option_ios_defer_home_indicator));
                }
            }
        }

        /// <summary>
        /// Icon path property. Unlike the launch-screen images, FixDeprecatedValues does not check
        /// that this file exists and Finalise does not refill it when blank.
        /// </summary>
        [DataMember]
        public string option_ios_icon_iphone_app_120
        {
            get => (string)GetConfigProperty(nameof(option_ios_icon_iphone_app_120), m_option_ios_icon_iphone_app_120);
            set
            {
                // A blank or null icon path can be stored through this setter; nothing here
                // rejects it.
                if (!m_locked && !m_deleted && !ComparePropertyValue(value, option_ios_icon_iphone_app_120))
                {
                    SetConfigProperty<string>(nameof(option_ios_icon_iphone_app_120), value, ref m_option_ios_icon_iphone_app_120);
                    Throw_OnChange(nameof(option_ios_icon_iphone_app_120));
                }
            }
        }
        /// <summary>
        /// Companion path for the larger iPhone app icon; it is handled exactly like the 120
        /// variant.
        /// </summary>
        [DataMember]
        public string option_ios_icon_iphone_app_180
        {
            get => (string)GetConfigProperty(nameof(option_ios_icon_iphone_app_180), m_option_ios_icon_iphone_app_180);
            set
            {
                if (!m_locked && !m_deleted && !ComparePropertyValue(value, option_ios_icon_iphone_app_180))
                {
                    SetConfigProperty<string>(nameof(option_ios_icon_iphone_app_180), value, ref m_option_ios_icon_iphone_app_180);
                    Throw_OnChange(nameof(option_ios_icon_iphone_app_180));
                }
            }
        }
        /// <summary>
        /// iPad app icon path, kept independent of the iPhone icons.
        /// </summary>
        [DataMember]
        public string option_ios_icon_ipad_app_76
        {
            get => (string)GetConfigProperty(nameof(option_ios_icon_ipad_app_76), m_option_ios_icon_ipad_app_76);
            set
            {
                if (!m_locked && !m_deleted && !ComparePropertyValue(value, option_ios_icon_ipad_app_76))
                {
                    SetConfigProperty<string>(nameof(option_ios_icon_ipad_app_76), value, ref m_option_ios_icon_ipad_app_76);
                    Throw_OnChange(nameof(option_ios_icon_ipad_app_76));
                }
            }
        }
        [DataMember]
        public string option_ios_icon_ipad_app_152
        {
            get => (string)GetConfigProperty(nameof(option_ios_icon_ipad_app_152), m_option_ios_icon_ipad_app_152);
            set
            {
                if (!m_locked && !m_deleted && !ComparePropertyValue(value, option_ios_icon_ipad_app_152))
                {
                    SetConfigProperty<string>(nameof(option_ios_icon_ipad_app_152), value, ref m_option_ios_icon_ipad_app_152);
                    Throw_OnChange(nameof(option_ios_icon_ipad_app_152));
                }
            }
        }
        /// <summary>
        /// Separate path slot for the larger iPad app icon, with its own change event.
        /// </summary>
        [DataMember]
        public string option_ios_icon_ipad_pro_app_167
        {
            get => (string)GetConfigProperty(nameof(option_ios_icon_ipad_pro_app_167), m_option_ios_icon_ipad_pro_app_167);
            set
            {
                if (!m_locked && !m_deleted && !ComparePropertyValue(value, option_ios_icon_ipad_pro_app_167))
                {
                    SetConfigProperty<string>(nameof(option_ios_icon_ipad_pro_app_167), value, ref m_option_ios_icon_ipad_pro_app_167);
                    Throw_OnChange(nameof(option_ios_icon_ipad_pro_app_167));
                }
            }
        }
        /// <summary>
        /// Notification icon paths come in iPhone and iPad pairs, and each one is stored and
        /// reported on its own.
        /// </summary>
        [DataMember]
        public string option_ios_icon_iphone_notification_40
        {
            get => (string)GetConfigProperty(nameof(option_ios_icon_iphone_notification_40), m_option_ios_icon_iphone_notification_40);
            set
            {
                if (!m_locked && !m_deleted && !ComparePropertyValue(value, option_ios_icon_iphone_notification_40))
                {
                    SetConfigProperty<string>(nameof(option_ios_icon_iphone_notification_40), value, ref m_option_ios_icon_iphone_notification_40);
                    Throw_OnChange(nameof(option_ios_icon_iphone_notification_40));
                }
            }
        }
        [DataMember]
        public string option_ios_icon_iphone_notification_60
        {
            get => (string)GetConfigProperty(nameof(option_ios_icon_iphone_notification_60), m_option_ios_icon_iphone_notification_60);
            set
            {
                if (!m_locked && !m_deleted && !ComparePropertyValue(value, option_ios_icon_iphone_notification_60))
                {
                    SetConfigProperty<string>(nameof(option_ios_icon_iphone_notification_60), value, ref m_option_ios_icon_iphone_notification_60);
                    Throw_OnChange(nameof(option_ios_icon_iphone_notification_60));
                }
            }
        }
        [DataMember]
        public string option_ios_icon_ipad_notification_20
        {
            get => (string)GetConfigProperty(nameof(option_ios_icon_ipad_notification_20), m_option_ios_icon_ipad_notification_20);
            set
            {
                if (!m_locked && !m_deleted && !ComparePropertyValue(value, option_ios_icon_ipad_notification_20))
                {
                    SetConfigProperty<string>(nameof(option_ios_icon_ipad_notification_20), value, ref m_option_ios_icon_ipad_notification_20);
                    Throw_OnChange(nameof(option_ios_icon_ipad_notification_20));
                }
            }
        }
        [DataMember]
        public string option_ios_icon_ipad_notification_40
        {
            get => (string)GetConfigProperty(nameof(option_ios_icon_ipad_notification_40), m_option_ios_icon_ipad_notification_40);
            set
            {
                if (!m_locked && !m_deleted && !ComparePropertyValue(value, option_ios_icon_ipad_notification_40))
                {
                    SetConfigProperty<string>(nameof(option_ios_icon_ipad_notification_40), value, ref m_option_ios_icon_ipad_notification_40);
                    Throw_OnChange(nameof(option_ios_icon_ipad_notification_40));
                }
            }
        }
        /// <summary>
        /// Spotlight icon paths; each one is a separate setting with its own change event.
        /// </summary>
        [DataMember]
        public string option_ios_icon_iphone_spotlight_80
        {
            get => (string)GetConfigProperty(nameof(option_ios_icon_iphone_spotlight_80), m_option_ios_icon_iphone_spotlight_80);
            set
            {
                if (!m_locked && !m_deleted && !ComparePropertyValue(value, option_ios_icon_iphone_spotlight_80))
                {
                    SetConfigProperty<string>(nameof(option_ios_icon_iphone_spotlight_80), value, ref m_option_ios_icon_iphone_spotlight_80);
                    Throw_OnChange(nameof(option_ios_icon_iphone_spotlight_80));
                }
            }
        }
        [DataMember]
        public string option_ios_icon_iphone_spotlight_120
        {
            get => (string)GetConfigProperty(nameof(option_ios_icon_iphone_spotlight_120), m_option_ios_icon_iphone_spotlight_120);
            set
            {
                if (!m_locked && !m_deleted && !ComparePropertyValue(value, option_ios_icon_iphone_spotlight_120))
                {
                    SetConfigProperty<string>(nameof(option_ios_icon_iphone_spotlight_120), value, ref m_option_ios_icon_iphone_spotlight_120);
                    Throw_OnChange(nameof(option_ios_icon_iphone_spotlight_120));
                }
            }
        }
        [DataMember]
        public string option_ios_icon_ipad_spotlight_40
        {
            get => (string)GetConfigProperty(nameof(option_ios_icon_ipad_spotlight_40), m_option_ios_icon_ipad_spotlight_40);
            set
            {
                if (!m_locked && !m_deleted && !ComparePropertyValue(value, option_ios_icon_ipad_spotlight_40))
                {
                    SetConfigProperty<string>(nameof(option_ios_icon_ipad_spotlight_40), value, ref m_option_ios_icon_ipad_spotlight_40);
                    Throw_OnChange(nameof(option_ios_icon_ipad_spotlight_40));
                }
            }
        }
        [DataMember]
        public string option_ios_icon_ipad_spotlight_80
        {
            get => (string)GetConfigProperty(nameof(option_ios_icon_ipad_spotlight_80), m_option_ios_icon_ipad_spotlight_80);
            set
            {
                if (!m_locked && !m_deleted && !ComparePropertyValue(value, option_ios_icon_ipad_spotlight_80))
                {
                    SetConfigProperty<string>(nameof(option_ios_icon_ipad_spotlight_80), value, ref m_option_ios_icon_ipad_spotlight_80);
                    Throw_OnChange(nameof(option_ios_icon_ipad_spotlight_80));
                }
            }
        }
        /// <summary>
        /// Settings icon paths follow the same per-size pattern as the other icon groups.
        /// </summary>
        [DataMember]
        public string option_ios_icon_iphone_settings_58
        {
            get => (string)GetConfigProperty(nameof(option_ios_icon_iphone_settings_58), m_option_ios_icon_iphone_settings_58);
            set
            {
                if (!m_locked && !m_deleted && !ComparePropertyValue(value, option_ios_icon_iphone_settings_58))
                {
                    SetConfigProperty<string>(nameof(option_ios_icon_iphone_settings_58), value, ref m_option_ios_icon_iphone_settings_58);
                    Throw_OnChange(nameof(option_ios_icon_iphone_settings_58));
                }
            }
        }
        [DataMember]
        public string option_ios_icon_iphone_settings_87
        {
            get => (string)GetConfigProperty(nameof(option_ios_icon_iphone_settings_87), m_option_ios_icon_iphone_settings_87);
            set
            {
                if (!m_locked && !m_deleted && !ComparePropertyValue(value, option_ios_icon_iphone_settings_87))
                {
                    SetConfigProperty<string>(nameof(option_ios_icon_iphone_settings_87), value, ref m_option_ios_icon_iphone_settings_87);
                    Throw_OnChange(nameof(option_ios_icon_iphone_settings_87));
                }
            }
        }
        [DataMember]
        public string option_ios_icon_ipad_settings_29
        {
            get => (string)GetConfigProperty(nameof(option_ios_icon_ipad_settings_29), m_option_ios_icon_ipad_settings_29);
            set
            {
                if (!m_locked && !m_deleted && !ComparePropertyValue(value, option_ios_icon_ipad_settings_29))
                {
                    SetConfigProperty<string>(nameof(option_ios_icon_ipad_settings_29), value, ref m_option_ios_icon_ipad_settings_29);
                    Throw_OnChange(nameof(option_ios_icon_ipad_settings_29));
                }
            }
        }
        [DataMember]
        public string option_ios_icon_ipad_settings_58
        {
            get => (string)GetConfigProperty(nameof(option_ios_icon_ipad_settings_58), m_option_ios_icon_ipad_settings_58);
            set
            {
                if (!m_locked && !m_deleted && !ComparePropertyValue(value, option_ios_icon_ipad_settings_58))
                {
                    SetConfigProperty<string>(nameof(option_ios_icon_ipad_settings_58), value, ref m_option_ios_icon_ipad_settings_58);
                    Throw_OnChange(nameof(option_ios_icon_ipad_settings_58));
                }
            }
        }
        /// <summary>
        /// The largest icon path. Its default points into a different subfolder from the other
        /// icons.
        /// </summary>
        [DataMember]
        public string option_ios_icon_itunes_artwork_1024
        {
            get => (string)GetConfigProperty(nameof(option_ios_icon_itunes_artwork_1024), m_option_ios_icon_itunes_artwork_1024);
            set
            {
                if (!m_locked && !m_deleted && !ComparePropertyValue(value, option_ios_icon_itunes_artwork_1024))
                {
                    SetConfigProperty<string>(nameof(option_ios_icon_itunes_artwork_1024), value, ref m_option_ios_icon_itunes_artwork_1024);
                    Throw_OnChange(nameof(option_ios_icon_itunes_artwork_1024));
                }
            }
        }

        /// <summary>
        /// The getter casts to Colour, so a null passes through. Finalise replaces a null with a
        /// Colour built from uint.MaxValue via this setter.
        /// </summary>
        [DataMember]
        public Colour option_ios_splashscreen_background_colour
        {
            get => (Colour)GetConfigProperty(nameof(option_ios_splashscreen_background_colour), m_option_ios_splashscreen_background_colour);
            set
            {
                // Whether two Colour values count as equal here is decided by
                // ComparePropertyValue, not by reference in this file.
                if (!m_locked && !m_deleted && !ComparePropertyValue(value, option_ios_splashscreen_background_colour))
                {
                    SetConfigProperty<Colour>(nameof(option_ios_splashscreen_background_colour), value, ref m_option_ios_splashscreen_background_colour);
                    Throw_OnChange(nameof(option_ios_splashscreen_background_colour));
                }
            }
        }

        /// <summary>
        /// A blank value is reset to the default path by Finalise, and a value whose file is
        /// reported as not found is reset by FixDeprecatedValues. Both resets go through this
        /// setter.
        /// </summary>
        [DataMember]
        public string option_ios_launchscreen_image
        {
            get => (string)GetConfigProperty(nameof(option_ios_launchscreen_image), m_option_ios_launchscreen_image);
            set
            {
                // Assigning the default path while it is already current does nothing, so repeated
                // resets raise no extra events.
                if (!m_locked && !m_deleted && !ComparePropertyValue(value, option_ios_launchscreen_image))
                {
                    SetConfigProperty<string>(nameof(option_ios_launchscreen_image), value, ref m_option_ios_launchscreen_image);
                    Throw_OnChange(nameof(option_ios_launchscreen_image));
                }
            }
        }
        /// <summary>
        /// The landscape launch image gets the same two resets as the portrait one, with its own
        /// default path.
        /// </summary>
        [DataMember]
        public string option_ios_launchscreen_image_landscape
        {
            get => (string)GetConfigProperty(nameof(option_ios_launchscreen_image_landscape), m_option_ios_launchscreen_image_landscape);
            set
            {
                if (!m_locked && !m_deleted && !ComparePropertyValue(value, option_ios_launchscreen_image_landscape))
                {
                    SetConfigProperty<string>(nameof(option_ios_launchscreen_image_landscape), value, ref m_option_ios_launchscreen_image_landscape);
                    Throw_OnChange(nameof(option_ios_launchscreen_image_landscape));
                }
            }
        }

        /// <summary>
        /// Integer fill option with default 0, unboxed from the config result.
        /// </summary>
        [DataMember]
        public int option_ios_launchscreen_fill
        {
            get => (int)GetConfigProperty(nameof(option_ios_launchscreen_fill), m_option_ios_launchscreen_fill);
            set
            {
                if (!m_locked && !m_deleted && !ComparePropertyValue(value, option_ios_launchscreen_fill))
                {
                    SetConfigProperty<int>(nameof(option_ios_launchscreen_fill), value, ref m_option_ios_launchscreen_fill);
                    Throw_OnChange(nameof(option_ios_launchscreen_fill));
                }
            }
        }

        /// <summary>
        /// Boolean defaulting to false; only stored and copied in this file.
        /// </summary>
        [DataMember]
        public bool option_ios_interpolate_pixels
        {
            get => (bool)GetConfigProperty(nameof(option_ios_interpolate_pixels), m_option_ios_interpolate_pixels);
            set
            {
                if (!m_locked && !m_deleted && !ComparePropertyValue(value, option_ios_interpolate_pixels))
                {
                    SetConfigProperty<bool>(nameof(option_ios_interpolate_pixels), value, ref m_option_ios_interpolate_pixels);
                    Throw_OnChange(nameof(option_ios_interpolate_pixels));
                }
            }
        }
        /// <summary>
        /// Boolean defaulting to false, with the same guarded setter as the other flags.
        /// </summary>
        [DataMember]
        public bool option_ios_half_ipad1_textures
        {
            get => (bool)GetConfigProperty(nameof(option_ios_half_ipad1_textures), m_option_ios_half_ipad1_textures);
            set
            {
                if (!m_locked && !m_deleted && !ComparePropertyValue(value, option_ios_half_ipad1_textures))
                {
                    SetConfigProperty<bool>(nameof(option_ios_half_ipad1_textures), value, ref m_option_ios_half_ipad1_textures);
                    Throw_OnChange(nameof(option_ios_half_ipad1_textures));
                }
            }
        }

        /// <summary>
        /// Integer option defaulting to 0. Its values are not interpreted in this file.
        /// </summary>
        [DataMember]
        public int option_ios_scale
        {
            get => (int)GetConfigProperty(nameof(option_ios_scale), m_option_ios_scale);
            set
            {
                if (!m_locked && !m_deleted && !ComparePropertyValue(value, option_ios_scale))
                {
                    SetConfigProperty<int>(nameof(option_ios_scale), value, ref m_option_ios_scale);
                    Throw_OnChange(nameof(option_ios_scale));
                }
            }
        }

        /// <summary>
        /// Texture page size as a string. An assignment of any text, well formed or not, is stored
        /// if the guard passes.
        /// </summary>
        [DataMember]
        public string option_ios_texture_page
        {
            get => (string)GetConfigProperty(nameof(option_ios_texture_page), m_option_ios_texture_page);
            set
            {
                if (!m_locked && !m_deleted && !ComparePropertyValue(value, option_ios_texture_page))
                {
                    SetConfigProperty<string>(nameof(option_ios_texture_page), value, ref m_option_ios_texture_page);
                    Throw_OnChange(nameof(option_ios_texture_page));
                }
            }
        }

        /// <summary>
        /// Constructs a new model instance.
        /// </summary>
        public GMiOSOptions_Model() : base()
        {
            // The parameterless constructor tags the model with its type name and the current
            // format version from LatestMVCVersion.
            this.m_modelName = "GMiOSOptions";
            // LatestMVCVersion parses "1.0" on every access, so each constructor call gets its own
            // freshly parsed version object.
            this.m_mvcversion = LatestMVCVersion;
        }

        /// <summary>
        /// The id and model manager are handed to the base constructor; this constructor then sets
        /// the same name and version as the parameterless one.
        /// </summary>
        public GMiOSOptions_Model(System.Guid _id, ModelManager _pModelManager) : base(_id, _pModelManager)
        {
            this.m_modelName = "GMiOSOptions";
            this.m_mvcversion = LatestMVCVersion;
        }

        /// Generic Constructor - Used to create an object while ensuring that a specific object GUID is used.
        public GMiOSOptions_Model(System.Guid _id, ModelManager _pModelManager, GMiOSOptions_Model _cloneModel) :
            base(_id, _pModelManager, _cloneModel)
        {
            // The cloning constructor passes the source model to the base and sets only the model
            // name. It assigns no m_mvcversion of its own.
            this.m_modelName = "GMiOSOptions";
        }

        /// <summary>
        /// Calls base.Copy first so base-class state is copied before any iOS field. Each field is
        /// then compared directly against the source's backing field, bypassing GetConfigProperty,
        /// SetConfigProperty and the locked and deleted guard that the setters apply.
        /// </summary>
        public override void Copy(ModelBase _copyModel, bool _sendEvents = true)
        {
            base.Copy(_copyModel, _sendEvents);

            // If the source is not a GMiOSOptions_Model, the cast yields null and only the
            // base-class copy takes place.
            var modelToCopyFrom = _copyModel as GMiOSOptions_Model;
            if (modelToCopyFrom != null)
            {
                // Only differing fields are assigned. For example, copying from a model with the
                // same display name leaves this field alone and raises nothing for it.
                if (this.m_option_ios_display_name != modelToCopyFrom.m_option_ios_display_name)
                {
                    this.m_option_ios_display_name = modelToCopyFrom.m_option_ios_display_name;
                    // The event name is a string literal rather than nameof, so it must be edited
                    // by hand if the property is renamed. Events fire in field order, one per
                    // changed field, and only when _sendEvents is true.
                    if (_sendEvents) { this.Throw_OnChange("option_ios_display_name"); }
                }

                if (this.m_option_ios_bundle_name != modelToCopyFrom.m_option_ios_bundle_name)
                {
                    this.m_option_ios_bundle_name = modelToCopyFrom.m_option_ios_bundle_name;
                    if (_sendEvents) { this.Throw_OnChange("option_ios_bundle_name"); }
                }

                // Reference-typed fields such as BuildVersion and Colour are compared with !=. The
                // outcome for them depends on how those types define the operator.
                if (this.m_option_ios_version != modelToCopyFrom.m_option_ios_version)
                {
                    this.m_option_ios_version = modelToCopyFrom.m_option_ios_version;
                    if (_sendEvents) { this.Throw_OnChange("option_ios_version"); }
                }

                if (this.m_option_ios_output_dir != modelToCopyFrom.m_option_ios_output_dir)
                {
                    this.m_option_ios_output_dir = modelToCopyFrom.m_option_ios_output_dir;
                    if (_sendEvents) { this.Throw_OnChange("option_ios_output_dir"); }
                }

                if (this.m_option_ios_team_id != modelToCopyFrom.m_option_ios_team_id)
                {
                    this.m_option_ios_team_id = modelToCopyFrom.m_option_ios_team_id;
                    if (_sendEvents) { this.Throw_OnChange("option_ios_team_id"); }
                }

                // The four orientation flags are copied one by one. Copying a model with only
                // landscape turned off raises a single event.
                if (this.m_option_ios_orientation_portrait != modelToCopyFrom.m_option_ios_orientation_portrait)
                {
                    this.m_option_ios_orientation_portrait = modelToCopyFrom.m_option_ios_orientation_portrait;
                    if (_sendEvents) { this.Throw_OnChange("option_ios_orientation_portrait"); }
                }
                if (this.m_option_ios_orientation_portrait_flipped != modelToCopyFrom.m_option_ios_orientation_portrait_flipped)
                {
                    this.m_option_ios_orientation_portrait_flipped = modelToCopyFrom.m_option_ios_orientation_portrait_flipped;
                    if (_sendEvents) { this.Throw_OnChange("option_ios_orientation_portrait_flipped"); }
                }
                if (this.m_option_ios_orientation_landscape != modelToCopyFrom.m_option_ios_orientation_landscape)
                {
                    this.m_option_ios_orientation_landscape = modelToCopyFrom.m_option_ios_orientation_landscape;
                    if (_sendEvents) { this.Throw_OnChange("option_ios_orientation_landscape"); }
                }
                if (this.m_option_ios_orientation_landscape_flipped != modelToCopyFrom.m_option_ios_orientation_landscape_flipped)
                {
                    this.m_option_ios_orientation_landscape_flipped = modelToCopyFrom.m_option_ios_orientation_landscape_flipped;
                    if (_sendEvents) { this.Throw_OnChange("option_ios_orientation_landscape_flipped"); }
                }

                if (this.m_option_ios_devices != modelToCopyFrom.m_option_ios_devices)
                {
                    this.m_option_ios_devices = modelToCopyFrom.m_option_ios_devices;
                    if (_sendEvents) { this.Throw_OnChange("option_ios_devices"); }
                }
                if (this.m_option_ios_defer_home_indicator != modelToCopyFrom.m_option_ios_defer_home_indicator)
                {
                    this.m_option_ios_defer_home_indicator = modelToCopyFrom.m_option_ios_defer_home_indicator;
                    if (_sendEvents) { this.Throw_OnChange("option_ios_defer_home_indicator"); }
                }

                // The icon blocks must stay in step with the icon fields. A new icon field needs
                // its own block here and in OverwriteWithModel.
                if (this.m_option_ios_icon_iphone_app_120 != modelToCopyFrom.m_option_ios_icon_iphone_app_120)
                {
                    this.m_option_ios_icon_iphone_app_120 = modelToCopyFrom.m_option_ios_icon_iphone_app_120;
                    if (_sendEvents) { this.Throw_OnChange("option_ios_icon_iphone_app_120"); }
                }
                if (this.m_option_ios_icon_iphone_app_180 != modelToCopyFrom.m_option_ios_icon_iphone_app_180)
                {
                    this.m_option_ios_icon_iphone_app_180 = modelToCopyFrom.m_option_ios_icon_iphone_app_180;
                    if (_sendEvents) { this.Throw_OnChange("option_ios_icon_iphone_app_180"); }
                }
                if (this.m_option_ios_icon_ipad_app_76 != modelToCopyFrom.m_option_ios_icon_ipad_app_76)
                {
                    this.m_option_ios_icon_ipad_app_76 = modelToCopyFrom.m_option_ios_icon_ipad_app_76;
                    if (_sendEvents) { this.Throw_OnChange("option_ios_icon_ipad_app_76"); }
                }
                if (this.m_option_ios_icon_ipad_app_152 != modelToCopyFrom.m_option_ios_icon_ipad_app_152)
                {
                    this.m_option_ios_icon_ipad_app_152 = modelToCopyFrom.m_option_ios_icon_ipad_app_152;
                    if (_sendEvents) { this.Throw_OnChange("option_ios_icon_ipad_app_152"); }
                }
                if (this.m_option_ios_icon_ipad_pro_app_167 != modelToCopyFrom.m_option_ios_icon_ipad_pro_app_167)
                {
                    this.m_option_ios_icon_ipad_pro_app_167 = modelToCopyFrom.m_option_ios_icon_ipad_pro_app_167;
                    if (_sendEvents) { this.Throw_OnChange("option_ios_icon_ipad_pro_app_167"); }
                }
                if (this.m_option_ios_icon_iphone_notification_40 != modelToCopyFrom.m_option_ios_icon_iphone_notification_40)
                {
                    this.m_option_ios_icon_iphone_notification_40 = modelToCopyFrom.m_option_ios_icon_iphone_notification_40;
                    if (_sendEvents) { this.Throw_OnChange("option_ios_icon_iphone_notification_40"); }
                }
                if (this.m_option_ios_icon_iphone_notification_60 != modelToCopyFrom.m_option_ios_icon_iphone_notification_60)
                {
                    this.m_option_ios_icon_iphone_notification_60 = modelToCopyFrom.m_option_ios_icon_iphone_notification_60;
                    if (_sendEvents) { this.Throw_OnChange("option_ios_icon_iphone_notification_60"); }
                }
                if (this.m_option_ios_icon_ipad_notification_20 != modelToCopyFrom.m_option_ios_icon_ipad_notification_20)
                {
                    this.m_option_ios_icon_ipad_notification_20 = modelToCopyFrom.m_option_ios_icon_ipad_notification_20;
                    if (_sendEvents) { this.Throw_OnChange("option_ios_icon_ipad_notification_20"); }
                }
                if (this.m_option_ios_icon_ipad_notification_40 != modelToCopyFrom.m_option_ios_icon_ipad_notification_40)
                {
                    this.m_option_ios_icon_ipad_notification_40 = modelToCopyFrom.m_option_ios_icon_ipad_notification_40;
                    if (_sendEvents) { this.Throw_OnChange("option_ios_icon_ipad_notification_40"); }
                }
                if (this.m_option_ios_icon_iphone_spotlight_80 != modelToCopyFrom.m_option_ios_icon_iphone_spotlight_80)
                {
                    this.m_option_ios_icon_iphone_spotlight_80 = modelToCopyFrom.m_option_ios_icon_iphone_spotlight_80;
                    if (_sendEvents) { this.Throw_OnChange("option_ios_icon_iphone_spotlight_80"); }
                }
                if (this.m_option_ios_icon_iphone_spotlight_120 != modelToCopyFrom.m_option_ios_icon_iphone_spotlight_120)
                {
                    this.m_option_ios_icon_iphone_spotlight_120 = modelToCopyFrom.m_option_ios_icon_iphone_spotlight_120;
                    if (_sendEvents) { this.Throw_OnChange("option_ios_icon_iphone_spotlight_120"); }
                }
                if (this.m_option_ios_icon_ipad_spotlight_40 != modelToCopyFrom.m_option_ios_icon_ipad_spotlight_40)
                {
                    this.m_option_ios_icon_ipad_spotlight_40 = modelToCopyFrom.m_option_ios_icon_ipad_spotlight_40;
                    if (_sendEvents) { this.Throw_OnChange("option_ios_icon_ipad_spotlight_40"); }
                }
                if (this.m_option_ios_icon_ipad_spotlight_80 != modelToCopyFrom.m_option_ios_icon_ipad_spotlight_80)
                {
                    this.m_option_ios_icon_ipad_spotlight_80 = modelToCopyFrom.m_option_ios_icon_ipad_spotlight_80;
                    if (_sendEvents) { this.Throw_OnChange("option_ios_icon_ipad_spotlight_80"); }
                }
                if (this.m_option_ios_icon_iphone_settings_58 != modelToCopyFrom.m_option_ios_icon_iphone_settings_58)
                {
                    this.m_option_ios_icon_iphone_settings_58 = modelToCopyFrom.m_option_ios_icon_iphone_settings_58;
                    if (_sendEvents) { this.Throw_OnChange("option_ios_icon_iphone_settings_58"); }
                }
                if (this.m_option_ios_icon_iphone_settings_87 != modelToCopyFrom.m_option_ios_icon_iphone_settings_87)
                {
                    this.m_option_ios_icon_iphone_settings_87 = modelToCopyFrom.m_option_ios_icon_iphone_settings_87;
                    if (_sendEvents) { this.Throw_OnChange("option_ios_icon_iphone_settings_87"); }
                }
                if (this.m_option_ios_icon_ipad_settings_29 != modelToCopyFrom.m_option_ios_icon_ipad_settings_29)
                {
                    this.m_option_ios_icon_ipad_settings_29 = modelToCopyFrom.m_option_ios_icon_ipad_settings_29;
                    if (_sendEvents) { this.Throw_OnChange("option_ios_icon_ipad_settings_29"); }
                }
                if (this.m_option_ios_icon_ipad_settings_58 != modelToCopyFrom.m_option_ios_icon_ipad_settings_58)
                {
                    this.m_option_ios_icon_ipad_settings_58 = modelToCopyFrom.m_option_ios_icon_ipad_settings_58;
                    if (_sendEvents) { this.Throw_OnChange("option_ios_icon_ipad_settings_58"); }
                }
                if (this.m_option_ios_icon_itunes_artwork_1024 != modelToCopyFrom.m_option_ios_icon_itunes_artwork_1024)
                {
                    this.m_option_ios_icon_itunes_artwork_1024 = modelToCopyFrom.m_option_ios_icon_itunes_artwork_1024;
                    if (_sendEvents) { this.Throw_OnChange("option_ios_icon_itunes_artwork_1024"); }
                }

                // The splash colour is assigned from the source's field when the two differ under
                // !=.
                if (this.m_option_ios_splashscreen_background_colour != modelToCopyFrom.m_option_ios_splashscreen_background_colour)
                {
                    this.m_option_ios_splashscreen_background_colour = modelToCopyFrom.m_option_ios_splashscreen_background_colour;
                    if (_sendEvents) { this.Throw_OnChange("option_ios_splashscreen_background_colour"); }
                }

                if (this.m_option_ios_launchscreen_image != modelToCopyFrom.m_option_ios_launchscreen_image)
                {
                    this.m_option_ios_launchscreen_image = modelToCopyFrom.m_option_ios_launchscreen_image;
                    if (_sendEvents) { this.Throw_OnChange("option_ios_launchscreen_image"); }
                }
                if (this.m_option_ios_launchscreen_image_landscape != modelToCopyFrom.m_option_ios_launchscreen_image_landscape)
                {
                    this.m_option_ios_launchscreen_image_landscape = modelToCopyFrom.m_option_ios_launchscreen_image_landscape;
                    if (_sendEvents) { this.Throw_OnChange("option_ios_launchscreen_image_landscape"); }
                }

                if (this.m_option_ios_launchscreen_fill != modelToCopyFrom.m_option_ios_launchscreen_fill)
                {
                    this.m_option_ios_launchscreen_fill = modelToCopyFrom.m_option_ios_launchscreen_fill;
                    if (_sendEvents) { this.Throw_OnChange("option_ios_launchscreen_fill"); }
                }

                if (this.m_option_ios_interpolate_pixels != modelToCopyFrom.m_option_ios_interpolate_pixels)
                {
                    this.m_option_ios_interpolate_pixels = modelToCopyFrom.m_option_ios_interpolate_pixels;
                    if (_sendEvents) { this.Throw_OnChange("option_ios_interpolate_pixels"); }
                }

                if (this.m_option_ios_half_ipad1_textures != modelToCopyFrom.m_option_ios_half_ipad1_textures)
                {
                    this.m_option_ios_half_ipad1_textures = modelToCopyFrom.m_option_ios_half_ipad1_textures;
                    if (_sendEvents) { this.Throw_OnChange("option_ios_half_ipad1_textures"); }
                }

                if (this.m_option_ios_scale != modelToCopyFrom.m_option_ios_scale)
                {
                    this.m_option_ios_scale = modelToCopyFrom.m_option_ios_scale;
                    if (_sendEvents) { this.Throw_OnChange("option_ios_scale"); }
                }

                // The last block of Copy. A field added to the class but not listed here is
                // silently left untouched by Copy.
                if (this.m_option_ios_texture_page != modelToCopyFrom.m_option_ios_texture_page)
                {
                    this.m_option_ios_texture_page = modelToCopyFrom.m_option_ios_texture_page;
                    if (_sendEvents) { this.Throw_OnChange("option_ios_texture_page"); }
                }
            }
        }

        /// <summary>
        /// Rather Than A Copy, This Function Is Used To Deliberately Overwrite A Model With The
        /// One Provided, This Will Also Add Change Records Whenever Data Is Overwritten
        /// </summary>
        /// <param name="_copyModel"></param>
        internal override void OverwriteWithModel(ModelBase _copyModel, List<ModelPropertyChange> _changeList)
        {
            // Calls the base version first, then assigns each differing backing field from the
            // source. Instead of raising events it appends a ModelPropertyChange for each field it
            // changes to the caller's list.
            base.OverwriteWithModel(_copyModel, _changeList);

            // A source of another model type is ignored here after the base-class overwrite.
            var modelToCopyFrom = _copyModel as GMiOSOptions_Model;
            if (modelToCopyFrom != null)
            {
                // Compares and assigns raw fields, so the locked and deleted flags checked by the
                // setters have no effect on an overwrite.
                if (m_option_ios_display_name != modelToCopyFrom.m_option_ios_display_name)
                {
                    m_option_ios_display_name = modelToCopyFrom.m_option_ios_display_name;
                    // The change record names the property with a literal string; it has to match
                    // the property name that Copy and the setters use. If _changeList is null,
                    // this Add throws NullReferenceException as soon as any field differs.
                    _changeList.Add(new ModelPropertyChange(this, "option_ios_display_name"));
                }
                if (m_option_ios_bundle_name != modelToCopyFrom.m_option_ios_bundle_name)
                {
                    m_option_ios_bundle_name = modelToCopyFrom.m_option_ios_bundle_name;
                    _changeList.Add(new ModelPropertyChange(this, "option_ios_bundle_name"));
                }
                if (m_option_ios_version != modelToCopyFrom.m_option_ios_version)
                {
                    m_option_ios_version = modelToCopyFrom.m_option_ios_version;
                    _changeList.Add(new ModelPropertyChange(this, "option_ios_version"));
                }
                if (m_option_ios_output_dir != modelToCopyFrom.m_option_ios_output_dir)
                {
                    m_option_ios_output_dir = modelToCopyFrom.m_option_ios_output_dir;
                    _changeList.Add(new ModelPropertyChange(this, "option_ios_output_dir"));
                }
                if (m_option_ios_team_id != modelToCopyFrom.m_option_ios_team_id)
                {
                    m_option_ios_team_id = modelToCopyFrom.m_option_ios_team_id;
                    _changeList.Add(new ModelPropertyChange(this, "option_ios_team_id"));
                }

                // Each orientation flag gets its own change record, so a full flip of all four
                // adds four entries.
                if (m_option_ios_orientation_portrait != modelToCopyFrom.m_option_ios_orientation_portrait)
                {
                    m_option_ios_orientation_portrait = modelToCopyFrom.m_option_ios_orientation_portrait;
                    _changeList.Add(new ModelPropertyChange(this, "option_ios_orientation_portrait"));
                }
                if (m_option_ios_orientation_portrait_flipped != modelToCopyFrom.m_option_ios_orientation_portrait_flipped)
                {
                    m_option_ios_orientation_portrait_flipped = modelToCopyFrom.m_option_ios_orientation_portrait_flipped;
                    _changeList.Add(new ModelPropertyChange(this, "option_ios_orientation_portrait_flipped"));
                }
                if (m_option_ios_orientation_landscape != modelToCopyFrom.m_option_ios_orientation_landscape)
                {
                    m_option_ios_orientation_landscape = modelToCopyFrom.m_option_ios_orientation_landscape;
                    _changeList.Add(new ModelPropertyChange(this, "option_ios_orientation_landscape"));
                }
                if (m_option_ios_orientation_landscape_flipped != modelToCopyFrom.m_option_ios_orientation_landscape_flipped)
                {
                    m_option_ios_orientation_landscape_flipped = modelToCopyFrom.m_option_ios_orientation_landscape_flipped;
                    _changeList.Add(new ModelPropertyChange(this, "option_ios_orientation_landscape_flipped"));
                }

                if (m_option_ios_devices != modelToCopyFrom.m_option_ios_devices)
                {
                    m_option_ios_devices = modelToCopyFrom.m_option_ios_devices;
                    _changeList.Add(new ModelPropertyChange(this, "option_ios_devices"));
                }
                if (m_option_ios_defer_home_indicator != modelToCopyFrom.m_option_ios_defer_home_indicator)
                {
                    m_option_ios_defer_home_indicator = modelToCopyFrom.m_option_ios_defer_home_indicator;
                    _changeList.Add(new ModelPropertyChange(this, "option_ios_defer_home_indicator"));
                }

                // The icon entries here mirror the icon blocks in Copy, one record per path that
                // differs.
                if (m_option_ios_icon_iphone_app_120 != modelToCopyFrom.m_option_ios_icon_iphone_app_120)
                {
                    m_option_ios_icon_iphone_app_120 = modelToCopyFrom.m_option_ios_icon_iphone_app_120;
                    _changeList.Add(new ModelPropertyChange(this, "option_ios_icon_iphone_app_120"));
                }
                if (m_option_ios_icon_iphone_app_180 != modelToCopyFrom.m_option_ios_icon_iphone_app_180)
                {
                    m_option_ios_icon_iphone_app_180 = modelToCopyFrom.m_option_ios_icon_iphone_app_180;
                    _changeList.Add(new ModelPropertyChange(this, "option_ios_icon_iphone_app_180"));
                }
                if (m_option_ios_icon_ipad_app_76 != modelToCopyFrom.m_option_ios_icon_ipad_app_76)
                {
                    m_option_ios_icon_ipad_app_76 = modelToCopyFrom.m_option_ios_icon_ipad_app_76;
                    _changeList.Add(new ModelPropertyChange(this, "option_ios_icon_ipad_app_76"));
                }
                if (m_option_ios_icon_ipad_app_152 != modelToCopyFrom.m_option_ios_icon_ipad_app_152)
                {
                    m_option_ios_icon_ipad_app_152 = modelToCopyFrom.m_option_ios_icon_ipad_app_152;
                    _changeList.Add(new ModelPropertyChange(this, "option_ios_icon_ipad_app_152"));
                }
                if (m_option_ios_icon_ipad_pro_app_167 != modelToCopyFrom.m_option_ios_icon_ipad_pro_app_167)
                {
                    m_option_ios_icon_ipad_pro_app_167 = modelToCopyFrom.m_option_ios_icon_ipad_pro_app_167;
                    _changeList.Add(new ModelPropertyChange(this, "option_ios_icon_ipad_pro_app_167"));
                }
                if (m_option_ios_icon_iphone_notification_40 != modelToCopyFrom.m_option_ios_icon_iphone_notification_40)
                {
                    m_option_ios_icon_iphone_notification_40 = modelToCopyFrom.m_option_ios_icon_iphone_notification_40;
                    _changeList.Add(new ModelPropertyChange(this, "option_ios_icon_iphone_notification_40"));
                }
                if (m_option_ios_icon_iphone_notification_60 != modelToCopyFrom.m_option_ios_icon_iphone_notification_60)
                {
                    m_option_ios_icon_iphone_notification_60 = modelToCopyFrom.m_option_ios_icon_iphone_notification_60;
                    _changeList.Add(new ModelPropertyChange(this, "option_ios_icon_iphone_notification_60"));
                }
                if (m_option_ios_icon_ipad_notification_20 != modelToCopyFrom.m_option_ios_icon_ipad_notification_20)
                {
                    m_option_ios_icon_ipad_notification_20 = modelToCopyFrom.m_option_ios_icon_ipad_notification_20;
                    _changeList.Add(new ModelPropertyChange(this, "option_ios_icon_ipad_notification_20"));
                }
                if (m_option_ios_icon_ipad_notification_40 != modelToCopyFrom.m_option_ios_icon_ipad_notification_40)
                {
                    m_option_ios_icon_ipad_notification_40 = modelToCopyFrom.m_option_ios_icon_ipad_notification_40;
                    _changeList.Add(new ModelPropertyChange(this, "option_ios_icon_ipad_notification_40"));
                }
                if (m_option_ios_icon_iphone_spotlight_80 != modelToCopyFrom.m_option_ios_icon_iphone_spotlight_80)
                {
                    m_option_ios_icon_iphone_spotlight_80 = modelToCopyFrom.m_option_ios_icon_iphone_spotlight_80;
                    _changeList.Add(new ModelPropertyChange(this, "option_ios_icon_iphone_spotlight_80"));
                }
                if (m_option_ios_icon_iphone_spotlight_120 != modelToCopyFrom.m_option_ios_icon_iphone_spotlight_120)
                {
                    m_option_ios_icon_iphone_spotlight_120 = modelToCopyFrom.m_option_ios_icon_iphone_spotlight_120;
                    _changeList.Add(new ModelPropertyChange(this, "option_ios_icon_iphone_spotlight_120"));
                }
                if (m_option_ios_icon_ipad_spotlight_40 != modelToCopyFrom.m_option_ios_icon_ipad_spotlight_40)
                {
                    m_option_ios_icon_ipad_spotlight_40 = modelToCopyFrom.m_option_ios_icon_ipad_spotlight_40;
                    _changeList.Add(new ModelPropertyChange(this, "option_ios_icon_ipad_spotlight_40"));
                }
                if (m_option_ios_icon_ipad_spotlight_80 != modelToCopyFrom.m_option_ios_icon_ipad_spotlight_80)
                {
                    m_option_ios_icon_ipad_spotlight_80 = modelToCopyFrom.m_option_ios_icon_ipad_spotlight_80;
                    _changeList.Add(new ModelPropertyChange(this, "option_ios_icon_ipad_spotlight_80"));
                }
                if (m_option_ios_icon_iphone_settings_58 != modelToCopyFrom.m_option_ios_icon_iphone_settings_58)
                {
                    m_option_ios_icon_iphone_settings_58 = modelToCopyFrom.m_option_ios_icon_iphone_settings_58;
                    _changeList.Add(new ModelPropertyChange(this, "option_ios_icon_iphone_settings_58"));
                }
                if (m_option_ios_icon_iphone_settings_87 != modelToCopyFrom.m_option_ios_icon_iphone_settings_87)
                {
                    m_option_ios_icon_iphone_settings_87 = modelToCopyFrom.m_option_ios_icon_iphone_settings_87;
                    _changeList.Add(new ModelPropertyChange(this, "option_ios_icon_iphone_settings_87"));
                }
                if (m_option_ios_icon_ipad_settings_29 != modelToCopyFrom.m_option_ios_icon_ipad_settings_29)
                {
                    m_option_ios_icon_ipad_settings_29 = modelToCopyFrom.m_option_ios_icon_ipad_settings_29;
                    _changeList.Add(new ModelPropertyChange(this, "option_ios_icon_ipad_settings_29"));
                }
                if (m_option_ios_icon_ipad_settings_58 != modelToCopyFrom.m_option_ios_icon_ipad_settings_58)
                {
                    m_option_ios_icon_ipad_settings_58 = modelToCopyFrom.m_option_ios_icon_ipad_settings_58;
                    _changeList.Add(new ModelPropertyChange(this, "option_ios_icon_ipad_settings_58"));
                }
                if (m_option_ios_icon_itunes_artwork_1024 != modelToCopyFrom.m_option_ios_icon_itunes_artwork_1024)
                {
                    m_option_ios_icon_itunes_artwork_1024 = modelToCopyFrom.m_option_ios_icon_itunes_artwork_1024;
                    _changeList.Add(new ModelPropertyChange(this, "option_ios_icon_itunes_artwork_1024"));
                }

                // The splash colour is overwritten and recorded whenever the two Colour fields
                // differ under !=.
                if (m_option_ios_splashscreen_background_colour != modelToCopyFrom.m_option_ios_splashscreen_background_colour)
                {
                    m_option_ios_splashscreen_background_colour = modelToCopyFrom.m_option_ios_splashscreen_background_colour;
                    _changeList.Add(new ModelPropertyChange(this, "option_ios_splashscreen_background_colour"));
                }

                if (m_option_ios_launchscreen_image != modelToCopyFrom.m_option_ios_launchscreen_image)
                {
                    m_option_ios_launchscreen_image = modelToCopyFrom.m_option_ios_launchscreen_image;
                    _changeList.Add(new ModelPropertyChange(this, "option_ios_launchscreen_image"));
                }
                if (m_option_ios_launchscreen_image_landscape != modelToCopyFrom.m_option_ios_launchscreen_image_landscape)
                {
                    m_option_ios_launchscreen_image_landscape = modelToCopyFrom.m_option_ios_launchscreen_image_landscape;
                    _changeList.Add(new ModelPropertyChange(this, "option_ios_launchscreen_image_landscape"));
                }

                if (m_option_ios_launchscreen_fill != modelToCopyFrom.m_option_ios_launchscreen_fill)
                {
                    m_option_ios_launchscreen_fill = modelToCopyFrom.m_option_ios_launchscreen_fill;
                    _changeList.Add(new ModelPropertyChange(this, "option_ios_launchscreen_fill"));
                }

                if (m_option_ios_interpolate_pixels != modelToCopyFrom.m_option_ios_interpolate_pixels)
                {
                    m_option_ios_interpolate_pixels = modelToCopyFrom.m_option_ios_interpolate_pixels;
                    _changeList.Add(new ModelPropertyChange(this, "option_ios_interpolate_pixels"));
                }

                if (m_option_ios_half_ipad1_textures != modelToCopyFrom.m_option_ios_half_ipad1_textures)
                {
                    m_option_ios_half_ipad1_textures = modelToCopyFrom.m_option_ios_half_ipad1_textures;
                    _changeList.Add(new ModelPropertyChange(this, "option_ios_half_ipad1_textures"));
                }

                if (m_option_ios_scale != modelToCopyFrom.m_option_ios_scale)
                {
                    m_option_ios_scale = modelToCopyFrom.m_option_ios_scale;
                    _changeList.Add(new ModelPropertyChange(this, "option_ios_scale"));
                }

                // The final overwrite block. A field missing from this list is neither overwritten
                // nor recorded.
                if (m_option_ios_texture_page != modelToCopyFrom.m_option_ios_texture_page)
                {
                    m_option_ios_texture_page = modelToCopyFrom.m_option_ios_texture_page;
                    _changeList.Add(new ModelPropertyChange(this, "option_ios_texture_page"));
                }
            }
        }

        /// <summary>
        /// This model adds no sub-models of its own and returns the base list unchanged.
        /// </summary>
        public override List<ModelBase> AllSubMVCModels()
        {
            var allModels = base.AllSubMVCModels();
            return allModels;
        }

        /// <summary>
        /// Builds the controller through CreateAccess and stores it in m_controller, which the
        /// controller getter reads and casts.
        /// </summary>
        protected override void CreateController() => m_controller = this.CreateAccess(typeof(GMiOSOptions_Controller));

        /// <summary>
        /// Builds the view through CreateAccess and stores it in m_view for the view getter.
        /// </summary>
        protected override void CreateView() => m_view = this.CreateAccess(typeof(GMiOSOptions_View));

        /// <summary>
        /// Adds nothing to the base cleanup, since this model holds no sub-model references of its
        /// own.
        /// </summary>
        internal override void DeleteMVCObjectReferences()
        {
            base.DeleteMVCObjectReferences();
        }

        /// <summary>
        /// Defers entirely to the base version.
        /// </summary>
        internal override void DestroyMVCObjectReferences()
        {
            base.DestroyMVCObjectReferences();
        }

        /// <summary>
        /// Defers entirely to the base version; there are no extra disposable members here.
        /// </summary>
        internal override void DisposeMVCObjectReferences()
        {
            base.DisposeMVCObjectReferences();
        }

        /// <summary>
        /// No collections are declared in this model, so only the base collections are pushed under
        /// _configName.
        /// </summary>
        internal override void PushConfig_Collections(string _configName)
        {
            base.PushConfig_Collections(_configName);
        }

        /// <summary>
        /// Mirrors PushConfig_Collections and pops only the base collections.
        /// </summary>
        internal override void PopConfig_Collections()
        {
            base.PopConfig_Collections();
        }

        /// <summary>
        /// The body is empty and does not call the base version, so no per-config work runs for
        /// this model.
        /// </summary>
        protected override void MVCConfigsFunction(MethodBase _method, object[] _params)
        {
            // override in derived classes if needed
        }

        /// <summary>
        /// Adds no deltas and does not call the base version, so no sub-model deltas are collected
        /// here.
        /// </summary>
        protected override void AddSubMVCDeltas(Dictionary<string, Dictionary<Guid, ConfigDelta>> _configDeltas)
        {
            // override in derived classes if needed
        }

        /// <summary>
        /// Fills in null or blank values through the property setters before running base.Finalise.
        /// Because the setters are used, each repair passes the locked and deleted guard and raises
        /// a change event.
        /// </summary>
        public override void Finalise()
        {
            // A deleted model is left as it is and base.Finalise is skipped entirely.
            if (this.deleted)
                return;

            // A null splash colour becomes a Colour built from uint.MaxValue, a value with every
            // bit set, rather than the field's initial colour.
            if (option_ios_splashscreen_background_colour == null)     {   option_ios_splashscreen_background_colour = new Colour(uint.MaxValue);  }
            // Only null is replaced here. An existing empty or whitespace output folder is kept.
            if (option_ios_output_dir == null) { option_ios_output_dir = ""; }

            // IsNullOrWhiteSpace also catches "" and "   ", so any such value is replaced with the
            // default portrait launch image path.
            if (string.IsNullOrWhiteSpace(option_ios_launchscreen_image))
                option_ios_launchscreen_image = "${base_options_dir}\\ios\\splash\\launchscreen.png";
            // The same rule applies to the landscape launch image, with its own default path.
            if (string.IsNullOrWhiteSpace(option_ios_launchscreen_image_landscape))
                option_ios_launchscreen_image_landscape = "${base_options_dir}\\ios\\splash\\launchscreen-landscape.png";

            // The base finalisation runs only after this model's values have been repaired.
            base.Finalise();
        }
        /// <summary>
        /// Resets launch-screen paths whose files are reported missing, then runs the base version.
        /// If extension data exists but cannot be read as OriginalFormat, the method returns early
        /// and skips both the path checks and base.FixDeprecatedValues.
        /// </summary>
        public override void FixDeprecatedValues()
        {
            // With no extension data at all, the method goes straight to the file checks.
            if (HasExtensionData())
            {
                // The extension data is parsed into the nested OriginalFormat type, which
                // describes older option names.
                var originalData = ParseExtensionData(typeof(OriginalFormat), GetType()) as OriginalFormat;

                // A null parse result ends the method here, before any file check or base call.
                if (originalData == null)
                    return;
            }

            // Only a result equal to FileError.FileNotFound triggers the reset; any other result
            // keeps the stored path. The path is passed to FileExists as stored, placeholder
            // included.
            if (FileError.FileNotFound == FileSystem.FileExists(option_ios_launchscreen_image).wait())
                option_ios_launchscreen_image = "${base_options_dir}\\ios\\splash\\launchscreen.png";
            // Same check for the landscape image. A reset through the setter raises its own change
            // event.
            if (FileError.FileNotFound == FileSystem.FileExists(option_ios_launchscreen_image_landscape).wait())
                option_ios_launchscreen_image_landscape = "${base_options_dir}\\ios\\splash\\launchscreen-landscape.png";

            // The base repairs run only when this method has not returned early.
            base.FixDeprecatedValues();
        }


        /// <summary>
        /// Creates a copy of all the values in the current model, and return it as a new model.
        /// </summary>
        public new GMiOSOptions_Model Clone()
        {
            // Hides the base Clone with 'new' so callers holding this type get a typed result. A
            // call through a base-typed reference runs the base method instead. If the base
            // returns any other type, the cast throws InvalidCastException.
            return (GMiOSOptions_Model)(base.Clone());
        }

        #region Deprecated
        // Reads the props of a previously known format, from JSON
        [DataContract]
        internal class OriginalFormat
        {
            /// <summary>
            /// Older icon option names, one string per size. In this file the type serves only as
            /// the target of ParseExtensionData.
            /// </summary>
            [DataMember] internal string option_ios_icon_57 { get; set; }
            [DataMember] internal string option_ios_icon_72 { get; set; }
            [DataMember] internal string option_ios_icon_76 { get; set; }
            [DataMember] internal string option_ios_icon_114 { get; set; }
            [DataMember] internal string option_ios_icon_120 { get; set; }
            [DataMember] internal string option_ios_icon_144 { get; set; }
            [DataMember] internal string option_ios_icon_152 { get; set; }
            [DataMember] internal string option_ios_icon_167 { get; set; }

            /// <summary>
            /// Older splash-screen option names, split into landscape and portrait strings per
            /// device group.
            /// </summary>
            [DataMember] internal string option_ios_splashscreen_iphone_landscape { get; set; }
            [DataMember] internal string option_ios_splashscreen_iphone_portrait { get; set; }
            [DataMember] internal string option_ios_splashscreen_iphone_retina_landscape { get; set; }
            [DataMember] internal string option_ios_splashscreen_iphone_retina_portrait { get; set; }
            [DataMember] internal string option_ios_splashscreen_iphone_5_landscape { get; set; }
            [DataMember] internal string option_ios_splashscreen_iphone_5_portrait { get; set; }
            [DataMember] internal string option_ios_splashscreen_iphone_6_landscape { get; set; }
            [DataMember] internal string option_ios_splashscreen_iphone_6_portrait { get; set; }
            [DataMember] internal string option_ios_splashscreen_iphone_6_plus_landscape { get; set; }
            [DataMember] internal string option_ios_splashscreen_iphone_6_plus_portrait { get; set; }
            [DataMember] internal string option_ios_splashscreen_ipad_landscape { get; set; }
            [DataMember] internal string option_ios_splashscreen_ipad_portrait { get; set; }
            [DataMember] internal string option_ios_splashscreen_ipad_retina_landscape { get; set; }
            [DataMember] internal string option_ios_splashscreen_ipad_retina_portrait { get; set; }
            [DataMember] internal string option_ios_splashscreen_ipad_ios7_landscape { get; set; }
            [DataMember] internal string option_ios_splashscreen_ipad_ios7_portrait { get; set; }
            [DataMember] internal string option_ios_splashscreen_ipad_retina_ios7_landscape { get; set; }
            [DataMember] internal string option_ios_splashscreen_ipad_retina_ios7_portrait { get; set; }

            /// <summary>
            /// Further older splash option names. These members are internal but marked
            /// [DataMember], which data-contract serialization honours for non-public members.
            /// </summary>
            [DataMember] internal string option_ios_splashscreen_iphone_ios56_portrait { get; set; }
            [DataMember] internal string option_ios_splashscreen_iphone_ios56_2x_portrait { get; set; }
            [DataMember] internal string option_ios_splashscreen_iphone_ios56_retina4_portrait { get; set; }
            [DataMember] internal string option_ios_splashscreen_iphone_ios7_2x_portrait { get; set; }
            [DataMember] internal string option_ios_splashscreen_iphone_ios7_retina4_portrait { get; set; }
            [DataMember] internal string option_ios_splashscreen_iphone_ios8_55_portrait { get; set; }
            [DataMember] internal string option_ios_splashscreen_iphone_ios8_47_portrait { get; set; }
            [DataMember] internal string option_ios_splashscreen_iphone_ios8_55_landscape { get; set; }
            [DataMember] internal string option_ios_splashscreen_iphone_x_landscape { get; set; }
            [DataMember] internal string option_ios_splashscreen_iphone_x_portrait { get; set; }
            [DataMember] internal string option_ios_splashscreen_iphone_xr_portrait { get; set; }
            [DataMember] internal string option_ios_splashscreen_iphone_xr_landscape { get; set; }
            [DataMember] internal string option_ios_splashscreen_iphone_xs_max_portrait { get; set; }
            [DataMember] internal string option_ios_splashscreen_iphone_xs_max_landscape { get; set; }
            [DataMember] internal string option_ios_splashscreen_ipad_ios56_landscape { get; set; }
            [DataMember] internal string option_ios_splashscreen_ipad_ios56_portrait { get; set; }
            [DataMember] internal string option_ios_splashscreen_ipad_ios56_x2_landscape { get; set; }
            [DataMember] internal string option_ios_splashscreen_ipad_ios56_x2_portrait { get; set; }
        }
        #endregion
    }
}
