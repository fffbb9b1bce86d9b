/*
 * Adapts a GMRedditOptions resource for the inspector and preferences system, and also offers the
 * game settings through the IRedditOptionAccessor interface. Graphics properties pass values
 * straight through to the resource, while the three Product Information strings run
 * MacroExpansion.Expand on both read and write. Each property, and the nested accessor, casts the
 * resource to GMRedditOptions with as. Any other resource type therefore leaves the accessor with
 * a null Options, and the first access then throws. The adapter properties and the accessor write
 * the same resource fields in the same way, so a change made through either one is seen by the
 * other.
 */
using System.Collections.Generic;
using SolbeTec.Core.Utils;
using SolbeTec.Core.Utils.Preferences;
using SolbeTec.Inspector;
using SolbeTec.Utils;
using System;


using System.IO;
using System.Runtime.Serialization.Json;

namespace SolbeTec.Resources
{
	/// <summary>
	/// A Class representing a GMRedditOptionsAdapter
	/// </summary>
	public class GMRedditOptionsAdapter : GMOptionsAdapter
	{
        /// <summary>
        /// This value equals the leading part of the game_name, devvit_project_id and
        /// devvit_project_path preference keys below.
        /// </summary>
        public const string GameNamespaceRoot = "game.Reddit.Game.";

        /// <summary>
        /// Graphics flags copy values straight through to the resource, with no macro expansion,
        /// unlike the Product Information strings.
        /// </summary>
        [Inspectable("option_reddit_display_cursor", "Inspector_Tooltip_option_reddit_display_cursor", 17, IsLocalised = false)]
		[Prefs("game.Reddit.Graphics.Options.display_cursor", int.MaxValue, "Display the cursor", "ggs_display_cursor", ePrefType.boolean)]
		public bool option_reddit_display_cursor { get { return (Resource as GMRedditOptions).option_reddit_display_cursor; } set { (Resource as GMRedditOptions).option_reddit_display_cursor = value; } }

        /// <summary>
        /// This is a pass-through like the other Graphics flags; the getter returns the resource
        /// field as it stands.
        /// </summary>
        [Inspectable("option_reddit_interpolate_pixels", "Inspector_Tooltip_option_reddit_interpolate_pixels", 28, IsLocalised = false)]
		[Prefs("game.Reddit.Graphics.Options.interpolate_pixels", int.MaxValue, "Interpolate colours between pixels", "ggs_interpolate_pixels", ePrefType.boolean)]
		public bool option_reddit_interpolate_pixels { get { return (Resource as GMRedditOptions).option_reddit_interpolate_pixels; } set { (Resource as GMRedditOptions).option_reddit_interpolate_pixels = value; } }

        [Inspectable("option_reddit_transparent_background", "Inspector_Tooltip_option_reddit_transparent_background", 39, IsLocalised = false)]
		[Prefs("game.Reddit.Graphics.Options.transparent_background", int.MaxValue, "Transparent background", "ggs_transparent_background", ePrefType.boolean)]
		public bool option_reddit_transparent_background { get { return (Resource as GMRedditOptions).option_reddit_transparent_background; } set { (Resource as GMRedditOptions).option_reddit_transparent_background = value; } }

        /// <summary>
        /// The scale is held as an int. Its Enum entry lists two labels, keep aspect ratio and full
        /// scale, and no range check is made here.
        /// </summary>
        [Inspectable("option_reddit_scale", "Inspector_Tooltip_option_reddit_scale", 49, IsLocalised = false)]
		[Prefs("game.Reddit.Graphics.Options.scale", int.MaxValue, "Scaling", "ggs_scaling", ePrefType.Enum, "ggs_graphics_scale_keepaspectratio", "ggs_graphics_scale_fullscale")]
		public int option_reddit_scale { get { return (Resource as GMRedditOptions).option_reddit_scale; } set { (Resource as GMRedditOptions).option_reddit_scale = value; } }

        /// <summary>
        /// The sizes run from 256x256, doubling at each step, to 16384x16384, seven choices in all.
        /// "reddit" is passed to the gadget ahead of them, and the stored string is not checked
        /// against the list.
        /// </summary>
        [Inspectable("option_reddit_texture_page", "Inspector_Tooltip_option_reddit_texture_page", 60, IsLocalised = false)]
		[Prefs("game.Reddit.Graphics.Options.texture_page", int.MaxValue, "Texture Page Size", "ggs_texturepage_size", ePrefType.texture_page_gadget, "reddit", "256x256", "512x512", "1024x1024", "2048x2048", "4096x4096", "8192x8192", "16384x16384")]
		public string option_reddit_texture_page { get { return (Resource as GMRedditOptions).option_reddit_texture_page; } set { (Resource as GMRedditOptions).option_reddit_texture_page = value; } }

