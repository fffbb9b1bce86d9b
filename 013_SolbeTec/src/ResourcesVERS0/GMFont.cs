/*
 * Holds a font resource's settings, its generated glyph, kerning and range data, and the files
 * that belong to it. Each property reads through GetValue and writes through a change-raising
 * setter; the style name also drives bold and italic, and the signed distance field settings mark
 * the bitmap for regeneration. Files live in the fonts directory under the font's name: the
 * resource file, a <name>.png texture and, when includeTTF is set, the file named by TTFName.
 * Rename moves the texture along with the name. After load or import the font is tied to a texture
 * group of its own project, falling back to the first one.
 */
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using GMSCLibrary23;
using Newtonsoft.Json;
using SolbeTec.Resources.FastSerialisation;
using SolbeTec.MVCFormat;

namespace SolbeTec.Resources
{
	/// <summary>
	/// Defines a Font resource
	/// </summary>
	[DataContract]
	public class GMFont : ResourceBase
	{
		private string mFontName = "";
		private string mStyleName = "Regular";
		private eFontHinting mHinting;
		private eAntiAliasMode mAntiAlias = eAntiAliasMode.Normal;
		private eGlyphOperations mGlyphOperations;
		private eFontInterpreter mInterpreter;
		private eFixedPointRounding mPointRounding;
		private eApplyKerning mApplyKerning;

		private float mSize;
		private bool mBold;
		private bool mItalic;
		private int mCharset;
		private int mFirst;
		private int mLast;
		private string mSampleText = "abcdef ABCDEF\n0123456789 .,<>\"'&!?\nthe quick brown fox jumps over the lazy dog\nTHE QUICK BROWN FOX JUMPS OVER THE LAZY DOG\nDefault character: ▯ (9647)";
		private bool mIncludeTTF;
		private string mTTFName = "";
		private GMTextureGroup mTextureGroup;
		private int mAscenderOffset;
		private int mAscender;
		private int mLineHeight;
		private bool mUsesSDF;
		private int mSDFSpread = 8; // default to 8
		
		[DataMember]
		[Inspector.Inspectable("fonteditor_options_hintingalg", "fonteditor_options_hintingalg_tooltip",
			Category = "Inspector_Category_FontOptions", Order = 400,
			AutoExpand = false)]
		public eFontHinting hinting
		{
			get => GetValue(mHinting);
			set => SetValueAndThrowChange(value, ref mHinting);
		}

		[DataMember]
		[Inspector.Inspectable("fonteditor_options_glyphop", "fonteditor_options_glyphop_tooltip",
			Category = "Inspector_Category_FontOptions", Order = 410)]
		public eGlyphOperations glyphOperations
		{
			get => GetValue(mGlyphOperations);
			set => SetValueAndThrowChange(value, ref mGlyphOperations);
		}

		[DataMember]
		[Inspector.Inspectable("fonteditor_options_intepreter", "fonteditor_options_intepreter_tooltip",
			Category = "Inspector_Category_FontOptions", Order = 420)]
		public eFontInterpreter interpreter
		{
			get => GetValue(mInterpreter);
			set => SetValueAndThrowChange(value, ref mInterpreter);
		}

		[DataMember]
		[Inspector.Inspectable("fonteditor_options_conversion", "fonteditor_options_conversion_tooltip",
			Category = "Inspector_Category_FontOptions", Order = 430)]
		public eFixedPointRounding pointRounding
		{
			get => GetValue(mPointRounding);
			set => SetValueAndThrowChange(value, ref mPointRounding);
		}

		[DataMember]
		[Inspector.Inspectable("fonteditor_options_apply_kerning", "fonteditor_options_apply_kerning_tooltip",
			Category = "Inspector_Category_FontOptions", Order = 440)]
		public eApplyKerning applyKerning
		{
			get => GetValue(mApplyKerning);
			set => SetValueAndThrowChange(value, ref mApplyKerning);
		}

		[DataMember]
		[Inspector.Inspectable("fonteditor_font", null,
			Category = "Inspector_Category_Properties", Order = 100, CustomLayout = "Inspector_FontName")]
		public string fontName
		{
			get => GetValue(mFontName);
			set => SetValueAndThrowChange(value, ref mFontName);
		}

