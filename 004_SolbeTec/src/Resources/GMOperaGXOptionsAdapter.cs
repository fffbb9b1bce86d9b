/*
 * Exposes an options resource to the inspector and preferences UI as attributed properties, each
 * one forwarding to a field of the GMOperaGXOptions behind the base class's Resource. The graphics
 * settings sit under game.OperaGX.Graphics, the game's product data under game.OperaGX.Game, and
 * the mod's matching data under game.OperaGX.Mod. Two nested accessor classes present the game
 * fields and the mod fields through the same IGXOptionAccessor interface, so one piece of code can
 * serve either set. The constructor builds both accessors over the resource it passes to the base,
 * so writes through an accessor and through the adapter's own properties land in the same storage.
 * Game versions are built with 4 and mod versions with 3.
 */
using SolbeTec.Core.Utils;
using SolbeTec.Core.Utils.Preferences;
using SolbeTec.GUI.Gadgets.Settings.OperaGxSync;
using SolbeTec.Inspector;
namespace SolbeTec.Resources;
public class GMOperaGXOptionsAdapter : GMOptionsAdapter
{
    /// <summary>
    /// Matches the start of each game product key in this class, such as
    /// game.OperaGX.Game.project_id; the graphics keys begin with game.OperaGX.Graphics and fall
    /// outside it.
    /// </summary>
    public const string GameNamespaceRoot = "game.OperaGX.Game.";
    /// <summary>
    /// Matches the start of every mod key in this class, such as game.OperaGX.Mod.project_id.
    /// </summary>
    public const string ModNamespaceRoot = "game.OperaGX.Mod.";

    /// <summary>
    /// Maps IGXOptionAccessor onto the game fields (option_operagx_*) of the resource. Nothing is
    /// cached, so every get reads the resource's current value and every set writes straight into
    /// it.
    /// </summary>
    class GXGameOptionAccessor : IGXOptionAccessor
    {
        /// <summary>
        /// Null when the adapter was given a resource of another type, because the constructor
        /// passes the result of an as cast; any member call then throws NullReferenceException.
        /// </summary>
        GMOperaGXOptions Options;
        
        public GXGameOptionAccessor(GMOperaGXOptions _gxOptions)
        {
            Options = _gxOptions;
        }

        /// <summary>
        /// None of the setters in this class call this, so signalling a change after one or more
        /// writes is left to the caller.
        /// </summary>
        public void Throw_Change()
        {
             Options.Throw_Change();
        }

        public string editUrl
        {
            get => Options.option_operagx_editUrl;
            set => Options.option_operagx_editUrl = value; 
        }
        public string internalShareUrl
        {
            get => Options.option_operagx_internalShareUrl;
            set => Options.option_operagx_internalShareUrl = value;
        }

        public string publicShareUrl
        {
            get => Options.option_operagx_publicShareUrl;
            set => Options.option_operagx_publicShareUrl = value;
        }

        /// <summary>
        /// Macros are expanded twice: once before the value is stored and again on every read. The
        /// stored text is therefore the expanded form, and the original macro text is not kept. A
        /// null value throws on value.ToString().
        /// </summary>
        public string game_name
        { 
            get => MacroExpansion.Expand(Options.option_operagx_game_name);
            set => Options.option_operagx_game_name = MacroExpansion.Expand(value.ToString());
        }

        public string team_name
        {
            get => Options.option_operagx_team_name;
            set => Options.option_operagx_team_name = value;
        }
    
        public string team_id
        {
             get => Options.option_operagx_team_id;
             set => Options.option_operagx_team_id = value;
        }
       
        public string guid
        {
            get => Options.option_operagx_guid;
            set => Options.option_operagx_guid = value;
        }
        
        /// <summary>
        /// Each read builds a new BuildVersion from the stored string, so changing the returned
        /// object does not touch the resource; it has to be assigned back, and the setter then
        /// stores its ToString() form. The 4 matches ChoiceCount = 4 on the adapter's game version
        /// preference.
        /// </summary>
        public BuildVersion version
        {
            get => new BuildVersion(Options.option_operagx_version, 4);
            set => Options.option_operagx_version = value.ToString();
        }

