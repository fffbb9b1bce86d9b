/*
 * Exposes a resource's main game options as typed properties, each marked with a Prefs attribute
 * that carries its key, label, preference type and any extra arguments. Almost every property
 * forwards reads and writes to the underlying GMMainOptions resource. The default script type
 * lives on the resource's project instead, and the help link label is stored on the adapter
 * itself. The base class's GetPreferenceList reflects over these properties, reads each current
 * value and attaches the getter and setter to the attribute. Adding a public property with a Prefs
 * attribute is therefore enough to get it listed.
 */
using SolbeTec.Core.Utils;
using SolbeTec.Core.Utils.Preferences;

namespace SolbeTec.Resources
{
    public class GMMainOptionsAdapter : GMOptionsAdapter
    {
        /// <summary>
        /// Reads and writes go through Resource.project rather than the GMMainOptions object, so
        /// this value is held by the project and not by the options resource.
        /// </summary>
        [Prefs("game.Main Options.General.option_default_script_type", 
            -9001, "default script type", "default_script_pref", ePrefType.Enum)]
        public eDefaultScriptType option_default_script_type
        {
            get => Resource.project.defaultScriptType;
            set => Resource.project.defaultScriptType = value;
        }
        /// <summary>
        /// Like the other forwarding properties, this casts Resource with as. If the resource is
        /// not a GMMainOptions, the cast gives null and any get or set throws
        /// NullReferenceException. That includes the read GetPreferenceList makes of every
        /// property.
        /// </summary>
        [Prefs("game.Main Options.General.game_guid", 
            int.MaxValue, "Game GUID", "ggs_game_guid", ePrefType.guid_gadget,
            "search:ggs_new_guid")]
        public string option_gameguid { get => (Resource as GMMainOptions).option_gameguid; set => (Resource as GMMainOptions).option_gameguid = value; }

        /// <summary>
        /// The setter stores the value as given, and no bounds are applied in this accessor.
        /// </summary>
        [Prefs("game.Main Options.General.game_speed", 
            -1000, "Game frames per second", "ggs_game_speed", ePrefType.text_int, 1,99999)]
        public int option_game_speed { get => (Resource as GMMainOptions).option_game_speed; set => (Resource as GMMainOptions).option_game_speed = value; }

        /// <summary>
        /// Each read wraps the stored raw value in a new Colour, and a write stores only
        /// value.Value. Changing a Colour obtained from the getter therefore has no effect on the
        /// resource until it is assigned back through the setter.
        /// </summary>
        [Prefs("game.Main Options.General.draw_colour", 
            -999, "Default draw colour", "ggs_draw_colour", ePrefType.colour)]
        public Colour option_draw_colour { get => new Colour((Resource as GMMainOptions).option_draw_colour); set => (Resource as GMMainOptions).option_draw_colour = value.Value; }

        /// <summary>
        /// Same conversion as the draw colour: a new Colour on every read, and only the raw Value
        /// stored on write.
        /// </summary>
        [Prefs("game.Main Options.General.window_colour", 
            -999, "Window draw colour", "ggs_window_colour", ePrefType.colour)]
        public Colour option_window_colour { get => new Colour((Resource as GMMainOptions).option_window_colour); set => (Resource as GMMainOptions).option_window_colour = value.Value; }

        [Prefs("game.Main Options.General.enable", 
            int.MaxValue, "Enable Source Control", "ggs_enable_source_control", ePrefType.boolean)]
        public bool option_sci_usesci { get => (Resource as GMMainOptions).option_sci_usesci; set => (Resource as GMMainOptions).option_sci_usesci = value; }

        [Prefs("game.Main Options.General.author", 
            int.MaxValue, "Author", "ggs_author", ePrefType.combobox_string)]
        public string option_author { get => (Resource as GMMainOptions).option_author; set => (Resource as GMMainOptions).option_author = value; }

        [Prefs("game.Main Options.General.spine_licence", 
            int.MaxValue, "Spine licence accepted", "Spine_License_AcceptLabel", ePrefType.label,
            "search:Spine_License_Show")]
        public bool option_spine_licence { get => (Resource as GMMainOptions).option_spine_licence; set => (Resource as GMMainOptions).option_spine_licence = value; }

        /// <summary>
        /// An auto-property with no link to the resource, so its value lives only on this adapter
        /// instance and is not saved with the options. It still carries a Prefs attribute, so
        /// GetPreferenceList lists it like the others.
        /// </summary>
        [Prefs("game.Main Options.General.Legacy.help_link", int.MaxValue, "deprecated behaviours help link", "gameoptions_legacy_help_link", ePrefType.weblink, "game_settings")]
        public string _legacyHelpLinkLabel { get; set; }

