/*
 * Holds a project's Android build options as a serializable model. Each option is a property that
 * reads through GetConfigProperty and writes through SetConfigProperty, and a private field gives
 * its base value and default. Setters do nothing while the model is locked or deleted, and they
 * raise Throw_OnChange only when the value really differs. Copy and OverwriteWithModel pull every
 * field from another model of this type: Copy raises change events, OverwriteWithModel fills a
 * change list instead. Finalise puts back defaults for empty settings, FixDeprecatedValues resets
 * image paths whose file is reported not found, and the controller and view objects are created on
 * first access.
 */
using Core;
using Core.CoreOS.FileAPI;
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using SolbeTec;
using SolbeTec.Core.Utils;
using SolbeTec.FileAPI;
using SolbeTec.MVC;
using SolbeTec.Resources;

namespace SolbeTec.MVCFormat
{
    /// <summary>
    /// [DataMember] sits on the properties, not the fields, so serialization goes through the
    /// config-aware getters and setters. Adding an option takes four matching edits: a backing
    /// field with its default, a property whose name string equals the property name, one line in
    /// Copy and one in OverwriteWithModel. If either of the last two lines is missing, that option
    /// is not carried between models.
    /// </summary>
    [DataContract]
    public class GMAndroidOptions_Model : GMOptionsBase_Model
    {
        /// <summary>
        /// Parses the text "1.0" on every read rather than caching the result. The first two
        /// constructors store this value in m_mvcversion.
        /// </summary>
        internal static MVCVersion LatestMVCVersion { get { return MVCVersion.Parse("1.0"); } }
        /// <summary>
        /// Hides the base controller with a typed one. The first read finds m_controller null and
        /// calls CreateController, which fills it through CreateAccess. The as-cast returns null
        /// rather than throwing if the stored object is not a GMAndroidOptions_Controller.
        /// </summary>
        public new GMAndroidOptions_Controller controller { get { if (null == m_controller) { CreateController(); } return m_controller as GMAndroidOptions_Controller; } }
        /// <summary>
        /// Works the same way as controller, for the view. The first read calls CreateView when
        /// m_view is null, and the as-cast yields null if CreateAccess produced anything other than
        /// a GMAndroidOptions_View.
        /// </summary>
        public new GMAndroidOptions_View view { get { if (null == m_view) { CreateView(); } return m_view as GMAndroidOptions_View; } }
        /// <summary>
        /// Always reports the base options model type, not this class's own type, so callers that
        /// use it treat this model as a GMOptionsBase_Model.
        /// </summary>
        public Type parentType { get { return typeof(GMOptionsBase_Model); } }
        /// <summary>
        /// Returns this same instance typed as the base model; no separate parent object is held.
        /// </summary>
        public GMOptionsBase_Model parent { get { return this; } }