        /// <summary>
        /// Kept in its own field, separate from version; nothing here relates the two, so any
        /// ordering between them is up to the caller.
        /// </summary>
        public BuildVersion next_version
        {
            get => new BuildVersion(Options.option_operagx_next_version, 4);
            set => Options.option_operagx_next_version = value.ToString();
        }
    }
    /// <summary>
    /// The same shape as the game accessor, bound to the option_operagx_mod_* fields instead. The
    /// only other difference is that versions are built with 3 rather than 4.
    /// </summary>
    class GXModOptionAccessor : IGXOptionAccessor
    {
        GMOperaGXOptions Options;
        
        public GXModOptionAccessor(GMOperaGXOptions _gxOptions)
        {
            Options = _gxOptions;
        }

        public void Throw_Change()
        {
             Options.Throw_Change();
        }
        public string editUrl
        {
            get => Options.option_operagx_mod_editUrl;
            set => Options.option_operagx_mod_editUrl = value; 
        }
        public string internalShareUrl
        {
            get => Options.option_operagx_mod_internalShareUrl;
            set => Options.option_operagx_mod_internalShareUrl = value;
        }

        public string publicShareUrl
        {
            get => Options.option_operagx_mod_publicShareUrl;
            set => Options.option_operagx_mod_publicShareUrl = value;
        }

        public string game_name
        { 
            get => MacroExpansion.Expand(Options.option_operagx_mod_game_name);
            set => Options.option_operagx_mod_game_name = MacroExpansion.Expand(value.ToString());
        }

        public string team_name
        {
            get => Options.option_operagx_mod_team_name;
            set => Options.option_operagx_mod_team_name = value;
        }
    
        public string team_id
        {
            get => Options.option_operagx_mod_team_id;
            set => Options.option_operagx_mod_team_id = value;
        }
       
        public string guid
        {
            get => Options.option_operagx_mod_guid;
            set => Options.option_operagx_mod_guid = value;
        }
        
        /// <summary>
        /// Built with 3, which matches ChoiceCount = 3 on the adapter's mod version preference; the
        /// game side uses 4.
        /// </summary>
        public BuildVersion version
        {
            get => new BuildVersion(Options.option_operagx_mod_version, 3);
            set => Options.option_operagx_mod_version = value.ToString();
        }

        public BuildVersion next_version
        {
            get => new BuildVersion(Options.option_operagx_mod_next_version, 3);
            set => Options.option_operagx_mod_next_version = value.ToString();
        }
    }
    /// <summary>
    /// Inspectable supplies the inspector name and tooltip key. Prefs supplies the preference path,
    /// the fallback description and the localisation key.
    /// </summary>
    [
        Inspectable( "option_operagx_display_cursor", "Inspector_Tooltip_option_operagx_display_cursor" ),
        Prefs( "game.OperaGX.Graphics.Options.display_cursor", description = "Display the cursor", localised_description = "ggs_display_cursor")
    ]
    public bool option_operagx_display_cursor
    {
        // If Resource is not a GMOperaGXOptions, the as cast yields null and this throws
        // NullReferenceException. The ! only silences the nullable warning; it adds no check.
        // Every resource-backed property below repeats this pattern.
        get => (Resource as GMOperaGXOptions)!.option_operagx_display_cursor;
        set => (Resource as GMOperaGXOptions)!.option_operagx_display_cursor = value;
    }
    [
        Inspectable( "option_operagx_interpolate_pixels", "Inspector_Tooltip_option_operagx_interpolate_pixels" ),
        Prefs( "game.OperaGX.Graphics.Options.interpolate_pixels", description = "Interpolate colours between pixels", localised_description = "ggs_interpolate_pixels")
    ]
    public bool option_operagx_interpolate_pixels
    {
        get => (Resource as GMOperaGXOptions)!.option_operagx_interpolate_pixels;
        set => (Resource as GMOperaGXOptions)!.option_operagx_interpolate_pixels = value;
    }