		[DataMember]
		[Inspector.Inspectable("fonteditor_stylename", null,
			Category = "Inspector_Category_Presets", Order = 200, CustomLayout = "Inspector_FontStyle")]
		public string styleName
		{
			get => GetValue(mStyleName);
			set
			{
				// Bold and italic follow the new style only when the font is active and the style
				// actually changes, so values loaded from file are kept. Example: "Bold Italic"
				// lowercases to "bold italic" and sets both to true, while "Regular" or null sets
				// both to false.
				if ((ResourceState.Active == State) && (value != mStyleName))
				{
					italic = value != null && value.ToLower()
						 .Contains("italic");
					bold = value != null && value.ToLower()
						 .Contains("bold");
				}

				SetValueAndThrowChange(value, ref mStyleName);
			}
		}

		[DataMember]
		[Inspector.Inspectable("fonteditor_size", null,
			Category = "Inspector_Category_Presets", Order = 210)]
		public float size
		{
			get => GetValue(mSize);
			set => SetValueAndThrowChange(value, ref mSize);
		}

		[DataMember]
		[Inspector.InspectableIgnore]
		[UndoDisable]
		public bool bold
		{
			get => GetValue(mBold);
			set => SetValueAndThrowChange(value, ref mBold);
		}

		[DataMember]
		[Inspector.InspectableIgnore]
		[UndoDisable]
		public bool italic
		{
			get => GetValue(mItalic);
			set => SetValueAndThrowChange(value, ref mItalic);
		}

		[DataMember]
		[Inspector.InspectableIgnore]
		public int charset
		{
			get => GetValue(mCharset);
			set => SetValueAndThrowChange(value, ref mCharset);
		}

		[DataMember]
		[Inspector.Inspectable("fonteditor_render_mode", null,
			Category = "Inspector_Category_Presets", Order = 220)]
		public eAntiAliasMode AntiAlias
		{
			get => GetValue(mAntiAlias);
			set => SetValueAndThrowChange(value, ref mAntiAlias);
		}

		[DataMember]
		[Inspector.InspectableIgnore]
		public int first
		{
			get => GetValue(mFirst);
			set => SetValueAndThrowChange(value, ref mFirst);
		}

		[DataMember]
		[Inspector.InspectableIgnore]
		public int last
		{
			get => GetValue(mLast);
			set => SetValueAndThrowChange(value, ref mLast);
		}

		[DataMember]
		public string sampleText
		{
			get => GetValue(mSampleText);
			set => SetValueAndThrowChange(value, ref mSampleText);
		}

		[DataMember]
		[Inspector.Inspectable("fonteditor_includettf", "fonteditor_includettf_tooltip",
			Category = "Inspector_Category_Properties", Order = 120,
			CustomLayout = "Inspector_FontIncludeTTF")]
		public bool includeTTF
		{
			get => GetValue(mIncludeTTF);
			set => SetValueAndThrowChange(value, ref mIncludeTTF);
		}

		[DataMember]
		public string TTFName
		{
			get => GetValue(mTTFName);
			set => SetValueAndThrowChange(value, ref mTTFName);
		}

		[DataMember]
		[Inspector.Inspectable("SpriteEditor_TextureGroup", null,
			Category = "Inspector_Category_Properties", Order = 110,
			CustomLayout = "Inspector_TexGroupGadget")]
		[JsonConverter(typeof(ResourceLinkConverter))]
		[GMSCSymbolicLink(typeof(TextureGroupsSymbolicLink))]
		public GMTextureGroup textureGroupId
		{
			get => GetConfigValue(mTextureGroup);
			set => SetConfigValueAndThrowChange(value, ref mTextureGroup, false);
		}

		[DataMember]
		[Inspector.InspectableIgnore]
		public int ascenderOffset
		{
			get => GetValue(mAscenderOffset);
			set => SetValueAndThrowChange(value, ref mAscenderOffset);
		}

		[DataMember]
		[Inspector.InspectableIgnore]
		public int ascender
		{
			get => GetValue(mAscender);
			set => SetValueAndThrowChange(value, ref mAscender);
		}