        /// <summary>
        /// Every option property follows this shape. The getter passes the option name and the
        /// backing field to GetConfigProperty and casts the object it returns. The setter does
        /// nothing when m_locked or m_deleted is set, or when ComparePropertyValue finds the new
        /// value equal to what the getter returns now. Otherwise it stores the value through
        /// SetConfigProperty, with the field passed by ref, and then calls Throw_OnChange with the
        /// same name. Because bool is a value type, the cast throws if GetConfigProperty returns
        /// null or a boxed value of another type.
        /// </summary>
        [DataMember()]
        public bool option_android_sync_amazon { get { return (bool)GetConfigProperty("option_android_sync_amazon", m_option_android_sync_amazon); } set { if (!m_locked && !m_deleted && !ComparePropertyValue(value, option_android_sync_amazon)) { SetConfigProperty<bool>("option_android_sync_amazon", value, ref m_option_android_sync_amazon); Throw_OnChange("option_android_sync_amazon"); } } }
        /// <summary>
        /// The name string must match the property name exactly. The same text is the key for the
        /// config lookup and the change event, and it is repeated in Copy and OverwriteWithModel. A
        /// cast to string passes null through, so this getter returns null if the config layer
        /// yields null.
        /// </summary>
        [DataMember()]
        public string option_android_display_name { get { return (string)GetConfigProperty("option_android_display_name", m_option_android_display_name); } set { if (!m_locked && !m_deleted && !ComparePropertyValue(value, option_android_display_name)) { SetConfigProperty<string>("option_android_display_name", value, ref m_option_android_display_name); Throw_OnChange("option_android_display_name"); } } }
        /// <summary>
        /// The setter compares against the value the getter returns, which comes from the config
        /// layer, not against the raw field. For a reference type such as BuildVersion, equality is
        /// whatever ComparePropertyValue decides for that type.
        /// </summary>
        [DataMember()]
        public BuildVersion option_android_version { get { return (BuildVersion)GetConfigProperty("option_android_version", m_option_android_version); } set { if (!m_locked && !m_deleted && !ComparePropertyValue(value, option_android_version)) { SetConfigProperty<BuildVersion>("option_android_version", value, ref m_option_android_version); Throw_OnChange("option_android_version"); } } }
        /// <summary>
        /// Writing a value equal to the current one, such as false over false, is rejected by
        /// ComparePropertyValue, so nothing is stored and no change event is raised.
        /// </summary>
        [DataMember()]
        public bool option_android_tools_from_version { get { return (bool)GetConfigProperty("option_android_tools_from_version", m_option_android_tools_from_version); } set { if (!m_locked && !m_deleted && !ComparePropertyValue(value, option_android_tools_from_version)) { SetConfigProperty<bool>("option_android_tools_from_version", value, ref m_option_android_tools_from_version); Throw_OnChange("option_android_tools_from_version"); } } }
        /// <summary>
        /// Starts as an empty string. Finalise does not touch it, since only the support library,
        /// TV banner, colour, splash and icon options get fallbacks there.
        /// </summary>
        [DataMember()]
        public string option_android_build_tools { get { return (string)GetConfigProperty("option_android_build_tools", m_option_android_build_tools); } set { if (!m_locked && !m_deleted && !ComparePropertyValue(value, option_android_build_tools)) { SetConfigProperty<string>("option_android_build_tools", value, ref m_option_android_build_tools); Throw_OnChange("option_android_build_tools"); } } }
        /// <summary>
        /// Finalise turns a null value into an empty string through this setter. An empty value
        /// already compares equal, so in that case the setter finds no change and raises no event.
        /// </summary>
        [DataMember()]
        public string option_android_support_lib { get { return (string)GetConfigProperty("option_android_support_lib", m_option_android_support_lib); } set { if (!m_locked && !m_deleted && !ComparePropertyValue(value, option_android_support_lib)) { SetConfigProperty<string>("option_android_support_lib", value, ref m_option_android_support_lib); Throw_OnChange("option_android_support_lib"); } } }
        /// <summary>
        /// Stored as free text with an empty default. Nothing in this model parses it or compares
        /// it with the minimum or compile values.
        /// </summary>
        [DataMember()]
        public string option_android_target_sdk { get { return (string)GetConfigProperty("option_android_target_sdk", m_option_android_target_sdk); } set { if (!m_locked && !m_deleted && !ComparePropertyValue(value, option_android_target_sdk)) { SetConfigProperty<string>("option_android_target_sdk", value, ref m_option_android_target_sdk); Throw_OnChange("option_android_target_sdk"); } } }
        /// <summary>
        /// No order between the minimum, target and compile values is kept here; each setter
        /// accepts any string on its own.
        /// </summary>
        [DataMember()]
        public string option_android_minimum_sdk { get { return (string)GetConfigProperty("option_android_minimum_sdk", m_option_android_minimum_sdk); } set { if (!m_locked && !m_deleted && !ComparePropertyValue(value, option_android_minimum_sdk)) { SetConfigProperty<string>("option_android_minimum_sdk", value, ref m_option_android_minimum_sdk); Throw_OnChange("option_android_minimum_sdk"); } } }
        /// <summary>
        /// Empty by default like the other two SDK settings. Copy and OverwriteWithModel compare
        /// strings with !=, which compares their text, not their references.
        /// </summary>
        [DataMember()]
        public string option_android_compile_sdk { get { return (string)GetConfigProperty("option_android_compile_sdk", m_option_android_compile_sdk); } set { if (!m_locked && !m_deleted && !ComparePropertyValue(value, option_android_compile_sdk)) { SetConfigProperty<string>("option_android_compile_sdk", value, ref m_option_android_compile_sdk); Throw_OnChange("option_android_compile_sdk"); } } }
        /// <summary>
        /// This is one of three package-name parts, with default "com". The model stores the parts
        /// separately and never joins or validates them.
        /// </summary>
        [DataMember()]
        public string option_android_package_domain { get { return (string)GetConfigProperty("option_android_package_domain", m_option_android_package_domain); } set { if (!m_locked && !m_deleted && !ComparePropertyValue(value, option_android_package_domain)) { SetConfigProperty<string>("option_android_package_domain", value, ref m_option_android_package_domain); Throw_OnChange("option_android_package_domain"); } } }
        /// <summary>
        /// Default "company". Like the other package parts, it accepts any string, including an
        /// empty one.
        /// </summary>
        [DataMember()]
        public string option_android_package_company { get { return (string)GetConfigProperty("option_android_package_company", m_option_android_package_company); } set { if (!m_locked && !m_deleted && !ComparePropertyValue(value, option_android_package_company)) { SetConfigProperty<string>("option_android_package_company", value, ref m_option_android_package_company); Throw_OnChange("option_android_package_company"); } } }
        /// <summary>
        /// Default "game", the last of the three package parts. It is copied and overwritten on its
        /// own line, like every other option.
        /// </summary>
        [DataMember()]
        public string option_android_package_product { get { return (string)GetConfigProperty("option_android_package_product", m_option_android_package_product); } set { if (!m_locked && !m_deleted && !ComparePropertyValue(value, option_android_package_product)) { SetConfigProperty<string>("option_android_package_product", value, ref m_option_android_package_product); Throw_OnChange("option_android_package_product"); } } }
        /// <summary>
        /// The architecture flags are independent booleans: armv7 defaults to false, arm64 to true
        /// and x86_64 to false. Nothing in this model keeps at least one of them set.
        /// </summary>
        [DataMember()]
        public bool option_android_arch_armv7 { get { return (bool)GetConfigProperty("option_android_arch_armv7", m_option_android_arch_armv7); } set { if (!m_locked && !m_deleted && !ComparePropertyValue(value, option_android_arch_armv7)) { SetConfigProperty<bool>("option_android_arch_armv7", value, ref m_option_android_arch_armv7); Throw_OnChange("option_android_arch_armv7"); } } }
        /// <summary>
        /// This is the only architecture flag whose field starts as true, so a newly built model
        /// selects this architecture alone.
        /// </summary>
        [DataMember()]
        public bool option_android_arch_arm64 { get { return (bool)GetConfigProperty("option_android_arch_arm64", m_option_android_arch_arm64); } set { if (!m_locked && !m_deleted && !ComparePropertyValue(value, option_android_arch_arm64)) { SetConfigProperty<bool>("option_android_arch_arm64", value, ref m_option_android_arch_arm64); Throw_OnChange("option_android_arch_arm64"); } } }
        /// <summary>
        /// Copy and OverwriteWithModel handle this flag right after arm64, as declared here, so its
        /// event or change-list entry follows arm64's.
        /// </summary>
        [DataMember()]
        public bool option_android_arch_x86_64 { get { return (bool)GetConfigProperty("option_android_arch_x86_64", m_option_android_arch_x86_64); } set { if (!m_locked && !m_deleted && !ComparePropertyValue(value, option_android_arch_x86_64)) { SetConfigProperty<bool>("option_android_arch_x86_64", value, ref m_option_android_arch_x86_64); Throw_OnChange("option_android_arch_x86_64"); } } }
        /// <summary>
        /// All four orientation flags default to true, so a new model allows every orientation.
        /// They are independent, and nothing here stops all four from being false.
        /// </summary>
        [DataMember()]
        public bool option_android_orient_portrait { get { return (bool)GetConfigProperty("option_android_orient_portrait", m_option_android_orient_portrait); } set { if (!m_locked && !m_deleted && !ComparePropertyValue(value, option_android_orient_portrait)) { SetConfigProperty<bool>("option_android_orient_portrait", value, ref m_option_android_orient_portrait); Throw_OnChange("option_android_orient_portrait"); } } }
        /// <summary>
        /// Default true, like the other orientation flags; it changes only through its own setter
        /// or the field transfers in Copy and OverwriteWithModel.
        /// </summary>
        [DataMember()]
        public bool option_android_orient_portrait_flipped { get { return (bool)GetConfigProperty("option_android_orient_portrait_flipped", m_option_android_orient_portrait_flipped); } set { if (!m_locked && !m_deleted && !ComparePropertyValue(value, option_android_orient_portrait_flipped)) { SetConfigProperty<bool>("option_android_orient_portrait_flipped", value, ref m_option_android_orient_portrait_flipped); Throw_OnChange("option_android_orient_portrait_flipped"); } } }
        /// <summary>
        /// Default true. The unboxing cast in the getter throws if the config value is not a boxed
        /// bool.
        /// </summary>
        [DataMember()]
        public bool option_android_orient_landscape { get { return (bool)GetConfigProperty("option_android_orient_landscape", m_option_android_orient_landscape); } set { if (!m_locked && !m_deleted && !ComparePropertyValue(value, option_android_orient_landscape)) { SetConfigProperty<bool>("option_android_orient_landscape", value, ref m_option_android_orient_landscape); Throw_OnChange("option_android_orient_landscape"); } } }
        /// <summary>
        /// Default true; this is the last of the four orientation flags in every transfer method.
        /// </summary>
        [DataMember()]
        public bool option_android_orient_landscape_flipped { get { return (bool)GetConfigProperty("option_android_orient_landscape_flipped", m_option_android_orient_landscape_flipped); } set { if (!m_locked && !m_deleted && !ComparePropertyValue(value, option_android_orient_landscape_flipped)) { SetConfigProperty<bool>("option_android_orient_landscape_flipped", value, ref m_option_android_orient_landscape_flipped); Throw_OnChange("option_android_orient_landscape_flipped"); } } }
        /// <summary>
        /// The field starts as true, so a new model has this option on until it is changed.
        /// </summary>
        [DataMember()]
        public bool option_android_gamepad_support { get { return (bool)GetConfigProperty("option_android_gamepad_support", m_option_android_gamepad_support); } set { if (!m_locked && !m_deleted && !ComparePropertyValue(value, option_android_gamepad_support)) { SetConfigProperty<bool>("option_android_gamepad_support", value, ref m_option_android_gamepad_support); Throw_OnChange("option_android_gamepad_support"); } } }
        /// <summary>
        /// The field has no initializer, so it starts as false.
        /// </summary>
        [DataMember()]
        public bool option_android_lint { get { return (bool)GetConfigProperty("option_android_lint", m_option_android_lint); } set { if (!m_locked && !m_deleted && !ComparePropertyValue(value, option_android_lint)) { SetConfigProperty<bool>("option_android_lint", value, ref m_option_android_lint); Throw_OnChange("option_android_lint"); } } }
        /// <summary>
        /// Integer options hold plain numbers with no range check here. This one starts at 0
        /// because its field has no initializer. The cast unboxes, so it throws if the config value
        /// is null.
        /// </summary>
        [DataMember()]
        public Int32 option_android_install_location { get { return (Int32)GetConfigProperty("option_android_install_location", m_option_android_install_location); } set { if (!m_locked && !m_deleted && !ComparePropertyValue(value, option_android_install_location)) { SetConfigProperty<Int32>("option_android_install_location", value, ref m_option_android_install_location); Throw_OnChange("option_android_install_location"); } } }
        /// <summary>
        /// This is the only integer option with a non-zero default, 4. The setter accepts negative
        /// or very large values without complaint.
        /// </summary>
        [DataMember()]
        public Int32 option_android_sleep_margin { get { return (Int32)GetConfigProperty("option_android_sleep_margin", m_option_android_sleep_margin); } set { if (!m_locked && !m_deleted && !ComparePropertyValue(value, option_android_sleep_margin)) { SetConfigProperty<Int32>("option_android_sleep_margin", value, ref m_option_android_sleep_margin); Throw_OnChange("option_android_sleep_margin"); } } }
        /// <summary>
        /// The default path uses the ${base_options_dir} token with backslash separators, stored
        /// here as literal text. Finalise puts it back when the value is null, empty or whitespace,
        /// and FixDeprecatedValues does so when the file check reports FileNotFound.
        /// </summary>
        [DataMember()]
        public string option_android_splash_screens_landscape { get { return (string)GetConfigProperty("option_android_splash_screens_landscape", m_option_android_splash_screens_landscape); } set { if (!m_locked && !m_deleted && !ComparePropertyValue(value, option_android_splash_screens_landscape)) { SetConfigProperty<string>("option_android_splash_screens_landscape", value, ref m_option_android_splash_screens_landscape); Throw_OnChange("option_android_splash_screens_landscape"); } } }
        /// <summary>
        /// Gets the same two fallbacks as the landscape path, each with the matching portrait
        /// default.
        /// </summary>
        [DataMember()]
        public string option_android_splash_screens_portrait { get { return (string)GetConfigProperty("option_android_splash_screens_portrait", m_option_android_splash_screens_portrait); } set { if (!m_locked && !m_deleted && !ComparePropertyValue(value, option_android_splash_screens_portrait)) { SetConfigProperty<string>("option_android_splash_screens_portrait", value, ref m_option_android_splash_screens_portrait); Throw_OnChange("option_android_splash_screens_portrait"); } } }
        /// <summary>
        /// The field has no initializer, so it starts at 0; no unit or range is applied here.
        /// </summary>
        [DataMember()]
        public Int32 option_android_splash_time { get { return (Int32)GetConfigProperty("option_android_splash_time", m_option_android_splash_time); } set { if (!m_locked && !m_deleted && !ComparePropertyValue(value, option_android_splash_time)) { SetConfigProperty<Int32>("option_android_splash_time", value, ref m_option_android_splash_time); Throw_OnChange("option_android_splash_time"); } } }
        /// <summary>
        /// The field initializer builds the default Colour from a hex string. Finalise replaces a
        /// null with a Colour made from uint.MaxValue, which is a different literal from the field
        /// default.
        /// </summary>
        [DataMember()]
        public Colour option_android_splashscreen_background_colour { get { return (Colour)GetConfigProperty("option_android_splashscreen_background_colour", m_option_android_splashscreen_background_colour); } set { if (!m_locked && !m_deleted && !ComparePropertyValue(value, option_android_splashscreen_background_colour)) { SetConfigProperty<Colour>("option_android_splashscreen_background_colour", value, ref m_option_android_splashscreen_background_colour); Throw_OnChange("option_android_splashscreen_background_colour"); } } }
        /// <summary>
        /// An integer starting at 0 with no range check. It is moved between models like the other
        /// integer options.
        /// </summary>
        [DataMember()]
        public Int32 option_android_launchscreen_fill { get { return (Int32)GetConfigProperty("option_android_launchscreen_fill", m_option_android_launchscreen_fill); } set { if (!m_locked && !m_deleted && !ComparePropertyValue(value, option_android_launchscreen_fill)) { SetConfigProperty<Int32>("option_android_launchscreen_fill", value, ref m_option_android_launchscreen_fill); Throw_OnChange("option_android_launchscreen_fill"); } } }
        /// <summary>
        /// Finalise checks this path with IsNullOrEmpty, so a whitespace-only value survives there.
        /// FixDeprecatedValues resets it if the file is reported not found.
        /// </summary>
        [DataMember()]
        public string option_android_tv_banner { get { return (string)GetConfigProperty("option_android_tv_banner", m_option_android_tv_banner); } set { if (!m_locked && !m_deleted && !ComparePropertyValue(value, option_android_tv_banner)) { SetConfigProperty<string>("option_android_tv_banner", value, ref m_option_android_tv_banner); Throw_OnChange("option_android_tv_banner"); } } }
        /// <summary>
        /// Defaults to false because its field has no initializer.
        /// </summary>
        [DataMember()]
        public bool option_android_interpolate_pixels { get { return (bool)GetConfigProperty("option_android_interpolate_pixels", m_option_android_interpolate_pixels); } set { if (!m_locked && !m_deleted && !ComparePropertyValue(value, option_android_interpolate_pixels)) { SetConfigProperty<bool>("option_android_interpolate_pixels", value, ref m_option_android_interpolate_pixels); Throw_OnChange("option_android_interpolate_pixels"); } } }
        /// <summary>
        /// An integer starting at 0, stored and compared as a plain Int32.
        /// </summary>
        [DataMember()]
        public Int32 option_android_screen_depth { get { return (Int32)GetConfigProperty("option_android_screen_depth", m_option_android_screen_depth); } set { if (!m_locked && !m_deleted && !ComparePropertyValue(value, option_android_screen_depth)) { SetConfigProperty<Int32>("option_android_screen_depth", value, ref m_option_android_screen_depth); Throw_OnChange("option_android_screen_depth"); } } }
        /// <summary>
        /// An integer starting at 0; the setter takes any Int32 value.
        /// </summary>
        [DataMember()]
        public Int32 option_android_device_support { get { return (Int32)GetConfigProperty("option_android_device_support", m_option_android_device_support); } set { if (!m_locked && !m_deleted && !ComparePropertyValue(value, option_android_device_support)) { SetConfigProperty<Int32>("option_android_device_support", value, ref m_option_android_device_support); Throw_OnChange("option_android_device_support"); } } }
        /// <summary>
        /// An integer starting at 0; like the other integer options, it is not range-checked
        /// anywhere in this model.
        /// </summary>
        [DataMember()]
        public Int32 option_android_scale { get { return (Int32)GetConfigProperty("option_android_scale", m_option_android_scale); } set { if (!m_locked && !m_deleted && !ComparePropertyValue(value, option_android_scale)) { SetConfigProperty<Int32>("option_android_scale", value, ref m_option_android_scale); Throw_OnChange("option_android_scale"); } } }
        /// <summary>
        /// Stored as text with default "2048x2048". Nothing in this model splits or parses it into
        /// numbers.
        /// </summary>
        [DataMember()]
        public string option_android_texture_page { get { return (string)GetConfigProperty("option_android_texture_page", m_option_android_texture_page); } set { if (!m_locked && !m_deleted && !ComparePropertyValue(value, option_android_texture_page)) { SetConfigProperty<string>("option_android_texture_page", value, ref m_option_android_texture_page); Throw_OnChange("option_android_texture_page"); } } }
        /// <summary>
        /// There are six legacy icon paths, one per density suffix, each defaulting to a file in
        /// the icons folder. Finalise resets one when it is null, empty or whitespace-only, and
        /// FixDeprecatedValues resets it when the file is reported not found.
        /// </summary>
        [DataMember()]
        public string option_android_icon_ldpi { get { return (string)GetConfigProperty("option_android_icon_ldpi", m_option_android_icon_ldpi); } set { if (!m_locked && !m_deleted && !ComparePropertyValue(value, option_android_icon_ldpi)) { SetConfigProperty<string>("option_android_icon_ldpi", value, ref m_option_android_icon_ldpi); Throw_OnChange("option_android_icon_ldpi"); } } }
        /// <summary>
        /// Same handling as the ldpi icon. Each density is checked and reset on its own, so one
        /// empty path does not affect the others.
        /// </summary>
        [DataMember()]
        public string option_android_icon_mdpi { get { return (string)GetConfigProperty("option_android_icon_mdpi", m_option_android_icon_mdpi); } set { if (!m_locked && !m_deleted && !ComparePropertyValue(value, option_android_icon_mdpi)) { SetConfigProperty<string>("option_android_icon_mdpi", value, ref m_option_android_icon_mdpi); Throw_OnChange("option_android_icon_mdpi"); } } }
        /// <summary>
        /// Same handling as the other legacy icon paths, with its own default literal.
        /// </summary>
        [DataMember()]
        public string option_android_icon_hdpi { get { return (string)GetConfigProperty("option_android_icon_hdpi", m_option_android_icon_hdpi); } set { if (!m_locked && !m_deleted && !ComparePropertyValue(value, option_android_icon_hdpi)) { SetConfigProperty<string>("option_android_icon_hdpi", value, ref m_option_android_icon_hdpi); Throw_OnChange("option_android_icon_hdpi"); } } }
        /// <summary>
        /// Same handling as the other legacy icon paths. Its default literal appears in the field
        /// initializer, Finalise and FixDeprecatedValues, and all three must stay in step.
        /// </summary>
        [DataMember()]
        public string option_android_icon_xhdpi { get { return (string)GetConfigProperty("option_android_icon_xhdpi", m_option_android_icon_xhdpi); } set { if (!m_locked && !m_deleted && !ComparePropertyValue(value, option_android_icon_xhdpi)) { SetConfigProperty<string>("option_android_icon_xhdpi", value, ref m_option_android_icon_xhdpi); Throw_OnChange("option_android_icon_xhdpi"); } } }
        /// <summary>
        /// Same handling as the other legacy icon paths.
        /// </summary>
        [DataMember()]
        public string option_android_icon_xxhdpi { get { return (string)GetConfigProperty("option_android_icon_xxhdpi", m_option_android_icon_xxhdpi); } set { if (!m_locked && !m_deleted && !ComparePropertyValue(value, option_android_icon_xxhdpi)) { SetConfigProperty<string>("option_android_icon_xxhdpi", value, ref m_option_android_icon_xxhdpi); Throw_OnChange("option_android_icon_xxhdpi"); } } }
        /// <summary>
        /// The last legacy icon path. Its lines in Copy and OverwriteWithModel differ from the
        /// others only in spacing.
        /// </summary>
        [DataMember()]
        public string option_android_icon_xxxhdpi { get { return (string)GetConfigProperty("option_android_icon_xxxhdpi", m_option_android_icon_xxxhdpi); } set { if (!m_locked && !m_deleted && !ComparePropertyValue(value, option_android_icon_xxxhdpi)) { SetConfigProperty<string>("option_android_icon_xxxhdpi", value, ref m_option_android_icon_xxxhdpi); Throw_OnChange("option_android_icon_xxxhdpi"); } } }