        [Prefs("game.Main Options.General.Legacy.collision_compatibility_mode", int.MaxValue, "Collision Compatibility Mode", "Collision_Compatibility_Mode", ePrefType.boolean)]
        public bool option_collision_compatibility { get => (Resource as GMMainOptions).option_collision_compatibility; set => (Resource as GMMainOptions).option_collision_compatibility = value; }

        [Prefs("game.Main Options.General.Legacy.audio_error_behaviour", int.MaxValue, "audio_error_behaviour", "audio_error_behaviour", ePrefType.boolean)]
        public bool option_audio_error_behaviour { get => (Resource as GMMainOptions).option_audio_error_behaviour; set => (Resource as GMMainOptions).option_audio_error_behaviour = value; }

        [Prefs("game.Main Options.General.Legacy.legacy_json_parsing", int.MaxValue, "legacy_json_parsing", "legacy_json_parsing", ePrefType.boolean)]
        public bool option_legacy_json_parsing { get => (Resource as GMMainOptions).option_legacy_json_parsing; set => (Resource as GMMainOptions).option_legacy_json_parsing = value; }

        [Prefs("game.Main Options.General.Legacy.legacy_number_conversion", int.MaxValue, "legacy_number_conversion", "legacy_number_conversion", ePrefType.boolean)]
        public bool option_legacy_number_conversion { get => (Resource as GMMainOptions).option_legacy_number_conversion; set => (Resource as GMMainOptions).option_legacy_number_conversion =  value; }

        [Prefs("game.Main Options.General.Legacy.legacy_other_behaviour", int.MaxValue, "legacy_other_behaviour", "legacy_other_behaviour", ePrefType.boolean)]
        public bool option_legacy_other_behaviour { get => (Resource as GMMainOptions).option_legacy_other_behaviour; set => (Resource as GMMainOptions).option_legacy_other_behaviour = value; }

        [Prefs("game.Main Options.General.Legacy.allow_instance_change", int.MaxValue-1, "Allow instance_change", "allow_instance_change_enable", ePrefType.boolean)]
        public bool option_allow_instance_change { get => (Resource as GMMainOptions).option_allow_instance_change; set => (Resource as GMMainOptions).option_allow_instance_change = value; }

        [Prefs("game.Main Options.General.Legacy.copy_on_write_enabled", int.MaxValue-1, "Copy On Write Enable", "Copy_On_Write_Enable", ePrefType.boolean)]
        public bool option_copy_on_write_enabled { get => (Resource as GMMainOptions).option_copy_on_write_enabled; set => (Resource as GMMainOptions).option_copy_on_write_enabled = value; }

        [Prefs("game.Main Options.General.Legacy.legacy_primitive_drawing", int.MaxValue-1, "Legacy Primitive Drawing", "legacy_primitive_drawing", ePrefType.boolean)]
        public bool option_legacy_primitive_drawing { get => (Resource as GMMainOptions).option_legacy_primitive_drawing; set => (Resource as GMMainOptions).option_legacy_primitive_drawing = value; }

        /// <summary>
        /// This Prefs attribute takes one more string argument before the preference type than the
        /// others in this class, so it uses a different Prefs constructor.
        /// </summary>
        [Prefs("game.Main Options.General.remove_unused_assets", int.MaxValue, "Remove Unused Assets", "Remove_Unused_Assets", "strip_unused_assets", ePrefType.boolean)]
        public bool option_remove_unused_assets { get => (Resource as GMMainOptions).option_remove_unused_assets; set => (Resource as GMMainOptions).option_remove_unused_assets = value; }

        /// <summary>
        /// The path is stored on the resource unchanged. The extra numeric and string arguments
        /// reach only the Prefs attribute, not this accessor.
        /// </summary>
        [Prefs("game.Main Options.TemplateInfo.template_image", 
            int.MaxValue, "Project Template image", "ggs_template_image", ePrefType.image_path, 438, 180, "template_image.png", "", -1)]
        public string option_template_image { get => (Resource as GMMainOptions).option_template_image; set => (Resource as GMMainOptions).option_template_image = value; }

        [Prefs("game.Main Options.TemplateInfo.template_icon", 
            int.MaxValue, "Project Template icon", "ggs_template_icon", ePrefType.image_path, 172, 172, "template_icon.png", "", -1, "icon")]
        public string option_template_icon { get => (Resource as GMMainOptions).option_template_icon; set => (Resource as GMMainOptions).option_template_icon = value; }

        [Prefs("game.Main Options.TemplateInfo.template_description",
            int.MaxValue, "Project Template description", "ggs_template_desc", ePrefType.text_string)]
        public string option_template_description { get => (Resource as GMMainOptions).option_template_description; set => (Resource as GMMainOptions).option_template_description = value; }

        /// <summary>
        /// Passes the resource to the base constructor. Every property above reads it back through
        /// Resource and expects it to be a GMMainOptions.
        /// </summary>
        public GMMainOptionsAdapter(ResourceBase _res) : base(_res) { }

    }
}