    [
        Inspectable( "option_operagx_transparent_background", "Inspector_Tooltip_option_operagx_transparent_background" ),
        Prefs( "game.OperaGX.Graphics.Options.transparent_background", description = "Transparent background", localised_description = "ggs_transparent_background")
    ]
    public bool option_operagx_transparent_background
    {
        get => (Resource as GMOperaGXOptions)!.option_operagx_transparent_background;
        set => (Resource as GMOperaGXOptions)!.option_operagx_transparent_background = value;
    }
    /// <summary>
    /// Shown as an Enum gadget whose two parameters are its localised labels. The setter stores any
    /// int without a range check.
    /// </summary>
    [
        Inspectable( "option_operagx_scale", "Inspector_Tooltip_option_operagx_scale" ),
        Prefs( "game.OperaGX.Graphics.Options.scale", description = "Scaling", localised_description = "ggs_scaling", GadgetType = ePrefType.Enum, parameters = new object[] { "ggs_graphics_scale_keepaspectratio", "ggs_graphics_scale_fullscale" } ),
    ]
    public int option_operagx_scale
    {
        get => (Resource as GMOperaGXOptions)!.option_operagx_scale;
        set => (Resource as GMOperaGXOptions)!.option_operagx_scale = value;
    }
    /// <summary>
    /// The first parameter, "operagx", precedes the list of size strings. The setter stores
    /// whatever string it gets without checking it against that list.
    /// </summary>
    [
        Inspectable( "option_operagx_texture_page", "Inspector_Tooltip_option_operagx_texture_page" ),
        Prefs( "game.OperaGX.Graphics.Options.texture_page", description = "Texture Page Size", localised_description = "ggs_texturepage_size", GadgetType = ePrefType.texture_page_gadget, parameters = new object[] { "operagx", "256x256", "512x512", "1024x1024", "2048x2048", "4096x4096", "8192x8192", "16384x16384" } )
    ]
    public string option_operagx_texture_page
    {
        get => (Resource as GMOperaGXOptions)!.option_operagx_texture_page;
        set => (Resource as GMOperaGXOptions)!.option_operagx_texture_page = value;
    }
    /// <summary>
    /// An auto-property with no link to Resource, so nothing set here reaches the stored options.
    /// It backs a button gadget.
    /// </summary>
    [Inspectable( "sso_update_data_from_gxc", "Inspector_Tooltip_sso_update_data_from_gxc" )]
    [Prefs("game.OperaGX.Game.sso_update_data_from_gxc", description = "Game Name", localised_description = "sso_update_data_from_gxc",GadgetType = ePrefType.button)]
    public string sso_update_data_from_gxc { get; set; }
    [
        Inspectable( "option_operagx_game_name", "Inspector_Tooltip_option_operagx_game_name"),
        Prefs( "game.OperaGX.Game.Product Information.game_name", description = "Game Name", localised_description = "ggs_game_name", GadgetType = ePrefType.text_string)
    ]
    public string option_operagx_game_name
    {
        // The setter expands macros before storing and the getter expands the stored text again. A
        // value read back is therefore the expansion, not what was typed, and a null assignment
        // throws on value.ToString().
        get => MacroExpansion.Expand( (Resource as GMOperaGXOptions)!.option_operagx_game_name );
        set => ( Resource as GMOperaGXOptions )!.option_operagx_game_name = MacroExpansion.Expand(value.ToString());
    }
    /// <summary>
    /// A label gadget backed only by an auto-property, so it holds no resource data. It reuses the
    /// game name tooltip key.
    /// </summary>
    [
        Inspectable( "option_operagx_valid_characters_tip", "Inspector_Tooltip_option_operagx_game_name"),
        Prefs( "game.OperaGX.Game.Product Information.valid_characters_tip", description = "Game Name", localised_description = "ggs_valid_characters_tip", GadgetType = ePrefType.label)
    ]
    public string valid_characters_tip { get; set; }
    /// <summary>
    /// Each get builds a new BuildVersion from the stored string, so edits must be assigned back to
    /// be saved. The 4 passed here matches ChoiceCount = 4.
    /// </summary>
    [
        Inspectable( "option_operagx_version", "Inspector_Tooltip_option_operagx_version" ),
        Prefs( "game.OperaGX.Game.Product Information.version", description = "ggs_version", localised_description = "", GadgetType = ePrefType.text_string, ChoiceCount = 4 )
    ]
    public BuildVersion option_operagx_version
    {
        get => new BuildVersion( (Resource as GMOperaGXOptions)!.option_operagx_version, 4 );
        set => ( Resource as GMOperaGXOptions )!.option_operagx_version = value.ToString();
    }
    /// <summary>
    /// Unlike most of the game properties, the Inspectable here gives no tooltip key.
    /// </summary>
    [
        Inspectable( "option_operagx_nextversion"),
        Prefs( "game.OperaGX.Game.Product Information.nextversion", description = "ggs_version_new", localised_description = "", GadgetType = ePrefType.text_string, ChoiceCount = 4 )
    ]
    public BuildVersion option_operagx_next_version
    {
        get => new BuildVersion( (Resource as GMOperaGXOptions)!.option_operagx_next_version, 4 );
        set => ( Resource as GMOperaGXOptions )!.option_operagx_next_version = value.ToString();
    }
    /// <summary>
    /// Its key, game.OperaGX.Game.project_id, sits outside the Product Information group. The
    /// dropdown is given the OperaGxGamesInformationManager type as its parameter.
    /// </summary>
    [
        Inspectable( "option_operagx_project_id"),
        Prefs( "game.OperaGX.Game.project_id", description = "GXC GUID", localised_description = "ggs_gxc_guid",GadgetType = ePrefType.sso_id_name_dropdown_list, parameters = new object [] {typeof(OperaGxGamesInformationManager)})
    ]
    public string option_operagx_guid
    {
        get => (Resource as GMOperaGXOptions)!.option_operagx_guid;
        set => (Resource as GMOperaGXOptions)!.option_operagx_guid = value;
    }
    /// <summary>
    /// Holds no state. The getter always returns string.Empty and the private setter discards its
    /// value, so the podfile gadget it is attached to always reads an empty string.
    /// </summary>
    [
        Inspectable( "option_ios_podfile_lock", "Inspector_Tooltip_option_podfile"),
        Prefs( "game.OperaGX.Game.Product Information.podfile_lock", description = "Podfile.lock", localised_description = "", GadgetType = ePrefType.podfile , parameters = new object []{"ios"})
    ]
    public string option_sso_login 
    { get
        => string.Empty;
        private set
        {
            
        }
    }
    [
        Inspectable( "option_operagx_team_name", "Inspector_Tooltip_option_operagx_texture_page"),
        Prefs( "game.OperaGX.Game.Product Information.team_name", description = "Team name", localised_description = "ggs_team_name",GadgetType = ePrefType.text_string )
    ]
    public string option_operagx_team_name
    {
        get => (Resource as GMOperaGXOptions)!.option_operagx_team_name;
        set => (Resource as GMOperaGXOptions)!.option_operagx_team_name = value;
    }
    /// <summary>
    /// The dropdown is given OperaGxGameGroupsInformationManager as its source type. The chosen id
    /// is stored as given, with no check against team_name.
    /// </summary>
    [
        Inspectable( "option_operagx_team_id", "Inspector_Tooltip_option_operagx_texture_page"),
        Prefs( "game.OperaGX.Game.Product Information.team_id", description = "Team ID", localised_description = "ggs_gxc_group",GadgetType = ePrefType.sso_id_name_dropdown_list, parameters = new object [] {typeof(OperaGxGameGroupsInformationManager)})
    ]
    public string option_operagx_team_id
    {
        get => (Resource as GMOperaGXOptions)!.option_operagx_team_id;
        set => (Resource as GMOperaGXOptions)!.option_operagx_team_id = value;
    }
    /// <summary>
    /// Label text only. The auto-property is not saved to the resource.
    /// </summary>
    [
        Inspectable( "option_operagx_team_tip", "Inspector_Tooltip_option_operagx_team_tip"),
        Prefs( "game.OperaGX.Game.Product Information.team_tip", description = "Team ID tip",localised_description = "option_operagx_team_tip", GadgetType = ePrefType.label )
    ]
    public string option_operagx_team_tip { get; set; }
    /// <summary>
    /// The weblink gadget receives this property's own name as its parameter. All three URL
    /// properties follow this pattern.
    /// </summary>
    [
        Inspectable( "option_operagx_editUrl", "Inspector_Tooltip_option_operagx_texture_page"),
        Prefs( "game.OperaGX.Game.Product Information.editUrl", description = "Edit Url", localised_description = "operagx_view_on_web",GadgetType = ePrefType.weblink, parameters = new object []{"option_operagx_editUrl"} ),
    ]
    public string option_operagx_editUrl
    {
        get => (Resource as GMOperaGXOptions)!.option_operagx_editUrl;
        set => (Resource as GMOperaGXOptions)!.option_operagx_editUrl = value;
    } 
    [
        Inspectable( "option_operagx_internalShareUrl", "Inspector_Tooltip_option_operagx_texture_page"),
        Prefs( "game.OperaGX.Game.Product Information.internalShareUrl", description = "Internal Share Url", localised_description = "ggs_internal_share_url",GadgetType = ePrefType.weblink, parameters = new object []{"option_operagx_internalShareUrl"} ),
    ]
    public string option_operagx_internalShareUrl
    {
        get => (Resource as GMOperaGXOptions)!.option_operagx_internalShareUrl;
        set => (Resource as GMOperaGXOptions)!.option_operagx_internalShareUrl = value;
    } 
    [
        Inspectable( "option_operagx_publicShareUrl", "Inspector_Tooltip_option_operagx_texture_page"),
        Prefs( "game.OperaGX.Game.Product Information.publicShareUrl", description = "Public Share Url", localised_description = "ggs_public_share_url",GadgetType = ePrefType.weblink, parameters = new object []{"option_operagx_publicShareUrl"} ),
    ]
    public string option_operagx_publicShareUrl
    {
        get => (Resource as GMOperaGXOptions)!.option_operagx_publicShareUrl;
        set => (Resource as GMOperaGXOptions)!.option_operagx_publicShareUrl = value;
    }
    /// <summary>
    /// From here on the mod properties carry only Prefs attributes, with no Inspectable. This
    /// button property is an auto-property and is not stored on the resource.
    /// </summary>
    [Prefs("game.OperaGX.Mod.sso_update_data_from_gxc", description = "Game Name", localised_description = "sso_update_data_from_gxc",GadgetType = ePrefType.button)]
    public string mod_sso_update_data_from_gxc { get; set; }
    /// <summary>
    /// Applies the same expand-on-write and expand-on-read steps as the game name, but to the mod
    /// field.
    /// </summary>
    [ Prefs( "game.OperaGX.Mod.Product Information.game_name", description = "Game Name", localised_description = "ggs_mod_name", GadgetType = ePrefType.text_string)]
    public string option_operagx_mod_game_name
        {
        get => MacroExpansion.Expand( (Resource as GMOperaGXOptions)!.option_operagx_mod_game_name );
        set => ( Resource as GMOperaGXOptions )!.option_operagx_mod_game_name = MacroExpansion.Expand(value.ToString());
    }
    [
        Prefs( "game.OperaGX.Mod.Product Information.valid_characters_tip", description = "Game Name", localised_description = "ggs_valid_characters_tip", GadgetType = ePrefType.label)
    ]
    public string mod_valid_characters_tip { get; set; }