        /// <summary>
        /// Defaults to false. Neither Finalise nor FixDeprecatedValues reads or changes it.
        /// </summary>
        [DataMember()]
        public bool option_android_icon_adaptive_generate { get { return (bool)GetConfigProperty("option_android_icon_adaptive_generate", m_option_android_icon_adaptive_generate); } set { if (!m_locked && !m_deleted && !ComparePropertyValue(value, option_android_icon_adaptive_generate)) { SetConfigProperty<bool>("option_android_icon_adaptive_generate", value, ref m_option_android_icon_adaptive_generate); Throw_OnChange("option_android_icon_adaptive_generate"); } } }
        /// <summary>
        /// Finalise gives adaptive icon paths a fallback only when the value is null or empty. A
        /// whitespace-only value such as " " therefore passes Finalise unchanged, whereas the
        /// legacy icon paths above are reset for whitespace too.
        /// </summary>
        [DataMember()]
        public string option_android_icon_adaptive_ldpi { get { return (string)GetConfigProperty("option_android_icon_adaptive_ldpi", m_option_android_icon_adaptive_ldpi); } set { if (!m_locked && !m_deleted && !ComparePropertyValue(value, option_android_icon_adaptive_ldpi)) { SetConfigProperty<string>("option_android_icon_adaptive_ldpi", value, ref m_option_android_icon_adaptive_ldpi); Throw_OnChange("option_android_icon_adaptive_ldpi"); } } }
        /// <summary>
        /// Same handling as the adaptive ldpi path, with a default under the icons_adaptive folder.
        /// </summary>
        [DataMember()]
        public string option_android_icon_adaptive_mdpi { get { return (string)GetConfigProperty("option_android_icon_adaptive_mdpi", m_option_android_icon_adaptive_mdpi); } set { if (!m_locked && !m_deleted && !ComparePropertyValue(value, option_android_icon_adaptive_mdpi)) { SetConfigProperty<string>("option_android_icon_adaptive_mdpi", value, ref m_option_android_icon_adaptive_mdpi); Throw_OnChange("option_android_icon_adaptive_mdpi"); } } }
        /// <summary>
        /// Same handling as the other adaptive paths; it is reset when empty in Finalise or when
        /// the file is not found in FixDeprecatedValues.
        /// </summary>
        [DataMember()]
        public string option_android_icon_adaptive_hdpi { get { return (string)GetConfigProperty("option_android_icon_adaptive_hdpi", m_option_android_icon_adaptive_hdpi); } set { if (!m_locked && !m_deleted && !ComparePropertyValue(value, option_android_icon_adaptive_hdpi)) { SetConfigProperty<string>("option_android_icon_adaptive_hdpi", value, ref m_option_android_icon_adaptive_hdpi); Throw_OnChange("option_android_icon_adaptive_hdpi"); } } }
        /// <summary>
        /// Same handling as the other adaptive paths.
        /// </summary>
        [DataMember()]
        public string option_android_icon_adaptive_xhdpi { get { return (string)GetConfigProperty("option_android_icon_adaptive_xhdpi", m_option_android_icon_adaptive_xhdpi); } set { if (!m_locked && !m_deleted && !ComparePropertyValue(value, option_android_icon_adaptive_xhdpi)) { SetConfigProperty<string>("option_android_icon_adaptive_xhdpi", value, ref m_option_android_icon_adaptive_xhdpi); Throw_OnChange("option_android_icon_adaptive_xhdpi"); } } }
        /// <summary>
        /// Same handling as the other adaptive paths.
        /// </summary>
        [DataMember()]
        public string option_android_icon_adaptive_xxhdpi { get { return (string)GetConfigProperty("option_android_icon_adaptive_xxhdpi", m_option_android_icon_adaptive_xxhdpi); } set { if (!m_locked && !m_deleted && !ComparePropertyValue(value, option_android_icon_adaptive_xxhdpi)) { SetConfigProperty<string>("option_android_icon_adaptive_xxhdpi", value, ref m_option_android_icon_adaptive_xxhdpi); Throw_OnChange("option_android_icon_adaptive_xxhdpi"); } } }
        /// <summary>
        /// The last adaptive foreground path; its default ends in xxxhdpi.png under icons_adaptive.
        /// </summary>
        [DataMember()]
        public string option_android_icon_adaptive_xxxhdpi { get { return (string)GetConfigProperty("option_android_icon_adaptive_xxxhdpi", m_option_android_icon_adaptive_xxxhdpi); } set { if (!m_locked && !m_deleted && !ComparePropertyValue(value, option_android_icon_adaptive_xxxhdpi)) { SetConfigProperty<string>("option_android_icon_adaptive_xxxhdpi", value, ref m_option_android_icon_adaptive_xxxhdpi); Throw_OnChange("option_android_icon_adaptive_xxxhdpi"); } } }
        /// <summary>
        /// The background-layer paths default to files under the icons_adaptivebg folder. They get
        /// the same IsNullOrEmpty fallback in Finalise and the same FileNotFound fallback as the
        /// adaptive paths.
        /// </summary>
        [DataMember()]
        public string option_android_icon_adaptivebg_ldpi { get { return (string)GetConfigProperty("option_android_icon_adaptivebg_ldpi", m_option_android_icon_adaptivebg_ldpi); } set { if (!m_locked && !m_deleted && !ComparePropertyValue(value, option_android_icon_adaptivebg_ldpi)) { SetConfigProperty<string>("option_android_icon_adaptivebg_ldpi", value, ref m_option_android_icon_adaptivebg_ldpi); Throw_OnChange("option_android_icon_adaptivebg_ldpi"); } } }
        /// <summary>
        /// Same handling as the background ldpi path.
        /// </summary>
        [DataMember()]
        public string option_android_icon_adaptivebg_mdpi { get { return (string)GetConfigProperty("option_android_icon_adaptivebg_mdpi", m_option_android_icon_adaptivebg_mdpi); } set { if (!m_locked && !m_deleted && !ComparePropertyValue(value, option_android_icon_adaptivebg_mdpi)) { SetConfigProperty<string>("option_android_icon_adaptivebg_mdpi", value, ref m_option_android_icon_adaptivebg_mdpi); Throw_OnChange("option_android_icon_adaptivebg_mdpi"); } } }
        /// <summary>
        /// Same handling as the other background paths.
        /// </summary>
        [DataMember()]
        public string option_android_icon_adaptivebg_hdpi { get { return (string)GetConfigProperty("option_android_icon_adaptivebg_hdpi", m_option_android_icon_adaptivebg_hdpi); } set { if (!m_locked && !m_deleted && !ComparePropertyValue(value, option_android_icon_adaptivebg_hdpi)) { SetConfigProperty<string>("option_android_icon_adaptivebg_hdpi", value, ref m_option_android_icon_adaptivebg_hdpi); Throw_OnChange("option_android_icon_adaptivebg_hdpi"); } } }
        /// <summary>
        /// Same handling as the other background paths.
        /// </summary>
        [DataMember()]
        public string option_android_icon_adaptivebg_xhdpi { get { return (string)GetConfigProperty("option_android_icon_adaptivebg_xhdpi", m_option_android_icon_adaptivebg_xhdpi); } set { if (!m_locked && !m_deleted && !ComparePropertyValue(value, option_android_icon_adaptivebg_xhdpi)) { SetConfigProperty<string>("option_android_icon_adaptivebg_xhdpi", value, ref m_option_android_icon_adaptivebg_xhdpi); Throw_OnChange("option_android_icon_adaptivebg_xhdpi"); } } }
        /// <summary>
        /// Same handling as the other background paths.
        /// </summary>
        [DataMember()]
        public string option_android_icon_adaptivebg_xxhdpi { get { return (string)GetConfigProperty("option_android_icon_adaptivebg_xxhdpi", m_option_android_icon_adaptivebg_xxhdpi); } set { if (!m_locked && !m_deleted && !ComparePropertyValue(value, option_android_icon_adaptivebg_xxhdpi)) { SetConfigProperty<string>("option_android_icon_adaptivebg_xxhdpi", value, ref m_option_android_icon_adaptivebg_xxhdpi); Throw_OnChange("option_android_icon_adaptivebg_xxhdpi"); } } }
        /// <summary>
        /// The last background path. Like every option, it needs matching lines in Copy and
        /// OverwriteWithModel to be transferred.
        /// </summary>
        [DataMember()]
        public string option_android_icon_adaptivebg_xxxhdpi { get { return (string)GetConfigProperty("option_android_icon_adaptivebg_xxxhdpi", m_option_android_icon_adaptivebg_xxxhdpi); } set { if (!m_locked && !m_deleted && !ComparePropertyValue(value, option_android_icon_adaptivebg_xxxhdpi)) { SetConfigProperty<string>("option_android_icon_adaptivebg_xxxhdpi", value, ref m_option_android_icon_adaptivebg_xxxhdpi); Throw_OnChange("option_android_icon_adaptivebg_xxxhdpi"); } } }

        /// <summary>
        /// Defaults to false. No code here requires the id or display name options to be filled in
        /// when this flag is on.
        /// </summary>
        [DataMember()]
        public bool option_android_use_facebook { get { return (bool)GetConfigProperty("option_android_use_facebook", m_option_android_use_facebook); } set { if (!m_locked && !m_deleted && !ComparePropertyValue(value, option_android_use_facebook)) { SetConfigProperty<bool>("option_android_use_facebook", value, ref m_option_android_use_facebook); Throw_OnChange("option_android_use_facebook"); } } }
        /// <summary>
        /// An empty string by default; it is stored as given, with no format check.
        /// </summary>
        [DataMember()]
        public string option_android_facebook_id { get { return (string)GetConfigProperty("option_android_facebook_id", m_option_android_facebook_id); } set { if (!m_locked && !m_deleted && !ComparePropertyValue(value, option_android_facebook_id)) { SetConfigProperty<string>("option_android_facebook_id", value, ref m_option_android_facebook_id); Throw_OnChange("option_android_facebook_id"); } } }
        /// <summary>
        /// An empty string by default and never filled in by Finalise.
        /// </summary>
        [DataMember()]
        public string option_android_facebook_app_display_name { get { return (string)GetConfigProperty("option_android_facebook_app_display_name", m_option_android_facebook_app_display_name); } set { if (!m_locked && !m_deleted && !ComparePropertyValue(value, option_android_facebook_app_display_name)) { SetConfigProperty<string>("option_android_facebook_app_display_name", value, ref m_option_android_facebook_app_display_name); Throw_OnChange("option_android_facebook_app_display_name"); } } }
        /// <summary>
        /// Defaults to false because its field has no initializer.
        /// </summary>
        [DataMember()]
        public bool option_android_google_cloud_saving { get { return (bool)GetConfigProperty("option_android_google_cloud_saving", m_option_android_google_cloud_saving); } set { if (!m_locked && !m_deleted && !ComparePropertyValue(value, option_android_google_cloud_saving)) { SetConfigProperty<bool>("option_android_google_cloud_saving", value, ref m_option_android_google_cloud_saving); Throw_OnChange("option_android_google_cloud_saving"); } } }
        /// <summary>
        /// An empty string by default. It is not checked against
        /// option_android_google_cloud_saving.
        /// </summary>
        [DataMember()]
        public string option_android_google_services_app_id { get { return (string)GetConfigProperty("option_android_google_services_app_id", m_option_android_google_services_app_id); } set { if (!m_locked && !m_deleted && !ComparePropertyValue(value, option_android_google_services_app_id)) { SetConfigProperty<string>("option_android_google_services_app_id", value, ref m_option_android_google_services_app_id); Throw_OnChange("option_android_google_services_app_id"); } } }

        /// <summary>
        /// Each permission is a separate bool. Internet and bluetooth default to true, and the
        /// other four default to false.
        /// </summary>
        [DataMember()]
        public bool option_android_permission_write_external_storage { get { return (bool)GetConfigProperty("option_android_permission_write_external_storage", m_option_android_permission_write_external_storage); } set { if (!m_locked && !m_deleted && !ComparePropertyValue(value, option_android_permission_write_external_storage)) { SetConfigProperty<bool>("option_android_permission_write_external_storage", value, ref m_option_android_permission_write_external_storage); Throw_OnChange("option_android_permission_write_external_storage"); } } }
        /// <summary>
        /// Defaults to false; it is changed only through its setter or the field transfers.
        /// </summary>
        [DataMember()]
        public bool option_android_permission_read_phone_state { get { return (bool)GetConfigProperty("option_android_permission_read_phone_state", m_option_android_permission_read_phone_state); } set { if (!m_locked && !m_deleted && !ComparePropertyValue(value, option_android_permission_read_phone_state)) { SetConfigProperty<bool>("option_android_permission_read_phone_state", value, ref m_option_android_permission_read_phone_state); Throw_OnChange("option_android_permission_read_phone_state"); } } }
        /// <summary>
        /// Defaults to false.
        /// </summary>
        [DataMember()]
        public bool option_android_permission_network_state { get { return (bool)GetConfigProperty("option_android_permission_network_state", m_option_android_permission_network_state); } set { if (!m_locked && !m_deleted && !ComparePropertyValue(value, option_android_permission_network_state)) { SetConfigProperty<bool>("option_android_permission_network_state", value, ref m_option_android_permission_network_state); Throw_OnChange("option_android_permission_network_state"); } } }
        /// <summary>
        /// One of the two permissions that default to true.
        /// </summary>
        [DataMember()]
        public bool option_android_permission_internet { get { return (bool)GetConfigProperty("option_android_permission_internet", m_option_android_permission_internet); } set { if (!m_locked && !m_deleted && !ComparePropertyValue(value, option_android_permission_internet)) { SetConfigProperty<bool>("option_android_permission_internet", value, ref m_option_android_permission_internet); Throw_OnChange("option_android_permission_internet"); } } }
        /// <summary>
        /// The other permission that defaults to true.
        /// </summary>
        [DataMember()]
        public bool option_android_permission_bluetooth { get { return (bool)GetConfigProperty("option_android_permission_bluetooth", m_option_android_permission_bluetooth); } set { if (!m_locked && !m_deleted && !ComparePropertyValue(value, option_android_permission_bluetooth)) { SetConfigProperty<bool>("option_android_permission_bluetooth", value, ref m_option_android_permission_bluetooth); Throw_OnChange("option_android_permission_bluetooth"); } } }
        /// <summary>
        /// Defaults to false; it is the last permission in every transfer method.
        /// </summary>
        [DataMember()]
        public bool option_android_permission_record_audio { get { return (bool)GetConfigProperty("option_android_permission_record_audio", m_option_android_permission_record_audio); } set { if (!m_locked && !m_deleted && !ComparePropertyValue(value, option_android_permission_record_audio)) { SetConfigProperty<bool>("option_android_permission_record_audio", value, ref m_option_android_permission_record_audio); Throw_OnChange("option_android_permission_record_audio"); } } }

        /// <summary>
        /// Free text with an empty default, stored exactly as given. This model neither parses nor
        /// checks its contents.
        /// </summary>
        [DataMember()]
        public string option_android_application_tag_inject { get { return (string)GetConfigProperty("option_android_application_tag_inject", m_option_android_application_tag_inject); } set { if (!m_locked && !m_deleted && !ComparePropertyValue(value, option_android_application_tag_inject)) { SetConfigProperty<string>("option_android_application_tag_inject", value, ref m_option_android_application_tag_inject); Throw_OnChange("option_android_application_tag_inject"); } } }

