/*
 * Holds editor defaults for rooms, sprites, the backdrop, nine-slice guides and the event and
 * script editors, plus const strings holding dotted key paths for some of these settings. Most
 * values are filled in by the constructor; the two project colours are set by property
 * initializers instead. The class keeps no logic of its own beyond storing these values.
 */
using System;
using SolbeTec.Core.Utils;

namespace SolbeTec.MVC
{
	public class ResourceManagerException : Exception
	{
		/// <summary>
		/// The text is prefixed before reaching Exception, so "bad path" becomes the message
		/// "Error: bad path".
		/// </summary>
		public ResourceManagerException (string _text) : base (string.Format ("Error: {0}", _text))
		{
		}
	}

	//
	// Holds all the settings for resources
	//
	public class ResourceSettings
	{
		/// <summary>
		/// Defaults to true in the constructor.
		/// </summary>
		public bool						Room_AddDefaultLayers { get; set; }
		/// <summary>
		/// Room size and colour defaults come from the constructor: 1366 by 768 on black.
		/// </summary>
		public Colour					Room_DefaultBackgroundColour { get; set; }
		public int						Room_DefaultWidth { get; set; }
		public int						Room_DefaultHeight { get; set; }
		/// <summary>
		/// Defaults to 100 in the constructor.
		/// </summary>
		public int						Room_DefaultLayerDepthStep { get; set; }
		/// <summary>
		/// Sprite defaults from the constructor are 64 by 64 pixels with an animation speed of 30.
		/// </summary>
		public int						Sprite_DefaultSpriteAnimSpeed { get; set; }
		public int						Sprite_DefaultWidth { get; set; }
		public int						Sprite_DefaultHeight { get; set; }

		/// <summary>
		/// Key paths for the room editor's confirmation dialogs; nothing in this class reads them.
		/// </summary>
		public const string				ItemFrozenConfirmation = "cloud.Room Editor.Confirm Dialogs.ItemFrozenConfirm";
		public const string				LayerFrozenConfirmation = "cloud.Room Editor.Confirm Dialogs.LayerFrozenConfirm";
		public const string				ItemOwnerLayerFrozenConfirmation = "cloud.Room Editor.Confirm Dialogs.ItemOwnerLayerFrozenConfirm";
		public const string				LayerAutoDepthConfirmation = "cloud.Room Editor.Confirm Dialogs.LayerAutoDepthConfirm";

		/// <summary>
		/// Set by initializers, which run before the constructor body; the constructor leaves both
		/// unchanged, so a new instance starts with white and black.
		/// </summary>
		public Colour					Project_DefaultDrawColour { get; set; } = Colour.White;
		public Colour					Project_DefaultWindowColour { get; set; } = Colour.Black;

		public const string				ProjectDefaultDrawColour = "cloud.General Settings.Resources.ProjectDefaultDrawColour";
		public const string				ProjectDefaultWindowColour = "cloud.General Settings.Resources.ProjectDefaultWindowColour";

		/// <summary>
		/// The constructor builds these from packed uint colour values, giving all four guides one
		/// shared value and the highlight a different one.
		/// </summary>
		public Colour					NinesliceLeftGuideColour { get; set; }
		public Colour					NinesliceRightGuideColour { get; set; }
		public Colour					NinesliceTopGuideColour { get; set; }
		public Colour					NinesliceBottomGuideColour { get; set; }
		public Colour					NinesliceHighlightColour { get; set; }

		/// <summary>
		/// One key exists per guide colour and for the highlight, plus a style key that has no
		/// matching property in this class.
		/// </summary>
		public const string				NinesliceGuideColourLeftPref = "cloud.Sprite Editor.Nineslice.LeftGuideColour";
		public const string				NinesliceGuideColourRightPref = "cloud.Sprite Editor.Nineslice.RightGuideColour";
		public const string				NinesliceGuideColourTopPref = "cloud.Sprite Editor.Nineslice.TopGuideColour";
		public const string				NinesliceGuideColourBottomPref = "cloud.Sprite Editor.Nineslice.BottomGuideColour";
		public const string				NinesliceHighlightColourPref = "cloud.Sprite Editor.Nineslice.HighlightColour";
		public const string				NinesliceHighlightStylePref = "cloud.Sprite Editor.Nineslice.HighlightStyle";

		/// <summary>
		/// The backdrop defaults to shown, at the same 1366 by 768 size as the default room.
		/// </summary>
		public bool						DefaultShowBackdrop { get; set; }
		public int						DefaultBackdropWidth { get; set; }
		public int						DefaultBackdropHeight { get; set; }

		/// <summary>
		/// Starts at 0.5f in the constructor.
		/// </summary>
		public float					InheritedEventAlpha
		{
			get;
			set;
		}
		
		public bool Event_ShowDefaultComment { get; set; }
		public string Event_DefaultComment { get; set; }

		/// <summary>
		/// Starts as "description" in the constructor.
		/// </summary>
		public string EventLabelFormat { get; set; }

		public bool Script_ShowDefaultComment { get; set; }
		public string Script_DefaultComment { get; set; }

		public const string GhostEventAlpha = "cloud.Object Editor.ghosteventalpha";
		/// <summary>
		/// Key paths here start with either "cloud." or "machine."; the property they relate to is
		/// given only by the name.
		/// </summary>
		public const string EventShowDefaultCommentPref = "machine.Object Editor.showdefaulthelp";
		public const string DefaultEventComment = "machine.Object Editor.defaultcomment";
		public const string EventLabelFormatPref = "cloud.Object Editor.eventlabelformat";

		public const string Script_ShowDefaultCommentPref = "machine.Script Editor.showdefaultcomment";
		public const string Script_DefaultCommentPref = "machine.Script Editor.defaultcomment";

		/// <summary>
		/// Assigns every default except the two project colours, which already have initializers.
		/// </summary>
		public ResourceSettings()
		{
			this.DefaultShowBackdrop = true;
			this.DefaultBackdropWidth = 1366;
			this.DefaultBackdropHeight = 768;

			this.Room_AddDefaultLayers = true;
			this.Room_DefaultBackgroundColour = Colour.Black;
			this.Room_DefaultWidth = 1366;
			this.Room_DefaultHeight = 768;
			this.Room_DefaultLayerDepthStep = 100;

			this.Sprite_DefaultWidth = 64;
			this.Sprite_DefaultHeight = 64;
			this.Sprite_DefaultSpriteAnimSpeed = 30;

			// All four guides take the same packed value.
			this.NinesliceLeftGuideColour = new Colour(4294902015);
			this.NinesliceRightGuideColour = new Colour(4294902015);
			this.NinesliceTopGuideColour = new Colour(4294902015);
			this.NinesliceBottomGuideColour = new Colour(4294902015);
			this.NinesliceHighlightColour = new Colour(1728023040);

			this.Event_ShowDefaultComment = true;
			this.Event_DefaultComment = "";
			this.EventLabelFormat = "description";

			this.InheritedEventAlpha = 0.5f;
			
			this.Script_ShowDefaultComment = true;
			this.Script_DefaultComment = System.String.Empty;
		}
	}
}