        /// <summary>
        /// Macros are expanded on write and again on read, so the resource stores the expanded text
        /// and any macro tokens typed in are not kept. The setter calls ToString on value, so
        /// assigning null throws NullReferenceException.
        /// </summary>
        [Inspectable("option_reddit_game_name", "Inspector_Tooltip_option_reddit_game_name", 72, IsLocalised = false)]
		[Prefs("game.Reddit.Game.Product Information.game_name", int.MaxValue, "Game Name", "ggs_game_name", ePrefType.text_string)]
		public string option_reddit_game_name { get { return MacroExpansion.Expand((Resource as GMRedditOptions).option_reddit_game_name); } set { (Resource as GMRedditOptions).option_reddit_game_name = MacroExpansion.Expand(value.ToString()); } }

        /// <summary>
        /// This property follows the same rule as game_name: it expands on read and on write, and a
        /// null assignment throws before anything is stored.
        /// </summary>
        [Inspectable("option_reddit_devvit_project_id", "Inspector_Tooltip_option_reddit_devvit_project_id", 83, IsLocalised = false)]
		[Prefs("game.Reddit.Game.Product Information.devvit_project_id", int.MaxValue, "Devit Project Id", "reddit_devvit_project_id", ePrefType.text_string)]
		public string option_reddit_devvit_project_id { get { return MacroExpansion.Expand((Resource as GMRedditOptions).option_reddit_devvit_project_id); } set { (Resource as GMRedditOptions).option_reddit_devvit_project_id = MacroExpansion.Expand(value.ToString()); } }

        /// <summary>
        /// The extra "selectFolder" argument goes to the text_filename editor. The path is
        /// macro-expanded before it is saved and expanded again when read.
        /// </summary>
        [Inspectable("option_reddit_devvit_project_path", "Inspector_Tooltip_option_reddit_devvit_project_path", 94, IsLocalised = false)]
		[Prefs("game.Reddit.Game.Product Information.devvit_project_path", int.MaxValue, "Devit Project Path", "reddit_devvit_project_path", ePrefType.text_filename, "selectFolder")]
		public string option_reddit_devvit_project_path { get { return MacroExpansion.Expand((Resource as GMRedditOptions).option_reddit_devvit_project_path); } set { (Resource as GMRedditOptions).option_reddit_devvit_project_path = MacroExpansion.Expand(value.ToString()); } }

        /// <summary>Accessor to game options as IRedditOptionAccessor interface</summary>
        public IRedditOptionAccessor GameOptions { get; private set; }

        /// <summary>
        /// Constructor
        /// </summary>
        public GMRedditOptionsAdapter(ResourceBase _res) : base(_res)
        {
            //  Create accessor to game config options
            GameOptions = new REDDITGameOptionAccessor(_res as GMRedditOptions);
        }

        #region IRedditOptionAccessor accessor class

        /// <summary>
        /// Accessor for Reddit game options - maps GML known names to current runner specific names
        /// </summary>
        private class REDDITGameOptionAccessor : IRedditOptionAccessor
        {
            /// <summary>
            /// This field is set once by the constructor. It is null when the adapter's resource
            /// was not a GMRedditOptions, and then every member of this class throws.
            /// </summary>
            private GMRedditOptions Options;

            /// <summary>
            /// The constructor keeps a reference to the resource rather than a copy, so reads and
            /// writes reach the same object the adapter uses.
            /// </summary>
            public REDDITGameOptionAccessor(GMRedditOptions _gxOptions)
            {
                Options = _gxOptions;
            }

            /// <summary>
            /// Lets callers of the interface raise the resource's change notification without
            /// holding the resource itself.
            /// </summary>
            public void Throw_Change()
            {
                // Forwards the name "Throw_Change", a null second argument and true to the
                // resource's own Throw_Change.
                Options.Throw_Change("Throw_Change", null, true);
            }

            /// <summary>
            /// The expansion matches the adapter's option_reddit_game_name, so both paths store
            /// identical text for the same input.
            /// </summary>
            public string game_name { get { return MacroExpansion.Expand(Options.option_reddit_game_name); } set { Options.option_reddit_game_name = MacroExpansion.Expand(value.ToString()); } }
            /// <summary>
            /// This property mirrors option_reddit_devvit_project_id, including the
            /// NullReferenceException when null is assigned.
            /// </summary>
            public string devvit_project_id { get { return MacroExpansion.Expand(Options.option_reddit_devvit_project_id); } set { Options.option_reddit_devvit_project_id = MacroExpansion.Expand(value.ToString()); } }
            /// <summary>
            /// This property mirrors option_reddit_devvit_project_path, expanding the path on both
            /// read and write.
            /// </summary>
            public string devvit_project_path { get { return MacroExpansion.Expand(Options.option_reddit_devvit_project_path); } set { Options.option_reddit_devvit_project_path = MacroExpansion.Expand(value.ToString()); } }

        }
        #endregion
    }
}