        /// <summary>
        /// Defaults to false. No code in this model prevents it and
        /// option_android_google_dynamic_asset_delivery from both being true.
        /// </summary>
        [DataMember()]
        public bool option_android_google_apk_expansion { get { return (bool)GetConfigProperty("option_android_google_apk_expansion", m_option_android_google_apk_expansion); } set { if (!m_locked && !m_deleted && !ComparePropertyValue(value, option_android_google_apk_expansion)) { SetConfigProperty<bool>("option_android_google_apk_expansion", value, ref m_option_android_google_apk_expansion); Throw_OnChange("option_android_google_apk_expansion"); } } }
        /// <summary>
        /// Defaults to false, and it is set independently of the expansion flag above.
        /// </summary>
        [DataMember()]
        public bool option_android_google_dynamic_asset_delivery { get { return (bool)GetConfigProperty("option_android_google_dynamic_asset_delivery", m_option_android_google_dynamic_asset_delivery); } set { if (!m_locked && !m_deleted && !ComparePropertyValue(value, option_android_google_dynamic_asset_delivery)) { SetConfigProperty<bool>("option_android_google_dynamic_asset_delivery", value, ref m_option_android_google_dynamic_asset_delivery); Throw_OnChange("option_android_google_dynamic_asset_delivery"); } } }
        /// <summary>
        /// An empty string by default. The text is stored and copied as is, with no format check.
        /// </summary>
        [DataMember()]
        public string option_android_google_licensing_public_key { get { return (string)GetConfigProperty("option_android_google_licensing_public_key", m_option_android_google_licensing_public_key); } set { if (!m_locked && !m_deleted && !ComparePropertyValue(value, option_android_google_licensing_public_key)) { SetConfigProperty<string>("option_android_google_licensing_public_key", value, ref m_option_android_google_licensing_public_key); Throw_OnChange("option_android_google_licensing_public_key"); } } }

        /// <summary>
        /// The field starts as true, and Finalise assigns true again on every run. So a false value
        /// loaded or set earlier is replaced there, unless the setter is blocked by m_locked or
        /// m_deleted.
        /// </summary>
        [DataMember()]
        public bool option_android_tv_isgame { get { return (bool)GetConfigProperty("option_android_tv_isgame", m_option_android_tv_isgame); } set { if (!m_locked && !m_deleted && !ComparePropertyValue(value, option_android_tv_isgame)) { SetConfigProperty<bool>("option_android_tv_isgame", value, ref m_option_android_tv_isgame); Throw_OnChange("option_android_tv_isgame"); } } }


        /// <summary>
        /// The backing fields follow. Each holds the base value passed to GetConfigProperty and is
        /// the ref target for SetConfigProperty. Its initializer gives the default for a newly
        /// built model, and fields with no initializer start as false or 0.
        /// </summary>
        bool m_option_android_sync_amazon;
        /// <summary>
        /// The default display name is a fixed literal. Copy and OverwriteWithModel compare it with
        /// the incoming value by text.
        /// </summary>
        string m_option_android_display_name = "Created with GameMaker Studio 2";
        /// <summary>
        /// Built by BuildVersion's parameterless constructor; this model sets no version numbers
        /// itself.
        /// </summary>
        BuildVersion m_option_android_version = new BuildVersion();
        bool m_option_android_tools_from_version;
        /// <summary>
        /// The build tool, support library and three SDK fields start as "" rather than null, so
        /// their base value is never null on a new model.
        /// </summary>
        string m_option_android_build_tools = "";
        string m_option_android_support_lib = "";
        string m_option_android_target_sdk = "";
        string m_option_android_minimum_sdk = "";
        string m_option_android_compile_sdk =  "";
        /// <summary>
        /// The three package parts start as "com", "company" and "game". They are kept apart and
        /// never combined in this model.
        /// </summary>
        string m_option_android_package_domain = "com";
        string m_option_android_package_company = "company";
        string m_option_android_package_product = "game";
        /// <summary>
        /// The architecture defaults are armv7 false, arm64 true and x86_64 false, so a new model
        /// has exactly one architecture selected.
        /// </summary>
        bool m_option_android_arch_armv7;
        bool m_option_android_arch_arm64 = true;
        bool m_option_android_arch_x86_64;
        /// <summary>
        /// All four orientation fields start as true.
        /// </summary>
        bool m_option_android_orient_portrait = true;
        bool m_option_android_orient_portrait_flipped = true;
        bool m_option_android_orient_landscape = true;
        bool m_option_android_orient_landscape_flipped = true;
        bool m_option_android_gamepad_support = true;
        bool m_option_android_lint;
        /// <summary>
        /// Starts at 0, the Int32 default, since there is no initializer.
        /// </summary>
        Int32 m_option_android_install_location;
        /// <summary>
        /// The only integer field with a non-zero initializer.
        /// </summary>
        Int32 m_option_android_sleep_margin = 4;
        /// <summary>
        /// The splash defaults repeat the literals used in Finalise and FixDeprecatedValues.
        /// Changing one place without the others would make the fallbacks point somewhere else.
        /// </summary>
        string m_option_android_splash_screens_landscape = "${base_options_dir}\\android\\splash\\landscape.png";
        string m_option_android_splash_screens_portrait = "${base_options_dir}\\android\\splash\\portrait.png";
        Int32 m_option_android_splash_time;
        /// <summary>
        /// Built from a hex string literal here; Finalise's null fallback uses a different
        /// constructor argument.
        /// </summary>
        Colour m_option_android_splashscreen_background_colour = new Colour("#000000ff");
        Int32 m_option_android_launchscreen_fill;
        /// <summary>
        /// The same literal appears in Finalise and in FixDeprecatedValues.
        /// </summary>
        string m_option_android_tv_banner = "${base_options_dir}\\android\\tv_banner.png";
        bool m_option_android_interpolate_pixels;
        Int32 m_option_android_screen_depth;
        Int32 m_option_android_device_support;
        Int32 m_option_android_scale;
        /// <summary>
        /// The default is text, not two numbers.
        /// </summary>
        string m_option_android_texture_page = "2048x2048";
        /// <summary>
        /// The legacy icon defaults. Each literal is repeated in Finalise and FixDeprecatedValues
        /// for the same density.
        /// </summary>
        string m_option_android_icon_ldpi = "${base_options_dir}\\android\\icons\\ldpi.png";
        string m_option_android_icon_mdpi = "${base_options_dir}\\android\\icons\\mdpi.png";
        string m_option_android_icon_hdpi = "${base_options_dir}\\android\\icons\\hdpi.png";
        string m_option_android_icon_xhdpi = "${base_options_dir}\\android\\icons\\xhdpi.png";
        string m_option_android_icon_xxhdpi = "${base_options_dir}\\android\\icons\\xxhdpi.png";
        string m_option_android_icon_xxxhdpi = "${base_options_dir}\\android\\icons\\xxxhdpi.png";

        /// <summary>
        /// Defaults to false.
        /// </summary>
        bool m_option_android_icon_adaptive_generate;
        /// <summary>
        /// The adaptive foreground defaults live under the icons_adaptive folder, and each matches
        /// the literal used in both repair methods.
        /// </summary>
        string m_option_android_icon_adaptive_ldpi = "${base_options_dir}\\android\\icons_adaptive\\ldpi.png";
        string m_option_android_icon_adaptive_mdpi = "${base_options_dir}\\android\\icons_adaptive\\mdpi.png";
        string m_option_android_icon_adaptive_hdpi = "${base_options_dir}\\android\\icons_adaptive\\hdpi.png";
        string m_option_android_icon_adaptive_xhdpi = "${base_options_dir}\\android\\icons_adaptive\\xhdpi.png";
        string m_option_android_icon_adaptive_xxhdpi = "${base_options_dir}\\android\\icons_adaptive\\xxhdpi.png";
        string m_option_android_icon_adaptive_xxxhdpi = "${base_options_dir}\\android\\icons_adaptive\\xxxhdpi.png";

        /// <summary>
        /// The adaptive background defaults live under the icons_adaptivebg folder, with the same
        /// repetition in the repair methods.
        /// </summary>
        string m_option_android_icon_adaptivebg_ldpi = "${base_options_dir}\\android\\icons_adaptivebg\\ldpi.png";
        string m_option_android_icon_adaptivebg_mdpi = "${base_options_dir}\\android\\icons_adaptivebg\\mdpi.png";
        string m_option_android_icon_adaptivebg_hdpi = "${base_options_dir}\\android\\icons_adaptivebg\\hdpi.png";
        string m_option_android_icon_adaptivebg_xhdpi = "${base_options_dir}\\android\\icons_adaptivebg\\xhdpi.png";
        string m_option_android_icon_adaptivebg_xxhdpi = "${base_options_dir}\\android\\icons_adaptivebg\\xxhdpi.png";
        string m_option_android_icon_adaptivebg_xxxhdpi = "${base_options_dir}\\android\\icons_adaptivebg\\xxxhdpi.png";

        /// <summary>
        /// The service and social options start as false or "", so a new model has none of them
        /// turned on.
        /// </summary>
        bool m_option_android_use_facebook;
        string m_option_android_facebook_id = "";
        string m_option_android_facebook_app_display_name = "";
        bool m_option_android_google_cloud_saving;
        string m_option_android_google_services_app_id = "";

        /// <summary>
        /// The permission defaults: only internet and bluetooth start as true.
        /// </summary>
        bool m_option_android_permission_write_external_storage;
        bool m_option_android_permission_read_phone_state;
        bool m_option_android_permission_network_state;
        bool m_option_android_permission_internet = true;
        bool m_option_android_permission_bluetooth = true;
        bool m_option_android_permission_record_audio;

        /// <summary>
        /// Starts as "" rather than null.
        /// </summary>
        string m_option_android_application_tag_inject = "";

        /// <summary>
        /// Both delivery flags start as false, and the licensing key starts as "".
        /// </summary>
        bool m_option_android_google_apk_expansion;
        bool m_option_android_google_dynamic_asset_delivery;
        string m_option_android_google_licensing_public_key =  "";

        /// <summary>
        /// Starts as true, matching what Finalise assigns.
        /// </summary>
        bool m_option_android_tv_isgame = true;

        /// <summary>
        /// The field initializers run first, then the base constructor, and then this body sets the
        /// model name and the current MVC version.
        /// </summary>
        public GMAndroidOptions_Model() : base()
        {
            m_modelName = "GMAndroidOptions";
            m_mvcversion = LatestMVCVersion;
        }

        /// <summary>
        /// The base constructor receives the id and the manager, and then the name and version are
        /// set as in the parameterless constructor.
        /// </summary>
        public GMAndroidOptions_Model(Guid _id, ModelManager _pModelManager)
            : base(_id, _pModelManager)
        {
            m_modelName = "GMAndroidOptions";
            m_mvcversion = LatestMVCVersion;
        }

        /// <summary>
        /// Passes the model to clone to the base constructor. Unlike the other two constructors, it
        /// sets only m_modelName here and does not assign m_mvcversion.
        /// </summary>
        public GMAndroidOptions_Model(Guid _id, ModelManager _pModelManager, GMAndroidOptions_Model _cloneModel)
            : base(_id, _pModelManager, _cloneModel)
        {
            m_modelName = "GMAndroidOptions";
        }

