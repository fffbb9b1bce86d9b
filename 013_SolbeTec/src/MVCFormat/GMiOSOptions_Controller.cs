/*
 * Exposes the iOS build options stored in a GMiOSOptions_Model as properties of a controller, so
 * the inspector and preference machinery named in the attributes can read and write them. Each
 * getter reads straight through objectModel, and each setter writes through only while the model's
 * locked flag is false. When the model is locked, an assignment is dropped without an error. The
 * controller holds no fields of its own: every access goes back to the m_pObject field kept by
 * GMOptionsBase_Controller, so a change to that field shows up at once. The attributes on each
 * property pair an inspector entry with a dotted preference key, a display label, a localisation
 * key and an ePrefType value, which groups the options into product information, build settings,
 * icons, images and graphics.
 */
using System;
using SolbeTec.Core.Utils;
using SolbeTec.Core.Utils.Preferences;
using SolbeTec.Inspector;

namespace SolbeTec.MVCFormat
{
    /// <summary>
    /// Registered with the inspector under the name "GMiOSOptions" without localisation. Derives
    /// from GMOptionsBase_Controller, whose m_pObject field holds the model that every property
    /// here reads and writes.
    /// </summary>
    [Inspectable("GMiOSOptions", null, 1379, IsLocalised = false)]
    public class GMiOSOptions_Controller : GMOptionsBase_Controller
    {
        /// <summary>
        /// Casts the shared m_pObject to the iOS model with `as` on every use, with nothing cached.
        /// If m_pObject holds a model of another type, this returns null, and the first property
        /// access through it throws NullReferenceException.
        /// </summary>
        GMiOSOptions_Model objectModel
        {
            get
            {
                // The `as` cast is what lets a mismatched model pass silently here and fail later
                // at the member access.
                return m_pObject as GMiOSOptions_Model;
            }
        }
        
        /// <summary>
        /// Reports the model type this controller works with. It must stay in step with the
        /// constructor's parameter type and the cast in objectModel, otherwise objectModel would
        /// yield null for the model actually supplied.
        /// </summary>
        internal override Type ModelType
        {
            get
            {
                return typeof(GMiOSOptions_Model);
            }
        }

        /// <summary>
        /// Hides the base member with `new`, so code holding this object as
        /// GMOptionsBase_Controller gets the base view, not this typed one. Returns null when the
        /// model's view is not a GMiOSOptions_View.
        /// </summary>
        public new GMiOSOptions_View view
        {
            get
            {
                return m_pObject.view as GMiOSOptions_View;
            }
        }

        /// <summary>
        /// Hides the base member with `new` and returns the base controller's type for every
        /// instance. A call through a base-typed reference reaches the base member instead.
        /// </summary>
        public new Type parentType
        {
                get
                {
                    return typeof(GMOptionsBase_Controller);
                }
        }

        /// <summary>
        /// Hides the base member with `new` and returns this same instance typed as the base
        /// controller, not a separate object. As with parentType, only callers that see the derived
        /// type reach this version.
        /// </summary>
        public new GMOptionsBase_Controller parent
        {
                get
                {
                    return this;
                }
        }