    /// <summary>
    /// Built with 3, matching ChoiceCount = 3. A new BuildVersion is made on each read, so edits
    /// must be assigned back.
    /// </summary>
    [Prefs( "game.OperaGX.Mod.Product Information.version", description = "ggs_version", localised_description = "", GadgetType = ePrefType.text_string, ChoiceCount = 3 )
    ]
    public BuildVersion option_operagx_mod_version
    {
        get => new BuildVersion( (Resource as GMOperaGXOptions)!.option_operagx_mod_version, 3 );
        set => ( Resource as GMOperaGXOptions )!.option_operagx_mod_version = value.ToString();
    }
    [
        Prefs( "game.OperaGX.Mod.Product Information.nextversion", description = "ggs_version_new", localised_description = "", GadgetType = ePrefType.text_string, ChoiceCount = 3 )
    ]
    public BuildVersion option_operagx_mod_next_version
    {
        get => new BuildVersion( (Resource as GMOperaGXOptions)!.option_operagx_mod_next_version, 3 );
        set => ( Resource as GMOperaGXOptions )!.option_operagx_mod_next_version = value.ToString();
    }
    /// <summary>
    /// The dropdown is given OperaGxModsInformationManager as its parameter. As on the game side,
    /// the key sits directly under the Mod prefix.
    /// </summary>
    [
        Prefs( "game.OperaGX.Mod.project_id", description = "GXC GUID", localised_description = "ggs_gxc_mod_guid",GadgetType = ePrefType.sso_id_name_dropdown_list, parameters = new object [] {typeof(OperaGxModsInformationManager)})
    ]
    public string option_operagx_mod_guid
    {
        get => (Resource as GMOperaGXOptions)!.option_operagx_mod_guid;
        set => (Resource as GMOperaGXOptions)!.option_operagx_mod_guid = value;
    }
    /// <summary>
    /// Like the game version, this always reads as string.Empty and ignores anything set through
    /// its private setter.
    /// </summary>
    [
        Prefs( "game.OperaGX.Mod.Product Information.podfile_lock", description = "Podfile.lock", localised_description = "", GadgetType = ePrefType.podfile , parameters = new object []{"ios"})
    ]
    public string option_mod_sso_login 
    { get
        => string.Empty;
        private set
        {
            
        }
    }
    [
        Prefs( "game.OperaGX.Mod.Product Information.team_name", description = "Team name", localised_description = "ggs_team_name",GadgetType = ePrefType.text_string )
    ]
    public string option_operagx_mod_team_name
    {
        get => (Resource as GMOperaGXOptions)!.option_operagx_mod_team_name;
        set => (Resource as GMOperaGXOptions)!.option_operagx_mod_team_name = value;
    }
    /// <summary>
    /// The dropdown is given OperaGxModGroupsInformationManager as its source type.
    /// </summary>
    [
        Prefs( "game.OperaGX.Mod.Product Information.team_id", description = "Team ID", localised_description = "ggs_gxc_mod_group",GadgetType = ePrefType.sso_id_name_dropdown_list, parameters = new object [] {typeof(OperaGxModGroupsInformationManager)})
    ]
    public string option_operagx_mod_team_id
    {
        get => (Resource as GMOperaGXOptions)!.option_operagx_mod_team_id;
        set => (Resource as GMOperaGXOptions)!.option_operagx_mod_team_id = value;
    }
    /// <summary>
    /// An auto-property behind a label gadget; nothing here reaches the resource.
    /// </summary>
    [
        Prefs( "game.OperaGX.Mod.Product Information.team_tip", description = "Team ID tip",localised_description = "option_operagx_mod_team_tip", GadgetType = ePrefType.label )
    ]
    public string option_operagx_mod_team_tip { get; set; }
    /// <summary>
    /// Receives its own property name as the weblink parameter, like the game URL properties.
    /// </summary>
    [
        Prefs( "game.OperaGX.Mod.Product Information.editUrl", description = "Edit Url", localised_description = "operagx_view_on_web_mod",GadgetType = ePrefType.weblink, parameters = new object []{"option_operagx_mod_editUrl"} ),
    ]
    public string option_operagx_mod_editUrl
    {
        get => (Resource as GMOperaGXOptions)!.option_operagx_mod_editUrl;
        set => (Resource as GMOperaGXOptions)!.option_operagx_mod_editUrl = value;
    } 
    [
        Prefs( "game.OperaGX.Mod.Product Information.internalShareUrl", description = "Internal Share Url", localised_description = "ggs_internal_share_url",GadgetType = ePrefType.weblink, parameters = new object []{"option_operagx_mod_internalShareUrl"} ),
    ]
    public string option_operagx_mod_internalShareUrl
    {
        get => (Resource as GMOperaGXOptions)!.option_operagx_mod_internalShareUrl;
        set => (Resource as GMOperaGXOptions)!.option_operagx_mod_internalShareUrl = value;
    } 
    [
        Prefs( "game.OperaGX.Mod.Product Information.publicShareUrl", description = "Public Share Url", localised_description = "ggs_public_share_url",GadgetType = ePrefType.weblink, parameters = new object []{"option_operagx_mod_publicShareUrl"} ),
    ]
    public string option_operagx_mod_publicShareUrl
    {
        get => (Resource as GMOperaGXOptions)!.option_operagx_mod_publicShareUrl;
        set => (Resource as GMOperaGXOptions)!.option_operagx_mod_publicShareUrl = value;
    }
    
    /// <summary>
    /// Set only in the constructor, and both accessors share the adapter's resource. A write
    /// through GameOptions.team_id is therefore read back by option_operagx_team_id.
    /// </summary>
    public IGXOptionAccessor GameOptions { get; private set; }
    public IGXOptionAccessor ModOptions { get; private set; }
    
    /// <summary>
    /// Each accessor receives _res as GMOperaGXOptions. If _res is another type, no error occurs
    /// here, but every accessor member call later throws NullReferenceException.
    /// </summary>
    public GMOperaGXOptionsAdapter( ResourceBase _res )
        : base( _res )
    {
        GameOptions = new GXGameOptionAccessor(_res as GMOperaGXOptions);
        ModOptions = new GXModOptionAccessor(_res as GMOperaGXOptions);
    }
}