        /// <summary>
        /// Copies base state first, then each Android field. For a model of another type the
        /// as-cast gives null, and only base.Copy has run. Fields are read and written directly, so
        /// config lookups, the m_locked and m_deleted guards and ComparePropertyValue are all
        /// bypassed. A field changes only when != says it differs, and Throw_OnChange fires for it
        /// only when _sendEvents is true.
        /// </summary>
        public override void Copy(ModelBase _copyModel, bool _sendEvents = true)
        {
            base.Copy(_copyModel, _sendEvents);
            GMAndroidOptions_Model copyModel = _copyModel as GMAndroidOptions_Model;
            if (null != copyModel) 
            {
                // For example, if this model holds false and the source holds true, the field
                // becomes true. With _sendEvents left at its default of true, one event named
                // option_android_sync_amazon is raised. Equal values raise nothing.
                if (m_option_android_sync_amazon != copyModel.m_option_android_sync_amazon) { m_option_android_sync_amazon = copyModel.m_option_android_sync_amazon; if (_sendEvents) Throw_OnChange("option_android_sync_amazon"); }
                // Strings compare by text, so a source string with the same characters in a
                // different instance is not treated as a change.
                if (m_option_android_display_name != copyModel.m_option_android_display_name) { m_option_android_display_name = copyModel.m_option_android_display_name; if (_sendEvents) Throw_OnChange("option_android_display_name"); }
                // For BuildVersion, != uses that type's own operator if it defines one and
                // reference identity otherwise, so an equal but separate instance may still count
                // as a change and raise an event.
                if (m_option_android_version != copyModel.m_option_android_version) { m_option_android_version = copyModel.m_option_android_version; if (_sendEvents) Throw_OnChange("option_android_version"); }
                if (m_option_android_tools_from_version != copyModel.m_option_android_tools_from_version) { m_option_android_tools_from_version = copyModel.m_option_android_tools_from_version; if (_sendEvents) Throw_OnChange("option_android_tools_from_version"); }
                // The string fields from here to the SDK lines are compared by text and raise one
                // event each when they differ.
                if (m_option_android_build_tools != copyModel.m_option_android_build_tools) { m_option_android_build_tools = copyModel.m_option_android_build_tools; if (_sendEvents) Throw_OnChange("option_android_build_tools"); }
                if (m_option_android_support_lib != copyModel.m_option_android_support_lib) { m_option_android_support_lib = copyModel.m_option_android_support_lib; if (_sendEvents) Throw_OnChange("option_android_support_lib"); }
                if (m_option_android_target_sdk != copyModel.m_option_android_target_sdk) { m_option_android_target_sdk = copyModel.m_option_android_target_sdk; if (_sendEvents) Throw_OnChange("option_android_target_sdk"); }
                if (m_option_android_minimum_sdk != copyModel.m_option_android_minimum_sdk) { m_option_android_minimum_sdk = copyModel.m_option_android_minimum_sdk; if (_sendEvents) Throw_OnChange("option_android_minimum_sdk"); }
                if (m_option_android_compile_sdk != copyModel.m_option_android_compile_sdk) { m_option_android_compile_sdk = copyModel.m_option_android_compile_sdk; if (_sendEvents) Throw_OnChange("option_android_compile_sdk"); }
                if (m_option_android_package_domain != copyModel.m_option_android_package_domain) { m_option_android_package_domain = copyModel.m_option_android_package_domain; if (_sendEvents) Throw_OnChange("option_android_package_domain"); }
                if (m_option_android_package_company != copyModel.m_option_android_package_company) { m_option_android_package_company = copyModel.m_option_android_package_company; if (_sendEvents) Throw_OnChange("option_android_package_company"); }
                if (m_option_android_package_product != copyModel.m_option_android_package_product) { m_option_android_package_product = copyModel.m_option_android_package_product; if (_sendEvents) Throw_OnChange("option_android_package_product"); }
                // The bool and Int32 fields compare by value, so an event fires only on a real
                // flip or number change.
                if (m_option_android_arch_armv7 != copyModel.m_option_android_arch_armv7) { m_option_android_arch_armv7 = copyModel.m_option_android_arch_armv7; if (_sendEvents) Throw_OnChange("option_android_arch_armv7"); }
                if (m_option_android_arch_arm64 != copyModel.m_option_android_arch_arm64) { m_option_android_arch_arm64 = copyModel.m_option_android_arch_arm64; if (_sendEvents) Throw_OnChange("option_android_arch_arm64"); }
                if (m_option_android_arch_x86_64 != copyModel.m_option_android_arch_x86_64) { m_option_android_arch_x86_64 = copyModel.m_option_android_arch_x86_64; if (_sendEvents) Throw_OnChange("option_android_arch_x86_64"); }
                if (m_option_android_orient_portrait != copyModel.m_option_android_orient_portrait) { m_option_android_orient_portrait = copyModel.m_option_android_orient_portrait; if (_sendEvents) Throw_OnChange("option_android_orient_portrait"); }
                if (m_option_android_orient_portrait_flipped != copyModel.m_option_android_orient_portrait_flipped) { m_option_android_orient_portrait_flipped = copyModel.m_option_android_orient_portrait_flipped; if (_sendEvents) Throw_OnChange("option_android_orient_portrait_flipped"); }
                if (m_option_android_orient_landscape != copyModel.m_option_android_orient_landscape) { m_option_android_orient_landscape = copyModel.m_option_android_orient_landscape; if (_sendEvents) Throw_OnChange("option_android_orient_landscape"); }
                if (m_option_android_orient_landscape_flipped != copyModel.m_option_android_orient_landscape_flipped) { m_option_android_orient_landscape_flipped = copyModel.m_option_android_orient_landscape_flipped; if (_sendEvents) Throw_OnChange("option_android_orient_landscape_flipped"); }
                if (m_option_android_gamepad_support != copyModel.m_option_android_gamepad_support) { m_option_android_gamepad_support = copyModel.m_option_android_gamepad_support; if (_sendEvents) Throw_OnChange("option_android_gamepad_support"); }
                if (m_option_android_lint != copyModel.m_option_android_lint) { m_option_android_lint = copyModel.m_option_android_lint; if (_sendEvents) Throw_OnChange("option_android_lint"); }
                // For example, if the source holds 1 and this model holds 0, the field becomes 1
                // and one option_android_install_location event is raised when events are on.
                if (m_option_android_install_location != copyModel.m_option_android_install_location) { m_option_android_install_location = copyModel.m_option_android_install_location; if (_sendEvents) Throw_OnChange("option_android_install_location"); }
                if (m_option_android_sleep_margin != copyModel.m_option_android_sleep_margin) { m_option_android_sleep_margin = copyModel.m_option_android_sleep_margin; if (_sendEvents) Throw_OnChange("option_android_sleep_margin"); }
                if (m_option_android_splash_screens_landscape != copyModel.m_option_android_splash_screens_landscape) { m_option_android_splash_screens_landscape = copyModel.m_option_android_splash_screens_landscape; if (_sendEvents) Throw_OnChange("option_android_splash_screens_landscape"); }
                if (m_option_android_splash_screens_portrait != copyModel.m_option_android_splash_screens_portrait) { m_option_android_splash_screens_portrait = copyModel.m_option_android_splash_screens_portrait; if (_sendEvents) Throw_OnChange("option_android_splash_screens_portrait"); }
                if (m_option_android_splash_time != copyModel.m_option_android_splash_time) { m_option_android_splash_time = copyModel.m_option_android_splash_time; if (_sendEvents) Throw_OnChange("option_android_splash_time"); }
                // The Colour field uses Colour's != operator if the type defines one and reference
                // identity otherwise.
                if (m_option_android_splashscreen_background_colour != copyModel.m_option_android_splashscreen_background_colour) { m_option_android_splashscreen_background_colour = copyModel.m_option_android_splashscreen_background_colour; if (_sendEvents) Throw_OnChange("option_android_splashscreen_background_colour"); }
                if (m_option_android_launchscreen_fill != copyModel.m_option_android_launchscreen_fill) { m_option_android_launchscreen_fill = copyModel.m_option_android_launchscreen_fill; if (_sendEvents) Throw_OnChange("option_android_launchscreen_fill"); }
                if (m_option_android_tv_banner != copyModel.m_option_android_tv_banner) { m_option_android_tv_banner = copyModel.m_option_android_tv_banner; if (_sendEvents) Throw_OnChange("option_android_tv_banner"); }
                if (m_option_android_interpolate_pixels != copyModel.m_option_android_interpolate_pixels) { m_option_android_interpolate_pixels = copyModel.m_option_android_interpolate_pixels; if (_sendEvents) Throw_OnChange("option_android_interpolate_pixels"); }
                if (m_option_android_screen_depth != copyModel.m_option_android_screen_depth) { m_option_android_screen_depth = copyModel.m_option_android_screen_depth; if (_sendEvents) Throw_OnChange("option_android_screen_depth"); }
                if (m_option_android_device_support != copyModel.m_option_android_device_support) { m_option_android_device_support = copyModel.m_option_android_device_support; if (_sendEvents) Throw_OnChange("option_android_device_support"); }
                if (m_option_android_scale != copyModel.m_option_android_scale) { m_option_android_scale = copyModel.m_option_android_scale; if (_sendEvents) Throw_OnChange("option_android_scale"); }
                if (m_option_android_texture_page != copyModel.m_option_android_texture_page) { m_option_android_texture_page = copyModel.m_option_android_texture_page; if (_sendEvents) Throw_OnChange("option_android_texture_page"); }
                // The icon path strings are moved one density at a time, in declaration order, so
                // events for the icons arrive ldpi first.
                if (m_option_android_icon_ldpi != copyModel.m_option_android_icon_ldpi) { m_option_android_icon_ldpi = copyModel.m_option_android_icon_ldpi; if (_sendEvents) Throw_OnChange("option_android_icon_ldpi"); }
                if (m_option_android_icon_mdpi != copyModel.m_option_android_icon_mdpi) { m_option_android_icon_mdpi = copyModel.m_option_android_icon_mdpi; if (_sendEvents) Throw_OnChange("option_android_icon_mdpi"); }
                if (m_option_android_icon_hdpi != copyModel.m_option_android_icon_hdpi) { m_option_android_icon_hdpi = copyModel.m_option_android_icon_hdpi; if (_sendEvents) Throw_OnChange("option_android_icon_hdpi"); }
                if (m_option_android_icon_xhdpi != copyModel.m_option_android_icon_xhdpi) { m_option_android_icon_xhdpi = copyModel.m_option_android_icon_xhdpi; if (_sendEvents) Throw_OnChange("option_android_icon_xhdpi"); }
                if (m_option_android_icon_xxhdpi != copyModel.m_option_android_icon_xxhdpi) { m_option_android_icon_xxhdpi = copyModel.m_option_android_icon_xxhdpi; if (_sendEvents) Throw_OnChange("option_android_icon_xxhdpi"); }
                if (m_option_android_icon_xxxhdpi != copyModel.m_option_android_icon_xxxhdpi) { m_option_android_icon_xxxhdpi = copyModel.m_option_android_icon_xxxhdpi;  if (_sendEvents) Throw_OnChange("option_android_icon_xxxhdpi"); }
                // The adaptive generate flag is moved before the adaptive paths, in the same order
                // as the fields are declared.
                if (m_option_android_icon_adaptive_generate != copyModel.m_option_android_icon_adaptive_generate) { m_option_android_icon_adaptive_generate = copyModel.m_option_android_icon_adaptive_generate; if (_sendEvents) Throw_OnChange("option_android_icon_adaptive_generate"); }
                if (m_option_android_icon_adaptive_ldpi != copyModel.m_option_android_icon_adaptive_ldpi) { m_option_android_icon_adaptive_ldpi = copyModel.m_option_android_icon_adaptive_ldpi; if (_sendEvents) Throw_OnChange("option_android_icon_adaptive_ldpi"); }
                if (m_option_android_icon_adaptive_mdpi != copyModel.m_option_android_icon_adaptive_mdpi) { m_option_android_icon_adaptive_mdpi = copyModel.m_option_android_icon_adaptive_mdpi; if (_sendEvents) Throw_OnChange("option_android_icon_adaptive_mdpi"); }
                if (m_option_android_icon_adaptive_hdpi != copyModel.m_option_android_icon_adaptive_hdpi) { m_option_android_icon_adaptive_hdpi = copyModel.m_option_android_icon_adaptive_hdpi; if (_sendEvents) Throw_OnChange("option_android_icon_adaptive_hdpi"); }
                if (m_option_android_icon_adaptive_xhdpi != copyModel.m_option_android_icon_adaptive_xhdpi) { m_option_android_icon_adaptive_xhdpi = copyModel.m_option_android_icon_adaptive_xhdpi; if (_sendEvents) Throw_OnChange("option_android_icon_adaptive_xhdpi"); }
                if (m_option_android_icon_adaptive_xxhdpi != copyModel.m_option_android_icon_adaptive_xxhdpi) { m_option_android_icon_adaptive_xxhdpi = copyModel.m_option_android_icon_adaptive_xxhdpi; if (_sendEvents) Throw_OnChange("option_android_icon_adaptive_xxhdpi"); }
                if (m_option_android_icon_adaptive_xxxhdpi != copyModel.m_option_android_icon_adaptive_xxxhdpi) { m_option_android_icon_adaptive_xxxhdpi = copyModel.m_option_android_icon_adaptive_xxxhdpi;  if (_sendEvents) Throw_OnChange("option_android_icon_adaptive_xxxhdpi"); }
                if (m_option_android_icon_adaptivebg_ldpi != copyModel.m_option_android_icon_adaptivebg_ldpi) { m_option_android_icon_adaptivebg_ldpi = copyModel.m_option_android_icon_adaptivebg_ldpi; if (_sendEvents) Throw_OnChange("option_android_icon_adaptivebg_ldpi"); }
                if (m_option_android_icon_adaptivebg_mdpi != copyModel.m_option_android_icon_adaptivebg_mdpi) { m_option_android_icon_adaptivebg_mdpi = copyModel.m_option_android_icon_adaptivebg_mdpi; if (_sendEvents) Throw_OnChange("option_android_icon_adaptivebg_mdpi"); }
                if (m_option_android_icon_adaptivebg_hdpi != copyModel.m_option_android_icon_adaptivebg_hdpi) { m_option_android_icon_adaptivebg_hdpi = copyModel.m_option_android_icon_adaptivebg_hdpi; if (_sendEvents) Throw_OnChange("option_android_icon_adaptivebg_hdpi"); }
                if (m_option_android_icon_adaptivebg_xhdpi != copyModel.m_option_android_icon_adaptivebg_xhdpi) { m_option_android_icon_adaptivebg_xhdpi = copyModel.m_option_android_icon_adaptivebg_xhdpi; if (_sendEvents) Throw_OnChange("option_android_icon_adaptivebg_xhdpi"); }
                if (m_option_android_icon_adaptivebg_xxhdpi != copyModel.m_option_android_icon_adaptivebg_xxhdpi) { m_option_android_icon_adaptivebg_xxhdpi = copyModel.m_option_android_icon_adaptivebg_xxhdpi; if (_sendEvents) Throw_OnChange("option_android_icon_adaptivebg_xxhdpi"); }
                if (m_option_android_icon_adaptivebg_xxxhdpi != copyModel.m_option_android_icon_adaptivebg_xxxhdpi) { m_option_android_icon_adaptivebg_xxxhdpi = copyModel.m_option_android_icon_adaptivebg_xxxhdpi;  if (_sendEvents) Throw_OnChange("option_android_icon_adaptivebg_xxxhdpi"); }
                // The service, permission and delivery fields follow. Each raises its own event
                // named after the option when it differs and events are on.
                if (m_option_android_use_facebook != copyModel.m_option_android_use_facebook) { m_option_android_use_facebook = copyModel.m_option_android_use_facebook; if (_sendEvents) Throw_OnChange("option_android_use_facebook"); }
                if (m_option_android_facebook_id != copyModel.m_option_android_facebook_id) { m_option_android_facebook_id = copyModel.m_option_android_facebook_id; if (_sendEvents) Throw_OnChange("option_android_facebook_id"); }
                if (m_option_android_facebook_app_display_name != copyModel.m_option_android_facebook_app_display_name) { m_option_android_facebook_app_display_name = copyModel.m_option_android_facebook_app_display_name; if (_sendEvents) Throw_OnChange("option_android_facebook_app_display_name"); }
                if (m_option_android_google_cloud_saving != copyModel.m_option_android_google_cloud_saving) { m_option_android_google_cloud_saving = copyModel.m_option_android_google_cloud_saving; if (_sendEvents) Throw_OnChange("option_android_google_cloud_saving"); }
                if (m_option_android_google_services_app_id != copyModel.m_option_android_google_services_app_id) { m_option_android_google_services_app_id = copyModel.m_option_android_google_services_app_id; if (_sendEvents) Throw_OnChange("option_android_google_services_app_id"); }
                if (m_option_android_permission_write_external_storage != copyModel.m_option_android_permission_write_external_storage) { m_option_android_permission_write_external_storage = copyModel.m_option_android_permission_write_external_storage; if (_sendEvents) Throw_OnChange("option_android_permission_write_external_storage"); }
                if (m_option_android_permission_read_phone_state != copyModel.m_option_android_permission_read_phone_state) { m_option_android_permission_read_phone_state = copyModel.m_option_android_permission_read_phone_state; if (_sendEvents) Throw_OnChange("option_android_permission_read_phone_state"); }
                if (m_option_android_permission_network_state != copyModel.m_option_android_permission_network_state) { m_option_android_permission_network_state = copyModel.m_option_android_permission_network_state; if (_sendEvents) Throw_OnChange("option_android_permission_network_state"); }
                if (m_option_android_permission_internet != copyModel.m_option_android_permission_internet) { m_option_android_permission_internet = copyModel.m_option_android_permission_internet; if (_sendEvents) Throw_OnChange("option_android_permission_internet"); }
                if (m_option_android_permission_bluetooth != copyModel.m_option_android_permission_bluetooth) { m_option_android_permission_bluetooth = copyModel.m_option_android_permission_bluetooth; if (_sendEvents) Throw_OnChange("option_android_permission_bluetooth"); }
                if (m_option_android_permission_record_audio != copyModel.m_option_android_permission_record_audio) { m_option_android_permission_record_audio = copyModel.m_option_android_permission_record_audio; if (_sendEvents) Throw_OnChange("option_android_permission_record_audio"); }
                if (m_option_android_application_tag_inject != copyModel.m_option_android_application_tag_inject) { m_option_android_application_tag_inject = copyModel.m_option_android_application_tag_inject; if (_sendEvents) Throw_OnChange("option_android_application_tag_inject"); }
                if (m_option_android_google_apk_expansion != copyModel.m_option_android_google_apk_expansion) { m_option_android_google_apk_expansion = copyModel.m_option_android_google_apk_expansion; if (_sendEvents) Throw_OnChange("option_android_google_apk_expansion"); }
                if (m_option_android_google_dynamic_asset_delivery != copyModel.m_option_android_google_dynamic_asset_delivery) { m_option_android_google_dynamic_asset_delivery = copyModel.m_option_android_google_dynamic_asset_delivery; if (_sendEvents) Throw_OnChange("option_android_google_dynamic_asset_delivery"); }
                if (m_option_android_google_licensing_public_key != copyModel.m_option_android_google_licensing_public_key) { m_option_android_google_licensing_public_key = copyModel.m_option_android_google_licensing_public_key; if (_sendEvents) Throw_OnChange("option_android_google_licensing_public_key"); }
                // The last field handled. A new option needs its own line here, or Copy leaves
                // that option unchanged.
                if (m_option_android_tv_isgame != copyModel.m_option_android_tv_isgame) { m_option_android_tv_isgame = copyModel.m_option_android_tv_isgame; if (_sendEvents) Throw_OnChange("option_android_tv_isgame"); }
            }
        }
        