        /// <summary>
        /// First of the product information options, all keyed under "game.iOS.General.Product
        /// Information". Stored as plain text through ePrefType.text_string, with no filtering in
        /// the setter.
        /// </summary>
        [Inspectable("option_ios_display_name", "Inspector_Tooltip_option_ios_display_name", 1408, IsLocalised = false)]
        [Prefs("game.iOS.General.Product Information.display_name", int.MaxValue, "Display Name", "ggs_displayname", ePrefType.text_string)]
        public string option_ios_display_name
        {
            get
            {
                // Reads the model on every call, so the result is whatever the model holds now,
                // not a value remembered by the controller.
                return objectModel.option_ios_display_name;
            }
            set
            {
                // While the model is locked, the new value is discarded with no exception. A
                // caller that reads back after assigning sees the old value. The same guard is
                // repeated in every setter in this class.
                if (!objectModel.locked)
                {
                    objectModel.option_ios_display_name = value;
                }
            }
        }
        /// <summary>
        /// Uses ePrefType.text_filtered, followed by "InvalidCharString" and a string of characters
        /// handed to Prefs. That string is a C# literal, so \\ and \" in it each stand for a single
        /// backslash and a double quote. The setter itself does not filter, so any string assigned
        /// in code reaches the model unchanged.
        /// </summary>
        [Inspectable("option_ios_bundle_name", "Inspector_Tooltip_option_ios_bundle_name", 1419, IsLocalised = false)]
        [Prefs("game.iOS.General.Product Information.bundle_name", int.MaxValue, "Bundle Name", "ggs_bundlename", ePrefType.text_filtered, "InvalidCharString", "\\:?\"<>|@#!£$%^&(){}[], ~`;_¬+='/")]
        public string option_ios_bundle_name
        {
            get
            {
                return objectModel.option_ios_bundle_name;
            }
            set
            {
                if (!objectModel.locked)
                {
                    objectModel.option_ios_bundle_name = value;
                }
            }
        }
        /// <summary>
        /// Typed as BuildVersion rather than string, and tagged ePrefType.children with an extra
        /// argument of 3. The setter stores the instance it is given, subject only to the lock.
        /// </summary>
        [Inspectable("option_ios_version", "Inspector_Tooltip_option_ios_version", 1430, IsLocalised = false)]
        [Prefs("game.iOS.General.Product Information.version", int.MaxValue, "Version", "ggs_version", ePrefType.children, 3)]
        public SolbeTec.Core.Utils.BuildVersion option_ios_version
        {
            get
            {
                return objectModel.option_ios_version;
            }
            set
            {
                if (!objectModel.locked)
                {
                    objectModel.option_ios_version = value;
                }
            }
        }
        /// <summary>
        /// The property name says output_dir, but the preference key ends in app_output and the
        /// label is "App Output". A search for one name will not find the other.
        /// </summary>
        [Inspectable("option_ios_output_dir", "Inspector_Tooltip_option_ios_output_dir", 1441, IsLocalised = false)]
        [Prefs("game.iOS.General.Product Information.app_output", int.MaxValue, "App Output", "ggs_app_output", ePrefType.text_string)]
        public string option_ios_output_dir
        {
            get
            {
                return objectModel.option_ios_output_dir;
            }
            set
            {
                if (!objectModel.locked)
                {
                    objectModel.option_ios_output_dir = value;
                }
            }
        }
        /// <summary>
        /// The preference key spells out team_identifier. This is the only property here whose
        /// Prefs arguments include a "tooltip:"-prefixed localisation key after the type.
        /// </summary>
        [Inspectable("option_ios_team_id", "Inspector_Tooltip_option_ios_team_id", 1452, IsLocalised = false)]
        [Prefs("game.iOS.General.Product Information.team_identifier", int.MaxValue, "Team Identifier", "ggs_team_identifier", ePrefType.text_string, "tooltip:ggs_team_id_tooltip")]
        public string option_ios_team_id
        {
            get
            {
                return objectModel.option_ios_team_id;
            }
            set
            {
                if (!objectModel.locked)
                {
                    objectModel.option_ios_team_id = value;
                }
            }
        }
        /// <summary>
        /// First of four independent orientation booleans under "Build Settings.Orientation".
        /// Nothing in this class keeps at least one of them true, so all four can be set to false.
        /// </summary>
        [Inspectable("option_ios_orientation_portrait", "Inspector_Tooltip_option_ios_orientation_portrait", 1463, IsLocalised = false)]
        [Prefs("game.iOS.General.Build Settings.Orientation.orientation_portrait", int.MaxValue, "Allow Portrait Orientation", "ggs_portrait_orientation", ePrefType.boolean)]
        public bool option_ios_orientation_portrait
        {
            get
            {
                return objectModel.option_ios_orientation_portrait;
            }
            set
            {
                if (!objectModel.locked)
                {
                    objectModel.option_ios_orientation_portrait = value;
                }
            }
        }
        /// <summary>
        /// The flipped portrait flag is stored separately from the plain portrait flag. Setting one
        /// leaves the other unchanged.
        /// </summary>
        [Inspectable("option_ios_orientation_portrait_flipped", "Inspector_Tooltip_option_ios_orientation_portrait_flipped", 1474, IsLocalised = false)]
        [Prefs("game.iOS.General.Build Settings.Orientation.orientation_portrait_flipped", int.MaxValue, "Allow Flipped Portrait Orientation", "ggs_flipped_portrait_orientation", ePrefType.boolean)]
        public bool option_ios_orientation_portrait_flipped
        {
            get
            {
                return objectModel.option_ios_orientation_portrait_flipped;
            }
            set
            {
                if (!objectModel.locked)
                {
                    objectModel.option_ios_orientation_portrait_flipped = value;
                }
            }
        }
        /// <summary>
        /// The property is named plain landscape, but its preference key is
        /// orientation_landscape_left. The flipped property below maps to
        /// orientation_landscape_right.
        /// </summary>
        [Inspectable("option_ios_orientation_landscape", "Inspector_Tooltip_option_ios_orientation_landscape", 1485, IsLocalised = false)]
        [Prefs("game.iOS.General.Build Settings.Orientation.orientation_landscape_left", int.MaxValue, "Allow Landscape Orientation", "ggs_landscape_orientation", ePrefType.boolean)]
        public bool option_ios_orientation_landscape
        {
            get
            {
                return objectModel.option_ios_orientation_landscape;
            }
            set
            {
                if (!objectModel.locked)
                {
                    objectModel.option_ios_orientation_landscape = value;
                }
            }
        }
        /// <summary>
        /// Pairs with option_ios_orientation_landscape; the two are guarded and stored
        /// independently.
        /// </summary>
        [Inspectable("option_ios_orientation_landscape_flipped", "Inspector_Tooltip_option_ios_orientation_landscape_flipped", 1496, IsLocalised = false)]
        [Prefs("game.iOS.General.Build Settings.Orientation.orientation_landscape_right", int.MaxValue, "Allow Flipped Landscape Orientation", "ggs_flipped_landscape_orientation", ePrefType.boolean)]
        public bool option_ios_orientation_landscape_flipped
        {
            get
            {
                return objectModel.option_ios_orientation_landscape_flipped;
            }
            set
            {
                if (!objectModel.locked)
                {
                    objectModel.option_ios_orientation_landscape_flipped = value;
                }
            }
        }
        /// <summary>
        /// An int chosen through a radio group with three label keys. The setter performs no range
        /// check, so any int, including negatives, reaches the model if it is unlocked.
        /// </summary>
        [Inspectable("option_ios_devices", "Inspector_Tooltip_option_ios_devices", 1507, IsLocalised = false)]
        [Prefs("game.iOS.General.Build Settings.devices", int.MaxValue, "Device Support", "ggs_device_support", ePrefType.radio_group, "ggs_ios_devices_iphone_and_touch", "ggs_ios_devices_ipad", "ggs_both")]
        public int option_ios_devices
        {
            get
            {
                return objectModel.option_ios_devices;
            }
            set
            {
                if (!objectModel.locked)
                {
                    objectModel.option_ios_devices = value;
                }
            }
        }
        /// <summary>
        /// Unlike its neighbours, the preference key sits directly under "game.iOS.General" and
        /// reuses the property's own name as its last segment.
        /// </summary>
        [Inspectable("option_ios_defer_home_indicator", "Inspector_Tooltip_option_ios_defer_home_indicator", 1518, IsLocalised = false)]
        [Prefs("game.iOS.General.option_ios_defer_home_indicator", int.MaxValue, "Defer Home Indicator Input", "ggs_ios_defer_home_indicator", ePrefType.boolean)]
        public bool option_ios_defer_home_indicator
        {
            get
            {
                return objectModel.option_ios_defer_home_indicator;
            }
            set
            {
                if (!objectModel.locked)
                {
                    objectModel.option_ios_defer_home_indicator = value;
                }
            }
        }
        /// <summary>
        /// Start of the icon paths. Each is a string with ePrefType.image_path, width and height
        /// arguments equal to the number in its name, a default relative path, then "", false and
        /// "icon". For example, 120 gives 120, 120 and the literal "icons\\app\\iphone_120.png",
        /// which stores as icons\app\iphone_120.png.
        /// </summary>
        [Inspectable("option_ios_icon_iphone_app_120", "Inspector_Tooltip_option_ios_icon_iphone_app_120", 1529, IsLocalised = false)]
        [Prefs("game.iOS.Icons.App Icon.iPhone.120", 120, "120x120 Icon", "ggs_icon_iphone_app_120", ePrefType.image_path, 120, 120, "icons\\app\\iphone_120.png", "", false, "icon")]
        public string option_ios_icon_iphone_app_120
        {
            get
            {
                return objectModel.option_ios_icon_iphone_app_120;
            }
            set
            {
                if (!objectModel.locked)
                {
                    objectModel.option_ios_icon_iphone_app_120 = value;
                }
            }
        }
        /// <summary>
        /// The larger iPhone app icon follows the same pattern, with 180 repeated as the second
        /// argument, width and height.
        /// </summary>
        [Inspectable("option_ios_icon_iphone_app_180", "Inspector_Tooltip_option_ios_icon_iphone_app_180", 1540, IsLocalised = false)]
        [Prefs("game.iOS.Icons.App Icon.iPhone.180", 180, "180x180 Icon", "ggs_icon_iphone_app_180", ePrefType.image_path, 180, 180, "icons\\app\\iphone_180.png", "", false, "icon")]
        public string option_ios_icon_iphone_app_180
        {
            get
            {
                return objectModel.option_ios_icon_iphone_app_180;
            }
            set
            {
                if (!objectModel.locked)
                {
                    objectModel.option_ios_icon_iphone_app_180 = value;
                }
            }
        }
        /// <summary>
        /// iPad app icons begin here under the "App Icon.iPad" key group. Their defaults are named
        /// ipad_ rather than iphone_.
        /// </summary>
        [Inspectable("option_ios_icon_ipad_app_76", "Inspector_Tooltip_option_ios_icon_ipad_app_76", 1551, IsLocalised = false)]
        [Prefs("game.iOS.Icons.App Icon.iPad.76", 76, "76x76 Icon", "ggs_icon_ipad_app_76", ePrefType.image_path, 76, 76, "icons\\app\\ipad_76.png", "", false, "icon")]
        public string option_ios_icon_ipad_app_76
        {
            get
            {
                return objectModel.option_ios_icon_ipad_app_76;
            }
            set
            {
                if (!objectModel.locked)
                {
                    objectModel.option_ios_icon_ipad_app_76 = value;
                }
            }
        }
        /// <summary>
        /// Same 152 is used for the second argument, width and height, with its own default file
        /// under icons\app.
        /// </summary>
        [Inspectable("option_ios_icon_ipad_app_152", "Inspector_Tooltip_option_ios_icon_ipad_app_152", 1562, IsLocalised = false)]
        [Prefs("game.iOS.Icons.App Icon.iPad.152", 152, "152x152 Icon", "ggs_icon_ipad_app_152", ePrefType.image_path, 152, 152, "icons\\app\\ipad_152.png", "", false, "icon")]
        public string option_ios_icon_ipad_app_152
        {
            get
            {
                return objectModel.option_ios_icon_ipad_app_152;
            }
            set
            {
                if (!objectModel.locked)
                {
                    objectModel.option_ios_icon_ipad_app_152 = value;
                }
            }
        }
        /// <summary>
        /// The single iPad Pro app icon has width and height of 167 and a default under icons\app.
        /// </summary>
        [Inspectable("option_ios_icon_ipad_pro_app_167", "Inspector_Tooltip_option_ios_icon_ipad_pro_app_167", 1573, IsLocalised = false)]
        [Prefs("game.iOS.Icons.App Icon.iPad Pro.167", 76, "167x167 Icon", "ggs_icon_ipad_pro_app_167", ePrefType.image_path, 167, 167, "icons\\app\\ipad_pro_167.png", "", false, "icon")]
        public string option_ios_icon_ipad_pro_app_167
        {
            get
            {
                return objectModel.option_ios_icon_ipad_pro_app_167;
            }
            set
            {
                if (!objectModel.locked)
                {
                    objectModel.option_ios_icon_ipad_pro_app_167 = value;
                }
            }
        }
        /// <summary>
        /// Notification icons for iPhone, keyed under "Icons.Notification" with defaults in
        /// icons\notification.
        /// </summary>
        [Inspectable("option_ios_icon_iphone_notification_40", "Inspector_Tooltip_option_ios_icon_iphone_notification_40", 1584, IsLocalised = false)]
        [Prefs("game.iOS.Icons.Notification.iPhone.40", 40, "40x40 Icon", "ggs_icon_iphone_notification_40", ePrefType.image_path, 40, 40, "icons\\notification\\iphone_40.png", "", false, "icon")]
        public string option_ios_icon_iphone_notification_40
        {
            get
            {
                return objectModel.option_ios_icon_iphone_notification_40;
            }
            set
            {
                if (!objectModel.locked)
                {
                    objectModel.option_ios_icon_iphone_notification_40 = value;
                }
            }
        }
        /// <summary>
        /// The 60 variant pairs with the 40 one above. Each has its own key and default file.
        /// </summary>
        [Inspectable("option_ios_icon_iphone_notification_60", "Inspector_Tooltip_option_ios_icon_iphone_notification_60", 1595, IsLocalised = false)]
        [Prefs("game.iOS.Icons.Notification.iPhone.60", 60, "60x60 Icon", "ggs_icon_iphone_notification_60", ePrefType.image_path, 60, 60, "icons\\notification\\iphone_60.png", "", false, "icon")]
        public string option_ios_icon_iphone_notification_60
        {
            get
            {
                return objectModel.option_ios_icon_iphone_notification_60;
            }
            set
            {
                if (!objectModel.locked)
                {
                    objectModel.option_ios_icon_iphone_notification_60 = value;
                }
            }
        }
        /// <summary>
        /// iPad notification icons. The smallest size in this class, 20, appears here.
        /// </summary>
        [Inspectable("option_ios_icon_ipad_notification_20", "Inspector_Tooltip_option_ios_icon_ipad_notification_20", 1606, IsLocalised = false)]
        [Prefs("game.iOS.Icons.Notification.iPad.20", 20, "20x20 Icon", "ggs_icon_ipad_notification_20", ePrefType.image_path, 20, 20, "icons\\notification\\ipad_20.png", "", false, "icon")]
        public string option_ios_icon_ipad_notification_20
        {
            get
            {
                return objectModel.option_ios_icon_ipad_notification_20;
            }
            set
            {
                if (!objectModel.locked)
                {
                    objectModel.option_ios_icon_ipad_notification_20 = value;
                }
            }
        }
        /// <summary>
        /// Shares the 40 size with the iPhone notification icon and the iPad spotlight icon, but
        /// has its own key and default file, so each is set separately.
        /// </summary>
        [Inspectable("option_ios_icon_ipad_notification_40", "Inspector_Tooltip_option_ios_icon_ipad_notification_40", 1617, IsLocalised = false)]
        [Prefs("game.iOS.Icons.Notification.iPad.40", 40, "40x40 Icon", "ggs_icon_ipad_notification_40", ePrefType.image_path, 40, 40, "icons\\notification\\ipad_40.png", "", false, "icon")]
        public string option_ios_icon_ipad_notification_40
        {
            get
            {
                return objectModel.option_ios_icon_ipad_notification_40;
            }
            set
            {
                if (!objectModel.locked)
                {
                    objectModel.option_ios_icon_ipad_notification_40 = value;
                }
            }
        }
        /// <summary>
        /// Spotlight icons keyed under "Icons.Spotlight" with defaults in icons\spotlight.
        /// </summary>
        [Inspectable("option_ios_icon_iphone_spotlight_80", "Inspector_Tooltip_option_ios_icon_iphone_spotlight_80", 1628, IsLocalised = false)]
        [Prefs("game.iOS.Icons.Spotlight.iPhone.80", 80, "80x80 Icon", "ggs_icon_iphone_spotlight_80", ePrefType.image_path, 80, 80, "icons\\spotlight\\iphone_80.png", "", false, "icon")]
        public string option_ios_icon_iphone_spotlight_80
        {
            get
            {
                return objectModel.option_ios_icon_iphone_spotlight_80;
            }
            set
            {
                if (!objectModel.locked)
                {
                    objectModel.option_ios_icon_iphone_spotlight_80 = value;
                }
            }
        }
        /// <summary>
        /// Shares its size with the 120 iPhone app icon, yet has a separate key and default path,
        /// so changing one does not change the other.
        /// </summary>
        [Inspectable("option_ios_icon_iphone_spotlight_120", "Inspector_Tooltip_option_ios_icon_iphone_spotlight_120", 1639, IsLocalised = false)]
        [Prefs("game.iOS.Icons.Spotlight.iPhone.120", 120, "120x120 Icon", "ggs_icon_iphone_spotlight_120", ePrefType.image_path, 120, 120, "icons\\spotlight\\iphone_120.png", "", false, "icon")]
        public string option_ios_icon_iphone_spotlight_120
        {
            get
            {
                return objectModel.option_ios_icon_iphone_spotlight_120;
            }
            set
            {
                if (!objectModel.locked)
                {
                    objectModel.option_ios_icon_iphone_spotlight_120 = value;
                }
            }
        }
        /// <summary>
        /// iPad spotlight icons, 40 and 80, mirror the iPhone pair's structure with ipad_ default
        /// names.
        /// </summary>
        [Inspectable("option_ios_icon_ipad_spotlight_40", "Inspector_Tooltip_option_ios_icon_ipad_spotlight_40", 1650, IsLocalised = false)]
        [Prefs("game.iOS.Icons.Spotlight.iPad.40", 40, "40x40 Icon", "ggs_icon_ipad_spotlight_40", ePrefType.image_path, 40, 40, "icons\\spotlight\\ipad_40.png", "", false, "icon")]
        public string option_ios_icon_ipad_spotlight_40
        {
            get
            {
                return objectModel.option_ios_icon_ipad_spotlight_40;
            }
            set
            {
                if (!objectModel.locked)
                {
                    objectModel.option_ios_icon_ipad_spotlight_40 = value;
                }
            }
        }
        /// <summary>
        /// The 80 size also appears for the iPhone spotlight icon; the keys differ only in the
        /// iPhone or iPad segment.
        /// </summary>
        [Inspectable("option_ios_icon_ipad_spotlight_80", "Inspector_Tooltip_option_ios_icon_ipad_spotlight_80", 1661, IsLocalised = false)]
        [Prefs("game.iOS.Icons.Spotlight.iPad.80", 80, "80x80 Icon", "ggs_icon_ipad_spotlight_80", ePrefType.image_path, 80, 80, "icons\\spotlight\\ipad_80.png", "", false, "icon")]
        public string option_ios_icon_ipad_spotlight_80
        {
            get
            {
                return objectModel.option_ios_icon_ipad_spotlight_80;
            }
            set
            {
                if (!objectModel.locked)
                {
                    objectModel.option_ios_icon_ipad_spotlight_80 = value;
                }
            }
        }
        /// <summary>
        /// Settings icons keyed under "Icons.Settings" with defaults in icons\settings.
        /// </summary>
        [Inspectable("option_ios_icon_iphone_settings_58", "Inspector_Tooltip_option_ios_icon_iphone_settings_58", 1672, IsLocalised = false)]
        [Prefs("game.iOS.Icons.Settings.iPhone.58", 58, "58x58 Icon", "ggs_icon_iphone_settings_58", ePrefType.image_path, 58, 58, "icons\\settings\\iphone_58.png", "", false, "icon")]
        public string option_ios_icon_iphone_settings_58
        {
            get
            {
                return objectModel.option_ios_icon_iphone_settings_58;
            }
            set
            {
                if (!objectModel.locked)
                {
                    objectModel.option_ios_icon_iphone_settings_58 = value;
                }
            }
        }
        /// <summary>
        /// The 87 size appears only here among the icons.
        /// </summary>
        [Inspectable("option_ios_icon_iphone_settings_87", "Inspector_Tooltip_option_ios_icon_iphone_settings_87", 1683, IsLocalised = false)]
        [Prefs("game.iOS.Icons.Settings.iPhone.87", 87, "87x87 Icon", "ggs_icon_iphone_settings_87", ePrefType.image_path, 87, 87, "icons\\settings\\iphone_87.png", "", false, "icon")]
        public string option_ios_icon_iphone_settings_87
        {
            get
            {
                return objectModel.option_ios_icon_iphone_settings_87;
            }
            set
            {
                if (!objectModel.locked)
                {
                    objectModel.option_ios_icon_iphone_settings_87 = value;
                }
            }
        }
        /// <summary>
        /// iPad settings icons. The 29 size is unique to this entry.
        /// </summary>
        [Inspectable("option_ios_icon_ipad_settings_29", "Inspector_Tooltip_option_ios_icon_ipad_settings_29", 1694, IsLocalised = false)]
        [Prefs("game.iOS.Icons.Settings.iPad.29", 29, "29x29 Icon", "ggs_icon_ipad_settings_29", ePrefType.image_path, 29, 29, "icons\\settings\\ipad_29.png", "", false, "icon")]
        public string option_ios_icon_ipad_settings_29
        {
            get
            {
                return objectModel.option_ios_icon_ipad_settings_29;
            }
            set
            {
                if (!objectModel.locked)
                {
                    objectModel.option_ios_icon_ipad_settings_29 = value;
                }
            }
        }
        /// <summary>
        /// Same 58 size as the iPhone settings icon above, with a key that differs only in the iPad
        /// segment.
        /// </summary>
        [Inspectable("option_ios_icon_ipad_settings_58", "Inspector_Tooltip_option_ios_icon_ipad_settings_58", 1705, IsLocalised = false)]
        [Prefs("game.iOS.Icons.Settings.iPad.58", 58, "58x58 Icon", "ggs_icon_ipad_settings_58", ePrefType.image_path, 58, 58, "icons\\settings\\ipad_58.png", "", false, "icon")]
        public string option_ios_icon_ipad_settings_58
        {
            get
            {
                return objectModel.option_ios_icon_ipad_settings_58;
            }
            set
            {
                if (!objectModel.locked)
                {
                    objectModel.option_ios_icon_ipad_settings_58 = value;
                }
            }
        }
        /// <summary>
        /// Largest fixed size here, 1024 for each size argument, with its default in icons\itunes.
        /// </summary>
        [Inspectable("option_ios_icon_itunes_artwork_1024", "Inspector_Tooltip_option_ios_icon_itunes_artwork_1024", 1716, IsLocalised = false)]
        [Prefs("game.iOS.Icons.iTunes Artwork.1024", 1024, "1024x1024 Icon", "ggs_icon_itunes_artwork_1024", ePrefType.image_path, 1024, 1024, "icons\\itunes\\itunes_1024.png", "", false, "icon")]
        public string option_ios_icon_itunes_artwork_1024
        {
            get
            {
                return objectModel.option_ios_icon_itunes_artwork_1024;
            }
            set
            {
                if (!objectModel.locked)
                {
                    objectModel.option_ios_icon_itunes_artwork_1024 = value;
                }
            }
        }
        /// <summary>
        /// Typed as Colour, keyed under "game.iOS.Images" with a second argument of 0, as the
        /// launchscreen images use. Its localisation key, PlatformImage_BorderColour, does not
        /// follow the ggs_ names used elsewhere.
        /// </summary>
        [Inspectable("option_ios_splashscreen_background_colour", "Inspector_Tooltip_option_ios_splashscreen_background_colour", 1727, IsLocalised = false)]
        [Prefs("game.iOS.Images.background_colour", 0, "Background draw colour", "PlatformImage_BorderColour", ePrefType.colour)]
        public SolbeTec.Core.Utils.Colour option_ios_splashscreen_background_colour
        {
            get
            {
                return objectModel.option_ios_splashscreen_background_colour;
            }
            set
            {
                if (!objectModel.locked)
                {
                    objectModel.option_ios_splashscreen_background_colour = value;
                }
            }
        }
        /// <summary>
        /// An image_path entry with width and height -1 instead of fixed sizes, and without the
        /// trailing "", false, "icon" arguments that the icon entries pass. Its default literal
        /// stores as splash\launchscreen.png.
        /// </summary>
        [Inspectable("option_ios_launchscreen_image", "Inspector_Tooltip_option_ios_launchscreen_image", 1738, IsLocalised = false)]
        [Prefs("game.iOS.Images.launchscreen", 0, "Launchscreen Image", "ggs_ios_launchscreen", ePrefType.image_path, -1, -1, "splash\\launchscreen.png")]
        public string option_ios_launchscreen_image
        {
            get
            {
                return objectModel.option_ios_launchscreen_image;
            }
            set
            {
                if (!objectModel.locked)
                {
                    objectModel.option_ios_launchscreen_image = value;
                }
            }
        }
        /// <summary>
        /// Landscape counterpart of the launchscreen image, with the same -1 sizes and a default of
        /// splash\launchscreen-landscape.png.
        /// </summary>
        [Inspectable("option_ios_launchscreen_image_landscape", "Inspector_Tooltip_option_ios_launchscreen_image_landscape", 1749, IsLocalised = false)]
        [Prefs("game.iOS.Images.launchscreen_landscape", 0, "Launchscreen Landscape Image", "ggs_ios_launchscreen_landscape", ePrefType.image_path, -1, -1, "splash\\launchscreen-landscape.png")]
        public string option_ios_launchscreen_image_landscape
        {
            get
            {
                return objectModel.option_ios_launchscreen_image_landscape;
            }
            set
            {
                if (!objectModel.locked)
                {
                    objectModel.option_ios_launchscreen_image_landscape = value;
                }
            }
        }
        /// <summary>
        /// An int picked from three radio labels named after eImageGenerationType values: keep
        /// aspect ratio, crop to fit and stretch. As with the other int options, the setter does
        /// not check the range.
        /// </summary>
        [Inspectable("option_ios_launchscreen_fill", "Inspector_Tooltip_option_ios_launchscreen_fill", 1760, IsLocalised = false)]
        [Prefs("game.iOS.Images.launchscreen_fill", int.MaxValue, "Fill Type", "ggs_launchscreen_fill", ePrefType.radio_group, "ListBoxEnum_eImageGenerationType_KeepAspectRatio", "ListBoxEnum_eImageGenerationType_CropToFit", "ListBoxEnum_eImageGenerationType_Stretch")]
        public int option_ios_launchscreen_fill
        {
            get
            {
                return objectModel.option_ios_launchscreen_fill;
            }
            set
            {
                if (!objectModel.locked)
                {
                    objectModel.option_ios_launchscreen_fill = value;
                }
            }
        }
        /// <summary>
        /// Graphics options keyed under "game.iOS.Graphics.Options". This one is a plain boolean.
        /// </summary>
        [Inspectable("option_ios_interpolate_pixels", "Inspector_Tooltip_option_ios_interpolate_pixels", 1771, IsLocalised = false)]
        [Prefs("game.iOS.Graphics.Options.interpolate_pixels", int.MaxValue, "Interpolate colours between pixels", "ggs_interpolate_pixels", ePrefType.boolean)]
        public bool option_ios_interpolate_pixels
        {
            get
            {
                return objectModel.option_ios_interpolate_pixels;
            }
            set
            {
                if (!objectModel.locked)
                {
                    objectModel.option_ios_interpolate_pixels = value;
                }
            }
        }
        /// <summary>
        /// A separate boolean under the same graphics group. It is independent of interpolation and
        /// scaling.
        /// </summary>
        [Inspectable("option_ios_half_ipad1_textures", "Inspector_Tooltip_option_ios_half_ipad1_textures", 1782, IsLocalised = false)]
        [Prefs("game.iOS.Graphics.Options.half_ipad1_textures", int.MaxValue, "Half iPad1 Texture Sizes", "ggs_half_ipad1_textures", ePrefType.boolean)]
        public bool option_ios_half_ipad1_textures
        {
            get
            {
                return objectModel.option_ios_half_ipad1_textures;
            }
            set
            {
                if (!objectModel.locked)
                {
                    objectModel.option_ios_half_ipad1_textures = value;
                }
            }
        }
        /// <summary>
        /// A radio group with only two labels, keep aspect ratio and full scale, stored as an int
        /// with no range check.
        /// </summary>
        [Inspectable("option_ios_scale", "Inspector_Tooltip_option_ios_scale", 1793, IsLocalised = false)]
        [Prefs("game.iOS.Graphics.Options.scale", int.MaxValue, "Scaling", "ggs_scaling", ePrefType.radio_group, "ggs_graphics_scale_keepaspectratio", "ggs_graphics_scale_fullscale")]
        public int option_ios_scale
        {
            get
            {
                return objectModel.option_ios_scale;
            }
            set
            {
                if (!objectModel.locked)
                {
                    objectModel.option_ios_scale = value;
                }
            }
        }
        /// <summary>
        /// Stored as a string, with ePrefType.texture_page_gadget followed by "ios" and five size
        /// strings from 256x256 to 4096x4096. The setter accepts any string, not only those five.
        /// </summary>
        [Inspectable("option_ios_texture_page", "Inspector_Tooltip_option_ios_texture_page", 1804, IsLocalised = false)]
        [Prefs("game.iOS.Graphics.Options.texture_page", int.MaxValue, "Texture Page Size", "ggs_texturepage_size", ePrefType.texture_page_gadget, "ios", "256x256", "512x512", "1024x1024", "2048x2048", "4096x4096")]
        public string option_ios_texture_page
        {
            get
            {
                return objectModel.option_ios_texture_page;
            }
            set
            {
                if (!objectModel.locked)
                {
                    objectModel.option_ios_texture_page = value;
                }
            }
        }

        #region Constructor
        // Constructor
        public GMiOSOptions_Controller(GMiOSOptions_Model _model)
            : base(_model)
        {
        }
        #endregion

        #region Overrides
        // Clone
        public new GMiOSOptions_Controller Clone()
        {
            // Hides the base Clone with `new` and casts its result. If the base returns an object
            // of another type, the cast throws InvalidCastException, and a null result stays null.
            // Calling Clone through a base-typed reference runs the base method and returns the
            // base type.
            return (GMiOSOptions_Controller)(base.Clone());
        }
        #endregion
    }
}