		[DataMember]
		[Inspector.InspectableIgnore]
		public int lineHeight
		{
			get => GetValue(mLineHeight);
			set => SetValueAndThrowChange(value, ref mLineHeight);
		}

		[DataMember]
		[Inspector.Inspectable("fonteditor_enablesdf", "fonteditor_enablesdf_tooltip",
			Category = "Inspector_Category_Properties", Order = 140)]
		[UndoDisable]
		public bool usesSDF
		{
			get => GetValue(mUsesSDF);
			set
			{
				// regenerateBitmap is raised before the new value is stored and only on a real
				// change; this setter never clears it.
				if (value != mUsesSDF)
				{
					regenerateBitmap = true;
				}

				SetValueAndThrowChange(value, ref mUsesSDF);
			}
		}

		[DataMember]
		[Inspector.Inspectable("fonteditor_sdfspread", "fonteditor_sdfspread_tooltip",
			Category = "Inspector_Category_Properties", Order = 160)]
		[UndoDisable]
		public int sdfSpread
		{
			get => GetValue(mSDFSpread);
			set
			{
				// The value is clamped to 2..32 before the comparison, so 1 is stored as 2, 40 as
				// 32, and 8 is kept. An out-of-range value that clamps to the current spread does
				// not request regeneration.
				int newSpread = value;
				if (newSpread < 2)
				{
					newSpread = 2;
				}
				else if (newSpread > 32)
				{
					newSpread = 32;
				}

				if (newSpread != mSDFSpread)
				{
					regenerateBitmap = true;
				}

				SetValueAndThrowChange(newSpread, ref mSDFSpread);
			}
		}

		/// <summary>
		/// Glyph data keyed by int. This dictionary, the kerning list and the range list all get
		/// this font as their Owner in SetIChangeableOwners.
		/// </summary>
		private ResourceDictionary<int, Glyph> mGlyphs = new ResourceDictionary<int, Glyph>();

		[DataMember]
		[UndoDisable]
		public ResourceDictionary<int, Glyph> glyphs
		{
			get => GetValue(mGlyphs);
			set => SetValueAndAlwaysThrowChange(value, ref mGlyphs);
		}

		private ResourceList<KerningPair> mKerningPairs = new ResourceList<KerningPair>();

		[DataMember]
		[Inspector.InspectableIgnore]
		[UndoDisable]
		public ResourceList<KerningPair> kerningPairs
		{
			get => GetValue(mKerningPairs);
			set => SetValueAndAlwaysThrowChange(value, ref mKerningPairs);
		}
		
		private ResourceList<FontRange> mRanges = new ResourceList<FontRange>();

		[DataMember]
		[Inspector.Inspectable("", null,
			Category = "Inspector_Category_Glyphs", Order = 300,
			CustomLayout = "Inspector_FontGlyphRange",
			AutoExpand = false,
			AllowCoalesce = false)]
		public ResourceList<FontRange> ranges
		{
			get => GetValue(mRanges);
			set => SetValueAndAlwaysThrowChange(value, ref mRanges);
		}
		
		
		/// <summary>
		/// Set to true by the usesSDF and sdfSpread setters on a real change; its backing field is
		/// declared further down.
		/// </summary>
		[DataMember]
		[Inspector.InspectableIgnore]
		[UndoDisable]
		public bool regenerateBitmap
		{
			get => GetValue(mRegenerateBitmap);
			set => SetValueAndThrowChange(value, ref mRegenerateBitmap);
		}

		[DataMember]
		[Inspector.InspectableIgnore]
		[UndoDisable]
		public bool canGenerateBitmap
		{
			get => GetValue(mCanGenerateBitmap);
			set => SetValueAndThrowChange(value, ref mCanGenerateBitmap);
		}

		[DataMember]
		[Inspector.InspectableIgnore]
		[UndoDisable]
		public bool maintainGms1Font
		{
			get => GetValue(mMaintainGms1Font);
			set => SetValueAndThrowChange(value, ref mMaintainGms1Font);
		}

		public bool isImporting = false;

		public override string GetDirectory(string _name = null)
		{
			// Example: the name "fnt_a" gives the fonts directory joined with fnt_a, and an
			// explicit _name wins over the current name.
			return FileIO.PathCombine(@"fonts", _name ?? name ?? string.Empty);
		}