        /// <summary>
        /// Moves fields the same way as Copy, but instead of raising events it appends one
        /// ModelPropertyChange per differing field to _changeList, after whatever
        /// base.OverwriteWithModel added. _changeList must not be null whenever any field differs,
        /// since Add is called on it. A model of another type leaves only the base work done.
        /// </summary>
        internal override void OverwriteWithModel(ModelBase _copyModel, List<ModelPropertyChange> _changeList)
        {
            base.OverwriteWithModel(_copyModel, _changeList);
            GMAndroidOptions_Model copyModel = _copyModel as GMAndroidOptions_Model;
            if (null != copyModel) 
            {
                // If three fields differ, three entries are added in declaration order, each
                // holding this model and the option's name.
                if (m_option_android_sync_amazon != copyModel.m_option_android_sync_amazon) { m_option_android_sync_amazon = copyModel.m_option_android_sync_amazon; _changeList.Add(new ModelPropertyChange(this, "option_android_sync_amazon")); }
                if (m_option_android_display_name != copyModel.m_option_android_display_name) { m_option_android_display_name = copyModel.m_option_android_display_name; _changeList.Add(new ModelPropertyChange(this, "option_android_display_name")); }
                // Uses BuildVersion's != as in Copy, so a separate but equal instance may still
                // add an entry.
                if (m_option_android_version != copyModel.m_option_android_version) { m_option_android_version = copyModel.m_option_android_version; _changeList.Add(new ModelPropertyChange(this, "option_android_version")); }
                if (m_option_android_tools_from_version != copyModel.m_option_android_tools_from_version) { m_option_android_tools_from_version = copyModel.m_option_android_tools_from_version; _changeList.Add(new ModelPropertyChange(this, "option_android_tools_from_version")); }
                if (m_option_android_build_tools != copyModel.m_option_android_build_tools) { m_option_android_build_tools = copyModel.m_option_android_build_tools; _changeList.Add(new ModelPropertyChange(this, "option_android_build_tools")); }
                if (m_option_android_support_lib != copyModel.m_option_android_support_lib) { m_option_android_support_lib = copyModel.m_option_android_support_lib; _changeList.Add(new ModelPropertyChange(this, "option_android_support_lib")); }
                if (m_option_android_target_sdk != copyModel.m_option_android_target_sdk) { m_option_android_target_sdk = copyModel.m_option_android_target_sdk; _changeList.Add(new ModelPropertyChange(this, "option_android_target_sdk")); }
                if (m_option_android_minimum_sdk != copyModel.m_option_android_minimum_sdk) { m_option_android_minimum_sdk = copyModel.m_option_android_minimum_sdk; _changeList.Add(new ModelPropertyChange(this, "option_android_minimum_sdk")); }
                if (m_option_android_compile_sdk != copyModel.m_option_android_compile_sdk) { m_option_android_compile_sdk = copyModel.m_option_android_compile_sdk; _changeList.Add(new ModelPropertyChange(this, "option_android_compile_sdk")); }
                if (m_option_android_package_domain != copyModel.m_option_android_package_domain) { m_option_android_package_domain = copyModel.m_option_android_package_domain; _changeList.Add(new ModelPropertyChange(this, "option_android_package_domain")); }
                if (m_option_android_package_company != copyModel.m_option_android_package_company) { m_option_android_package_company = copyModel.m_option_android_package_company; _changeList.Add(new ModelPropertyChange(this, "option_android_package_company")); }
                if (m_option_android_package_product != copyModel.m_option_android_package_product) { m_option_android_package_product = copyModel.m_option_android_package_product; _changeList.Add(new ModelPropertyChange(this, "option_android_package_product")); }
                if (m_option_android_arch_armv7 != copyModel.m_option_android_arch_armv7) { m_option_android_arch_armv7 = copyModel.m_option_android_arch_armv7; _changeList.Add(new ModelPropertyChange(this, "option_android_arch_armv7")); }
                if (m_option_android_arch_arm64 != copyModel.m_option_android_arch_arm64) { m_option_android_arch_arm64 = copyModel.m_option_android_arch_arm64; _changeList.Add(new ModelPropertyChange(this, "option_android_arch_arm64")); }
                if (m_option_android_arch_x86_64 != copyModel.m_option_android_arch_x86_64) { m_option_android_arch_x86_64 = copyModel.m_option_android_arch_x86_64; _changeList.Add(new ModelPropertyChange(this, "option_android_arch_x86_64")); }
                if (m_option_android_orient_portrait != copyModel.m_option_android_orient_portrait) { m_option_android_orient_portrait = copyModel.m_option_android_orient_portrait; _changeList.Add(new ModelPropertyChange(this, "option_android_orient_portrait")); }
                if (m_option_android_orient_portrait_flipped != copyModel.m_option_android_orient_portrait_flipped) { m_option_android_orient_portrait_flipped = copyModel.m_option_android_orient_portrait_flipped; _changeList.Add(new ModelPropertyChange(this, "option_android_orient_portrait_flipped")); }
                if (m_option_android_orient_landscape != copyModel.m_option_android_orient_landscape) { m_option_android_orient_landscape = copyModel.m_option_android_orient_landscape; _changeList.Add(new ModelPropertyChange(this, "option_android_orient_landscape")); }
                if (m_option_android_orient_landscape_flipped != copyModel.m_option_android_orient_landscape_flipped) { m_option_android_orient_landscape_flipped = copyModel.m_option_android_orient_landscape_flipped; _changeList.Add(new ModelPropertyChange(this, "option_android_orient_landscape_flipped")); }
                if (m_option_android_gamepad_support != copyModel.m_option_android_gamepad_support) { m_option_android_gamepad_support = copyModel.m_option_android_gamepad_support; _changeList.Add(new ModelPropertyChange(this, "option_android_gamepad_support")); }
                if (m_option_android_lint != copyModel.m_option_android_lint) { m_option_android_lint = copyModel.m_option_android_lint; _changeList.Add(new ModelPropertyChange(this, "option_android_lint")); }
                // Integer fields add an entry only when the numbers differ; 4 against 4 adds
                // nothing.
                if (m_option_android_install_location != copyModel.m_option_android_install_location) { m_option_android_install_location = copyModel.m_option_android_install_location; _changeList.Add(new ModelPropertyChange(this, "option_android_install_location")); }
                if (m_option_android_sleep_margin != copyModel.m_option_android_sleep_margin) { m_option_android_sleep_margin = copyModel.m_option_android_sleep_margin; _changeList.Add(new ModelPropertyChange(this, "option_android_sleep_margin")); }
                if (m_option_android_splash_screens_landscape != copyModel.m_option_android_splash_screens_landscape) { m_option_android_splash_screens_landscape = copyModel.m_option_android_splash_screens_landscape; _changeList.Add(new ModelPropertyChange(this, "option_android_splash_screens_landscape")); }
                if (m_option_android_splash_screens_portrait != copyModel.m_option_android_splash_screens_portrait) { m_option_android_splash_screens_portrait = copyModel.m_option_android_splash_screens_portrait; _changeList.Add(new ModelPropertyChange(this, "option_android_splash_screens_portrait")); }
                if (m_option_android_splash_time != copyModel.m_option_android_splash_time) { m_option_android_splash_time = copyModel.m_option_android_splash_time; _changeList.Add(new ModelPropertyChange(this, "option_android_splash_time")); }
                // Uses Colour's != in the same way as the version field.
                if (m_option_android_splashscreen_background_colour != copyModel.m_option_android_splashscreen_background_colour) { m_option_android_splashscreen_background_colour = copyModel.m_option_android_splashscreen_background_colour; _changeList.Add(new ModelPropertyChange(this, "option_android_splashscreen_background_colour")); }
                if (m_option_android_launchscreen_fill != copyModel.m_option_android_launchscreen_fill) { m_option_android_launchscreen_fill = copyModel.m_option_android_launchscreen_fill; _changeList.Add(new ModelPropertyChange(this, "option_android_launchscreen_fill")); }
                if (m_option_android_tv_banner != copyModel.m_option_android_tv_banner) { m_option_android_tv_banner = copyModel.m_option_android_tv_banner; _changeList.Add(new ModelPropertyChange(this, "option_android_tv_banner")); }
                if (m_option_android_interpolate_pixels != copyModel.m_option_android_interpolate_pixels) { m_option_android_interpolate_pixels = copyModel.m_option_android_interpolate_pixels; _changeList.Add(new ModelPropertyChange(this, "option_android_interpolate_pixels")); }
                if (m_option_android_screen_depth != copyModel.m_option_android_screen_depth) { m_option_android_screen_depth = copyModel.m_option_android_screen_depth; _changeList.Add(new ModelPropertyChange(this, "option_android_screen_depth")); }
                if (m_option_android_device_support != copyModel.m_option_android_device_support) { m_option_android_device_support = copyModel.m_option_android_device_support; _changeList.Add(new ModelPropertyChange(this, "option_android_device_support")); }
                if (m_option_android_scale != copyModel.m_option_android_scale) { m_option_android_scale = copyModel.m_option_android_scale; _changeList.Add(new ModelPropertyChange(this, "option_android_scale")); }
                if (m_option_android_texture_page != copyModel.m_option_android_texture_page) { m_option_android_texture_page = copyModel.m_option_android_texture_page; _changeList.Add(new ModelPropertyChange(this, "option_android_texture_page")); }
                // The legacy icon paths add entries in density order, from ldpi to xxxhdpi.
                if (m_option_android_icon_ldpi != copyModel.m_option_android_icon_ldpi) { m_option_android_icon_ldpi = copyModel.m_option_android_icon_ldpi; _changeList.Add(new ModelPropertyChange(this, "option_android_icon_ldpi")); }
                if (m_option_android_icon_mdpi != copyModel.m_option_android_icon_mdpi) { m_option_android_icon_mdpi = copyModel.m_option_android_icon_mdpi; _changeList.Add(new ModelPropertyChange(this, "option_android_icon_mdpi")); }
                if (m_option_android_icon_hdpi != copyModel.m_option_android_icon_hdpi) { m_option_android_icon_hdpi = copyModel.m_option_android_icon_hdpi; _changeList.Add(new ModelPropertyChange(this, "option_android_icon_hdpi")); }
                if (m_option_android_icon_xhdpi != copyModel.m_option_android_icon_xhdpi) { m_option_android_icon_xhdpi = copyModel.m_option_android_icon_xhdpi; _changeList.Add(new ModelPropertyChange(this, "option_android_icon_xhdpi")); }
                if (m_option_android_icon_xxhdpi != copyModel.m_option_android_icon_xxhdpi) { m_option_android_icon_xxhdpi = copyModel.m_option_android_icon_xxhdpi; _changeList.Add(new ModelPropertyChange(this, "option_android_icon_xxhdpi")); }
                if (m_option_android_icon_xxxhdpi != copyModel.m_option_android_icon_xxxhdpi) { m_option_android_icon_xxxhdpi = copyModel.m_option_android_icon_xxxhdpi;  _changeList.Add(new ModelPropertyChange(this, "option_android_icon_xxxhdpi")); }
                if (m_option_android_icon_adaptive_generate != copyModel.m_option_android_icon_adaptive_generate) { m_option_android_icon_adaptive_generate = copyModel.m_option_android_icon_adaptive_generate; _changeList.Add(new ModelPropertyChange(this, "option_android_icon_adaptive_generate")); }
                if (m_option_android_icon_adaptive_ldpi != copyModel.m_option_android_icon_adaptive_ldpi) { m_option_android_icon_adaptive_ldpi = copyModel.m_option_android_icon_adaptive_ldpi; _changeList.Add(new ModelPropertyChange(this, "option_android_icon_adaptive_ldpi")); }
                if (m_option_android_icon_adaptive_mdpi != copyModel.m_option_android_icon_adaptive_mdpi) { m_option_android_icon_adaptive_mdpi = copyModel.m_option_android_icon_adaptive_mdpi; _changeList.Add(new ModelPropertyChange(this, "option_android_icon_adaptive_mdpi")); }
                if (m_option_android_icon_adaptive_hdpi != copyModel.m_option_android_icon_adaptive_hdpi) { m_option_android_icon_adaptive_hdpi = copyModel.m_option_android_icon_adaptive_hdpi; _changeList.Add(new ModelPropertyChange(this, "option_android_icon_adaptive_hdpi")); }
                if (m_option_android_icon_adaptive_xhdpi != copyModel.m_option_android_icon_adaptive_xhdpi) { m_option_android_icon_adaptive_xhdpi = copyModel.m_option_android_icon_adaptive_xhdpi; _changeList.Add(new ModelPropertyChange(this, "option_android_icon_adaptive_xhdpi")); }
                if (m_option_android_icon_adaptive_xxhdpi != copyModel.m_option_android_icon_adaptive_xxhdpi) { m_option_android_icon_adaptive_xxhdpi = copyModel.m_option_android_icon_adaptive_xxhdpi; _changeList.Add(new ModelPropertyChange(this, "option_android_icon_adaptive_xxhdpi")); }
                if (m_option_android_icon_adaptive_xxxhdpi != copyModel.m_option_android_icon_adaptive_xxxhdpi) { m_option_android_icon_adaptive_xxxhdpi = copyModel.m_option_android_icon_adaptive_xxxhdpi;  _changeList.Add(new ModelPropertyChange(this, "option_android_icon_adaptive_xxxhdpi")); }
                if (m_option_android_icon_adaptivebg_ldpi != copyModel.m_option_android_icon_adaptivebg_ldpi) { m_option_android_icon_adaptivebg_ldpi = copyModel.m_option_android_icon_adaptivebg_ldpi; _changeList.Add(new ModelPropertyChange(this, "option_android_icon_adaptivebg_ldpi")); }
                if (m_option_android_icon_adaptivebg_mdpi != copyModel.m_option_android_icon_adaptivebg_mdpi) { m_option_android_icon_adaptivebg_mdpi = copyModel.m_option_android_icon_adaptivebg_mdpi; _changeList.Add(new ModelPropertyChange(this, "option_android_icon_adaptivebg_mdpi")); }
                if (m_option_android_icon_adaptivebg_hdpi != copyModel.m_option_android_icon_adaptivebg_hdpi) { m_option_android_icon_adaptivebg_hdpi = copyModel.m_option_android_icon_adaptivebg_hdpi; _changeList.Add(new ModelPropertyChange(this, "option_android_icon_adaptivebg_hdpi")); }
                if (m_option_android_icon_adaptivebg_xhdpi != copyModel.m_option_android_icon_adaptivebg_xhdpi) { m_option_android_icon_adaptivebg_xhdpi = copyModel.m_option_android_icon_adaptivebg_xhdpi; _changeList.Add(new ModelPropertyChange(this, "option_android_icon_adaptivebg_xhdpi")); }
                if (m_option_android_icon_adaptivebg_xxhdpi != copyModel.m_option_android_icon_adaptivebg_xxhdpi) { m_option_android_icon_adaptivebg_xxhdpi = copyModel.m_option_android_icon_adaptivebg_xxhdpi; _changeList.Add(new ModelPropertyChange(this, "option_android_icon_adaptivebg_xxhdpi")); }
                if (m_option_android_icon_adaptivebg_xxxhdpi != copyModel.m_option_android_icon_adaptivebg_xxxhdpi) { m_option_android_icon_adaptivebg_xxxhdpi = copyModel.m_option_android_icon_adaptivebg_xxxhdpi;  _changeList.Add(new ModelPropertyChange(this, "option_android_icon_adaptivebg_xxxhdpi")); }
                // The service, permission and delivery fields follow, each adding at most one
                // entry.
                if (m_option_android_use_facebook != copyModel.m_option_android_use_facebook) { m_option_android_use_facebook = copyModel.m_option_android_use_facebook; _changeList.Add(new ModelPropertyChange(this, "option_android_use_facebook")); }
                if (m_option_android_facebook_id != copyModel.m_option_android_facebook_id) { m_option_android_facebook_id = copyModel.m_option_android_facebook_id; _changeList.Add(new ModelPropertyChange(this, "option_android_facebook_id")); }
                if (m_option_android_facebook_app_display_name != copyModel.m_option_android_facebook_app_display_name) { m_option_android_facebook_app_display_name = copyModel.m_option_android_facebook_app_display_name; _changeList.Add(new ModelPropertyChange(this, "option_android_facebook_app_display_name")); }
                if (m_option_android_google_cloud_saving != copyModel.m_option_android_google_cloud_saving) { m_option_android_google_cloud_saving = copyModel.m_option_android_google_cloud_saving; _changeList.Add(new ModelPropertyChange(this, "option_android_google_cloud_saving")); }
                if (m_option_android_google_services_app_id != copyModel.m_option_android_google_services_app_id) { m_option_android_google_services_app_id = copyModel.m_option_android_google_services_app_id; _changeList.Add(new ModelPropertyChange(this, "option_android_google_services_app_id")); }
                if (m_option_android_permission_write_external_storage != copyModel.m_option_android_permission_write_external_storage) { m_option_android_permission_write_external_storage = copyModel.m_option_android_permission_write_external_storage; _changeList.Add(new ModelPropertyChange(this, "option_android_permission_write_external_storage")); }
                if (m_option_android_permission_read_phone_state != copyModel.m_option_android_permission_read_phone_state) { m_option_android_permission_read_phone_state = copyModel.m_option_android_permission_read_phone_state; _changeList.Add(new ModelPropertyChange(this, "option_android_permission_read_phone_state")); }
                if (m_option_android_permission_network_state != copyModel.m_option_android_permission_network_state) { m_option_android_permission_network_state = copyModel.m_option_android_permission_network_state; _changeList.Add(new ModelPropertyChange(this, "option_android_permission_network_state")); }
                if (m_option_android_permission_internet != copyModel.m_option_android_permission_internet) { m_option_android_permission_internet = copyModel.m_option_android_permission_internet; _changeList.Add(new ModelPropertyChange(this, "option_android_permission_internet")); }
                if (m_option_android_permission_bluetooth != copyModel.m_option_android_permission_bluetooth) { m_option_android_permission_bluetooth = copyModel.m_option_android_permission_bluetooth; _changeList.Add(new ModelPropertyChange(this, "option_android_permission_bluetooth")); }
                if (m_option_android_permission_record_audio != copyModel.m_option_android_permission_record_audio) { m_option_android_permission_record_audio = copyModel.m_option_android_permission_record_audio; _changeList.Add(new ModelPropertyChange(this, "option_android_permission_record_audio")); }
                if (m_option_android_application_tag_inject != copyModel.m_option_android_application_tag_inject) { m_option_android_application_tag_inject = copyModel.m_option_android_application_tag_inject; _changeList.Add(new ModelPropertyChange(this, "option_android_application_tag_inject")); }
                if (m_option_android_google_apk_expansion != copyModel.m_option_android_google_apk_expansion) { m_option_android_google_apk_expansion = copyModel.m_option_android_google_apk_expansion; _changeList.Add(new ModelPropertyChange(this, "option_android_google_apk_expansion")); }
                if (m_option_android_google_dynamic_asset_delivery != copyModel.m_option_android_google_dynamic_asset_delivery) { m_option_android_google_dynamic_asset_delivery = copyModel.m_option_android_google_dynamic_asset_delivery; _changeList.Add(new ModelPropertyChange(this, "option_android_google_dynamic_asset_delivery")); }
                if (m_option_android_google_licensing_public_key != copyModel.m_option_android_google_licensing_public_key) { m_option_android_google_licensing_public_key = copyModel.m_option_android_google_licensing_public_key; _changeList.Add(new ModelPropertyChange(this, "option_android_google_licensing_public_key")); }
                // The last field. A new option must be added here as well as in Copy so that its
                // change is recorded.
                if (m_option_android_tv_isgame != copyModel.m_option_android_tv_isgame) { m_option_android_tv_isgame = copyModel.m_option_android_tv_isgame; _changeList.Add(new ModelPropertyChange(this, "option_android_tv_isgame")); }
            }
        }