		public string GetFontTexturePath(string _name = null)
		{
			// Returns only a file name, for example "fnt_a.png" for "fnt_a"; callers join it with
			// GetDirectory.
			return (_name ?? name) + ".png";
		}

		/// <summary>The font's texture file in the project (its folder in the project's folder).</summary>
		public string GetFullFontTexturePath()
		{
			// Joins the expanded project directory macro with the font's directory and texture
			// name, giving <project>/fonts/fnt_a/fnt_a.png for "fnt_a".
			return FileIO.PathCombine(SolbeTec.Core.Utils.MacroExpansion.Expand("${project_dir}"), GetDirectory(), GetFontTexturePath());
		}

		public override List<string> GetAllFilePaths()
		{
			// The resource's own path and its texture are always listed, and the TTF file is added
			// only when includeTTF is set.
			var fs = new List<string>
			{
				path,
				FileIO.PathCombine(GetDirectory(), GetFontTexturePath())
			};

			if (includeTTF)
			{
				fs.Add(FileIO.PathCombine(GetDirectory(), TTFName));
			}

			return fs;
		}

		#region Renaming and Movement

		protected override bool Rename(string _newName)
		{
			// An inactive font or a read-only project returns true at once, without calling
			// base.Rename or renaming any file.
			if (!IsActive || (project?.isReadOnly == true))
			{
				return true;
			}

			string oleName = name;

			FileIO.FolderName(ProjectInfo.GetProjectPath(project));

			// The texture is renamed only after base.Rename succeeds, using the name captured
			// beforehand. Renaming fnt_a to fnt_b moves fnt_a.png to fnt_b.png, and a failed file
			// rename returns false.
			if (base.Rename(_newName))
			{
				string oldFont = GetFontTexturePath(oleName);
				string newFont = GetFontTexturePath(_newName);
				if (!RenameResourceFile(_newName, oldFont, newFont))
				{
					return false;
				}

				return true;
			}

			return false;
		}
		#endregion

		public override void PostDeserialise(GMProject _project)
		{
			// textureGroupId can be null if the texture group being deserialised is "BuiltIn"
			// Create a new texture group reference if we have a project reference and the file is missing
			// we could get errors copying in 2.3 runtime resources to the Bak folder otherwise.
			if (textureGroupId == null)
			{
				// A null group is replaced by the project's first texture group and the font is
				// marked dirty. A group from another project is replaced the same way without the
				// message, and either result is still null if the project has no groups.
				MessageIO.ShowInfo("TextureGroup missing for Font - " + name + " - resetting to Default Texture Group");
				textureGroupId = _project.TextureGroups.FirstOrDefault();
				SetDirty();
			}
			else if (textureGroupId.project != _project)
			{
				textureGroupId = _project.TextureGroups.FirstOrDefault();
				SetDirty();
			}

			if (textureGroupId != null)
			{
				// The chosen group records this font as a reference.
				textureGroupId.AddReference(this);
			}

			// base.PostDeserialise runs only after the texture group is settled.
			// mCanGenerateBitmap is then set on the field directly, bypassing the change-raising
			// setter.
			base.PostDeserialise(_project);
			mCanGenerateBitmap = true;
		}

		public override void PostImport(GMProject _project)
		{
			base.PostImport(_project);

			// Unlike PostDeserialise, base runs first here. A null group also fails this test
			// because its project reads as null, so both cases reset to the first group, which
			// then records the font.
			if (textureGroupId?.project != _project)
			{
				textureGroupId = _project.TextureGroups.FirstOrDefault();

				textureGroupId?.AddReference(this);
				SetDirty();
			}
		}

		private bool mRegenerateBitmap;
		/// <summary>
		/// Backing fields for the bitmap flags; canGenerateBitmap starts as true.
		/// </summary>
		private bool mCanGenerateBitmap = true;
		private bool mMaintainGms1Font;

		protected override void SetIChangeableOwners()
		{
			// Each collection that is not null gets this font as its Owner.
			if(glyphs != null)
				this.glyphs.Owner = this;
			if(kerningPairs != null)
				this.kerningPairs.Owner = this;
			if(ranges != null)
				this.ranges.Owner = this;
		}
	}
}