        /// <summary>
        /// Returns only the base list; this model adds no sub-models of its own.
        /// </summary>
        public override List<ModelBase> AllSubMVCModels()
        {
            return  base.AllSubMVCModels();
        }

        /// <summary>
        /// Called lazily from the controller property. The as-cast there expects CreateAccess to
        /// return a GMAndroidOptions_Controller.
        /// </summary>
        protected override void CreateController()
        {
            m_controller = CreateAccess(typeof(GMAndroidOptions_Controller));
        }

        /// <summary>
        /// Called lazily from the view property; the object is stored in m_view for later reads.
        /// </summary>
        protected override void CreateView()
        {
            m_view = CreateAccess(typeof(GMAndroidOptions_View));
        }

        /// <summary>
        /// Only forwards to the base; this model keeps no MVC object references beyond the base
        /// ones.
        /// </summary>
        internal override void DeleteMVCObjectReferences()
        {
            base.DeleteMVCObjectReferences();
        }

        /// <summary>
        /// Only forwards to the base, for the same reason as DeleteMVCObjectReferences.
        /// </summary>
        internal override void DestroyMVCObjectReferences()
        {
            base.DestroyMVCObjectReferences();
        }

        /// <summary>
        /// Only forwards to the base.
        /// </summary>
        internal override void DisposeMVCObjectReferences()
        {
            base.DisposeMVCObjectReferences();
        }
        /// <summary>
        /// This model has no collection options, so only the base collections are pushed for
        /// _configName.
        /// </summary>
        internal override void PushConfig_Collections(string _configName)
        {
            base.PushConfig_Collections(_configName);
        }

        /// <summary>
        /// Only forwards to the base, with no collection state of its own to restore.
        /// </summary>
        internal override void PopConfig_Collections()
        {
            base.PopConfig_Collections();
        }

        /// <summary>
        /// An empty override, so calls reach neither the base implementation nor any per-option
        /// work.
        /// </summary>
        protected override void MVCConfigsFunction(System.Reflection.MethodBase _method, object[] _params)
        {
        }

        /// <summary>
        /// An empty override: it adds nothing to _configDeltas, since this model has no sub-models.
        /// </summary>
        protected override void AddSubMVCDeltas(Dictionary<string, Dictionary<Guid, ConfigDelta>> _configDeltas)
        {
        }

        /// <summary>
        /// Fills in defaults for settings left empty, then calls base.Finalise last so the base
        /// sees the repaired values. Every assignment goes through a property setter. On a locked
        /// or deleted model none of them takes effect, and each real change is stored through
        /// SetConfigProperty and raises Throw_OnChange.
        /// </summary>
        public override void Finalise()
        {
            // Reads through the getter, so the replacement depends on the value the config layer
            // returns rather than on the field alone.
            if (null == option_android_splashscreen_background_colour)
            {
                option_android_splashscreen_background_colour = new Colour(uint.MaxValue);
            }

            // For example, null becomes "", while "" stays "": the setter finds it equal and
            // raises no event. Any other text is kept.
            if (String.IsNullOrEmpty(option_android_support_lib)) { option_android_support_lib = ""; }
            // Checks with IsNullOrEmpty, so " " is kept while null and "" get the default banner
            // path.
            if (String.IsNullOrEmpty(option_android_tv_banner)) { option_android_tv_banner = "${base_options_dir}\\android\\tv_banner.png"; }
            option_android_tv_isgame = true; // always true for YYC ANDROID_TV even if it is never set
            // ensure the splash screen png's have a valid location
            if (String.IsNullOrWhiteSpace(option_android_splash_screens_landscape)) { option_android_splash_screens_landscape = "${base_options_dir}\\android\\splash\\landscape.png"; }
            // Uses IsNullOrWhiteSpace, so null, "" and "   " all get the default. Any other text,
            // even a path to a missing file, is kept until FixDeprecatedValues checks it.
            if (String.IsNullOrWhiteSpace(option_android_splash_screens_portrait)) { option_android_splash_screens_portrait = "${base_options_dir}\\android\\splash\\portrait.png"; }
            // ensure the icon png's have a valid location
            if (String.IsNullOrWhiteSpace(option_android_icon_ldpi)) { option_android_icon_ldpi = "${base_options_dir}\\android\\icons\\ldpi.png"; }
            // Uses the same whitespace-aware check as the ldpi line above. Each density is handled
            // on its own line.
            if (String.IsNullOrWhiteSpace(option_android_icon_mdpi)) { option_android_icon_mdpi = "${base_options_dir}\\android\\icons\\mdpi.png"; }
            if (String.IsNullOrWhiteSpace(option_android_icon_hdpi)) { option_android_icon_hdpi = "${base_options_dir}\\android\\icons\\hdpi.png"; }
            if (String.IsNullOrWhiteSpace(option_android_icon_xhdpi)) { option_android_icon_xhdpi = "${base_options_dir}\\android\\icons\\xhdpi.png"; }
            if (String.IsNullOrWhiteSpace(option_android_icon_xxhdpi)) { option_android_icon_xxhdpi = "${base_options_dir}\\android\\icons\\xxhdpi.png"; }
            if (String.IsNullOrWhiteSpace(option_android_icon_xxxhdpi)) { option_android_icon_xxxhdpi = "${base_options_dir}\\android\\icons\\xxxhdpi.png"; }
            // ensure the adaptive icon png's have a valid location
            if (String.IsNullOrEmpty(option_android_icon_adaptive_ldpi)) { option_android_icon_adaptive_ldpi = "${base_options_dir}\\android\\icons_adaptive\\ldpi.png"; }
            // Uses IsNullOrEmpty here, unlike the legacy icons above, so whitespace-only adaptive
            // paths pass through unchanged.
            if (String.IsNullOrEmpty(option_android_icon_adaptive_mdpi)) { option_android_icon_adaptive_mdpi = "${base_options_dir}\\android\\icons_adaptive\\mdpi.png"; }
            if (String.IsNullOrEmpty(option_android_icon_adaptive_hdpi)) { option_android_icon_adaptive_hdpi = "${base_options_dir}\\android\\icons_adaptive\\hdpi.png"; }
            if (String.IsNullOrEmpty(option_android_icon_adaptive_xhdpi)) { option_android_icon_adaptive_xhdpi = "${base_options_dir}\\android\\icons_adaptive\\xhdpi.png"; }
            if (String.IsNullOrEmpty(option_android_icon_adaptive_xxhdpi)) { option_android_icon_adaptive_xxhdpi = "${base_options_dir}\\android\\icons_adaptive\\xxhdpi.png"; }
            if (String.IsNullOrEmpty(option_android_icon_adaptive_xxxhdpi)) { option_android_icon_adaptive_xxxhdpi = "${base_options_dir}\\android\\icons_adaptive\\xxxhdpi.png"; }
            // ensure the background adaptive icon png's have a valid location
            if (String.IsNullOrEmpty(option_android_icon_adaptivebg_ldpi)) { option_android_icon_adaptivebg_ldpi = "${base_options_dir}\\android\\icons_adaptivebg\\ldpi.png"; }
            // Uses IsNullOrEmpty, as the adaptive foreground paths do, for each background
            // density.
            if (String.IsNullOrEmpty(option_android_icon_adaptivebg_mdpi)) { option_android_icon_adaptivebg_mdpi = "${base_options_dir}\\android\\icons_adaptivebg\\mdpi.png"; }
            if (String.IsNullOrEmpty(option_android_icon_adaptivebg_hdpi)) { option_android_icon_adaptivebg_hdpi = "${base_options_dir}\\android\\icons_adaptivebg\\hdpi.png"; }
            if (String.IsNullOrEmpty(option_android_icon_adaptivebg_xhdpi)) { option_android_icon_adaptivebg_xhdpi = "${base_options_dir}\\android\\icons_adaptivebg\\xhdpi.png"; }
            if (String.IsNullOrEmpty(option_android_icon_adaptivebg_xxhdpi)) { option_android_icon_adaptivebg_xxhdpi = "${base_options_dir}\\android\\icons_adaptivebg\\xxhdpi.png"; }
            if (String.IsNullOrEmpty(option_android_icon_adaptivebg_xxxhdpi)) { option_android_icon_adaptivebg_xxxhdpi = "${base_options_dir}\\android\\icons_adaptivebg\\xxxhdpi.png"; }
            // Runs after all the Android defaults are in place.
            base.Finalise();
        }

        /// <summary>
        /// For each image path, asks FileAPI.FileSystem.FileExists and takes its FileError result
        /// through wait(). Only FileNotFound resets the option to its default path, so any other
        /// result leaves the stored value in place. The assignments go through the setters with the
        /// usual lock, deleted and equality rules, and base.FixDeprecatedValues runs after all of
        /// them.
        /// </summary>
        public override void FixDeprecatedValues()
        {
            // The banner is checked first. The stored value is passed as it stands, including any
            // ${base_options_dir} token, along with two null arguments.
            if (global::Core.CoreOS.FileAPI.FileError.FileNotFound == FileAPI.FileSystem.FileExists(option_android_tv_banner, null, null).wait())
            {
                // When the value already equals this default, the setter's equality check turns
                // the assignment into a no-op and raises no event.
                option_android_tv_banner = "${base_options_dir}\\android\\tv_banner.png";
            }
            // Only the landscape splash path is tested here; the portrait path follows separately.
            if (global::Core.CoreOS.FileAPI.FileError.FileNotFound == FileAPI.FileSystem.FileExists(option_android_splash_screens_landscape, null, null).wait())
            {
                option_android_splash_screens_landscape = "${base_options_dir}\\android\\splash\\landscape.png";
            }
            // Resets the portrait splash path independently of the landscape result.
            if (global::Core.CoreOS.FileAPI.FileError.FileNotFound == FileAPI.FileSystem.FileExists(option_android_splash_screens_portrait, null, null).wait())
            {
                option_android_splash_screens_portrait = "${base_options_dir}\\android\\splash\\portrait.png";
            }
            // Unlike Finalise, this tests whether the file is found, not whether the text is
            // empty. An empty path is passed to FileExists as it is and is replaced only if that
            // call reports FileNotFound.
            if (global::Core.CoreOS.FileAPI.FileError.FileNotFound == FileAPI.FileSystem.FileExists(option_android_icon_ldpi, null, null).wait())
            {
                option_android_icon_ldpi = "${base_options_dir}\\android\\icons\\ldpi.png";
            }
            // Each density makes its own file check, so one missing icon resets only that density.
            if (global::Core.CoreOS.FileAPI.FileError.FileNotFound == FileAPI.FileSystem.FileExists(option_android_icon_mdpi, null, null).wait())
            {
                option_android_icon_mdpi = "${base_options_dir}\\android\\icons\\mdpi.png";
            }
            // Same check and reset for the hdpi icon.
            if (global::Core.CoreOS.FileAPI.FileError.FileNotFound == FileAPI.FileSystem.FileExists(option_android_icon_hdpi, null, null).wait())
            {
                option_android_icon_hdpi = "${base_options_dir}\\android\\icons\\hdpi.png";
            }
            // Same check and reset for the xhdpi icon.
            if (global::Core.CoreOS.FileAPI.FileError.FileNotFound == FileAPI.FileSystem.FileExists(option_android_icon_xhdpi, null, null).wait())
            {
                option_android_icon_xhdpi = "${base_options_dir}\\android\\icons\\xhdpi.png";
            }
            // Same check and reset for the xxhdpi icon.
            if (global::Core.CoreOS.FileAPI.FileError.FileNotFound == FileAPI.FileSystem.FileExists(option_android_icon_xxhdpi, null, null).wait())
            {
                option_android_icon_xxhdpi = "${base_options_dir}\\android\\icons\\xxhdpi.png";
            }
            // The last legacy icon check.
            if (global::Core.CoreOS.FileAPI.FileError.FileNotFound == FileAPI.FileSystem.FileExists(option_android_icon_xxxhdpi, null, null).wait())
            {
                option_android_icon_xxxhdpi = "${base_options_dir}\\android\\icons\\xxxhdpi.png";
            }
            // The adaptive foreground paths are checked next, each reset to its icons_adaptive
            // default.
            if (global::Core.CoreOS.FileAPI.FileError.FileNotFound == FileAPI.FileSystem.FileExists(option_android_icon_adaptive_ldpi, null, null).wait())
            {
                option_android_icon_adaptive_ldpi = "${base_options_dir}\\android\\icons_adaptive\\ldpi.png";
            }
            // Same check for the adaptive mdpi path.
            if (global::Core.CoreOS.FileAPI.FileError.FileNotFound == FileAPI.FileSystem.FileExists(option_android_icon_adaptive_mdpi, null, null).wait())
            {
                option_android_icon_adaptive_mdpi = "${base_options_dir}\\android\\icons_adaptive\\mdpi.png";
            }
            // Same check for the adaptive hdpi path.
            if (global::Core.CoreOS.FileAPI.FileError.FileNotFound == FileAPI.FileSystem.FileExists(option_android_icon_adaptive_hdpi, null, null).wait())
            {
                option_android_icon_adaptive_hdpi = "${base_options_dir}\\android\\icons_adaptive\\hdpi.png";
            }
            // Same check for the adaptive xhdpi path.
            if (global::Core.CoreOS.FileAPI.FileError.FileNotFound == FileAPI.FileSystem.FileExists(option_android_icon_adaptive_xhdpi, null, null).wait())
            {
                option_android_icon_adaptive_xhdpi = "${base_options_dir}\\android\\icons_adaptive\\xhdpi.png";
            }
            // Same check for the adaptive xxhdpi path.
            if (global::Core.CoreOS.FileAPI.FileError.FileNotFound == FileAPI.FileSystem.FileExists(option_android_icon_adaptive_xxhdpi, null, null).wait())
            {
                option_android_icon_adaptive_xxhdpi = "${base_options_dir}\\android\\icons_adaptive\\xxhdpi.png";
            }
            // The last adaptive foreground check.
            if (global::Core.CoreOS.FileAPI.FileError.FileNotFound == FileAPI.FileSystem.FileExists(option_android_icon_adaptive_xxxhdpi, null, null).wait())
            {
                option_android_icon_adaptive_xxxhdpi = "${base_options_dir}\\android\\icons_adaptive\\xxxhdpi.png";
            }
            // The background-layer paths are checked last, each reset to its icons_adaptivebg
            // default.
            if (global::Core.CoreOS.FileAPI.FileError.FileNotFound == FileAPI.FileSystem.FileExists(option_android_icon_adaptivebg_ldpi, null, null).wait())
            {
                option_android_icon_adaptivebg_ldpi = "${base_options_dir}\\android\\icons_adaptivebg\\ldpi.png";
            }
            // Same check for the background mdpi path.
            if (global::Core.CoreOS.FileAPI.FileError.FileNotFound == FileAPI.FileSystem.FileExists(option_android_icon_adaptivebg_mdpi, null, null).wait())
            {
                option_android_icon_adaptivebg_mdpi = "${base_options_dir}\\android\\icons_adaptivebg\\mdpi.png";
            }
            // Same check for the background hdpi path.
            if (global::Core.CoreOS.FileAPI.FileError.FileNotFound == FileAPI.FileSystem.FileExists(option_android_icon_adaptivebg_hdpi, null, null).wait())
            {
                option_android_icon_adaptivebg_hdpi = "${base_options_dir}\\android\\icons_adaptivebg\\hdpi.png";
            }
            // Same check for the background xhdpi path.
            if (global::Core.CoreOS.FileAPI.FileError.FileNotFound == FileAPI.FileSystem.FileExists(option_android_icon_adaptivebg_xhdpi, null, null).wait())
            {
                option_android_icon_adaptivebg_xhdpi = "${base_options_dir}\\android\\icons_adaptivebg\\xhdpi.png";
            }
            // Same check for the background xxhdpi path.
            if (global::Core.CoreOS.FileAPI.FileError.FileNotFound == FileAPI.FileSystem.FileExists(option_android_icon_adaptivebg_xxhdpi, null, null).wait())
            {
                option_android_icon_adaptivebg_xxhdpi = "${base_options_dir}\\android\\icons_adaptivebg\\xxhdpi.png";
            }
            // The final file check before the base method runs.
            if (global::Core.CoreOS.FileAPI.FileError.FileNotFound == FileAPI.FileSystem.FileExists(option_android_icon_adaptivebg_xxxhdpi, null, null).wait())
            {
                option_android_icon_adaptivebg_xxxhdpi = "${base_options_dir}\\android\\icons_adaptivebg\\xxxhdpi.png";
            }
            // Runs after all the Android path checks.
            base.FixDeprecatedValues();  
        }

        /// <summary>
        /// Hides the base Clone with a typed result. The cast passes null through and throws
        /// InvalidCastException if base.Clone returns an object of another type.
        /// </summary>
        public new GMAndroidOptions_Model Clone()
        {
            return (GMAndroidOptions_Model)base.Clone();
        }

        /// <summary>
        /// A separate data contract holding five bool members that have no matching property or
        /// field on the model above. It is nested and internal, so only code in this assembly can
        /// refer to it.
        /// </summary>
        [DataContract]
        internal class OriginalFormat
        {
            /// <summary>
            /// The properties are internal but marked [DataMember], so the data contract serializer
            /// includes them even though they are not public.
            /// </summary>
            [DataMember()]
            internal bool option_android_arch_armv5 { get; set; }
            /// <summary>
            /// An internal auto-property marked for serialization, with no counterpart among the
            /// model's options.
            /// </summary>
            [DataMember()]
            internal bool option_android_arch_mips { get; set; }

            /// <summary>
            /// An internal auto-property marked for serialization, with no counterpart among the
            /// model's options.
            /// </summary>
            [DataMember()]
            internal bool option_android_haptic_effects { get; set; }
            /// <summary>
            /// An internal auto-property marked for serialization; the model has no property of
            /// this name.
            /// </summary>
            [DataMember()]
            internal bool option_android_google_services { get; set; }

            /// <summary>
            /// The last of the five members; like the others, it is an internal bool with a
            /// [DataMember] attribute.
            /// </summary>
            [DataMember()]
            internal bool option_android_google_enable_licensing { get; set; }
        }
    }
}
