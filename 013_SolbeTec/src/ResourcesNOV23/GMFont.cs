/*
 * Holds a font's settings: face, style, size, render and hinting options, glyph ranges and SDF
 * options. It also holds generated glyph metrics and kerning pairs, plus a texture group link.
 * Properties read and write through GetValue and SetValueAndThrowChange. Some setters have side
 * effects: a new style name resets bold and italic, and SDF changes flag regenerateBitmap. Its
 * files are the resource path, a PNG texture under "fonts/<name>" and, when included, a TTF file.
 * Rename moves the texture to match. Loading makes sure the texture group belongs to this project
 * and registers the font with it.
 */
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using GMSCLibrary23;
using SolbeTec.ResourcesNOV23.FastSerialisation;
using System.Runtime.Serialization;
using SolbeTec.Inspector23;

namespace SolbeTec.ResourcesNOV23
{
    [DataContract]
    public class GMFont : ResourceBase
    {
        /// <summary>
        /// A plain field with no accessor, so it raises no change notification and has no
        /// DataMember.
        /// </summary>
        public bool isImporting;

        #region Serialised data
        private string mFontName = "";
        private string mStyleName = "Regular";
        private eFontHinting mHinting;
        private eAntiAliasMode mAntiAlias = eAntiAliasMode.Normal;
        private eFontInterpreter mInterpreter;
        private eGlyphOperations mGlyphOperations;
        private eFixedPointRounding mPointRounding;
        private eApplyKerning mApplyKerning;
        private float mSize;
        private bool mBold;
        private bool mItalic;
        private int mCharset;
        private string mSampleText = "abcdef ABCDEF\n0123456789 .,<>\"'&!?\nthe quick brown fox jumps over the lazy dog\nTHE QUICK BROWN FOX JUMPS OVER THE LAZY DOG\nDefault character: ▯ (9647)";
        private int mFirst;
        private int mLast;
        private bool mIncludeTTF;
        private string mTTFName = "";
        private GMTextureGroup mTextureGroup;
        private int mAscenderOffset;
        private int mAscender;
        private int mLineHeight;
        private bool mUsesSDF;
        /// <summary>
        /// Default of 8 lies inside the 2..32 range that the sdfSpread setter enforces.
        /// </summary>
        private int mSDFSpread = 8;
        /// <summary>
        /// The collections are created up front, so a new font starts with empty, non-null
        /// collections. SetIChangeableOwners points them at this font.
        /// </summary>
        private ResourceDictionary<int, Glyph> mGlyphs = new ResourceDictionary<int, Glyph>();
        private ResourceList<KerningPair> mKerningPairs = new ResourceList<KerningPair>();
        private ResourceList<FontRange> mRanges = new ResourceList<FontRange>();
        #endregion

        #region Unserialised data
        private bool mRegenerateBitmap;
        /// <summary>
        /// Starts true and is forced back to true in PostDeserialise, whatever value was loaded.
        /// </summary>
        private bool mCanGenerateBitmap = true;
        private bool mMaintainGms1Font;
        #endregion

        #region Core data properties

        /// <summary>
        /// Font hinting
        /// </summary>
        [DataMember]
        [Inspectable("fonteditor_options_hintingalg", "fonteditor_options_hintingalg_tooltip", 69, Category = "Inspector_Category_FontOptions", Order = 400, AutoExpand = false)]
        public eFontHinting hinting
        {
            get { return GetValue(mHinting, "hinting"); }
            set { SetValueAndThrowChange(value, ref mHinting, "hinting"); }
        }

        /// <summary>
        /// Glyph Operations
        /// </summary>
        [DataMember]
        [Inspectable("fonteditor_options_glyphop", "fonteditor_options_glyphop_tooltip", 80, Category = "Inspector_Category_FontOptions", Order = 410)]
        public eGlyphOperations glyphOperations
        {
            get { return GetValue(mGlyphOperations, "glyphOperations"); }
            set { SetValueAndThrowChange(value, ref mGlyphOperations, "glyphOperations"); }
        }

        /// <summary>
        /// Font Interpreter flags
        /// </summary>
        [DataMember]
        [Inspectable("fonteditor_options_intepreter", "fonteditor_options_intepreter_tooltip", 91, Category = "Inspector_Category_FontOptions", Order = 420)]
        public eFontInterpreter interpreter
        {
            get { return GetValue(mInterpreter, "interpreter"); }
            set { SetValueAndThrowChange(value, ref mInterpreter, "interpreter"); }
        }

        /// <summary>
        /// Point rounding flags
        /// </summary>
        [DataMember]
        [Inspectable("fonteditor_options_conversion", "fonteditor_options_conversion_tooltip", 102, Category = "Inspector_Category_FontOptions", Order = 430)]
        public eFixedPointRounding pointRounding
        {
            get { return GetValue(mPointRounding, "pointRounding"); }
            set { SetValueAndThrowChange(value, ref mPointRounding, "pointRounding"); }
        }

        /// <summary>
        /// Kerning flags
        /// </summary>
        [DataMember]
        [Inspectable("fonteditor_options_apply_kerning", "fonteditor_options_apply_kerning_tooltip", 113, Category = "Inspector_Category_FontOptions", Order = 440)]
        public eApplyKerning applyKerning
        {
            get { return GetValue(mApplyKerning, "applyKerning"); }
            set { SetValueAndThrowChange(value, ref mApplyKerning, "applyKerning"); }
        }

        [DataMember]
        [Inspectable("fonteditor_font", null, 125, Category = "Inspector_Category_Properties", CustomLayout = "Inspector_FontName", Order = 100)]
        public string fontName
        {
            get { return GetValue(mFontName, "fontName"); }
            set { SetValueAndThrowChange(value, ref mFontName, "fontName"); }
        }

        [DataMember]
        [Inspectable("fonteditor_stylename", null, 136, Category = "Inspector_Category_Presets", CustomLayout = "Inspector_FontStyle", Order = 200)]
        public string styleName
        {
            get { return GetValue(mStyleName, "styleName"); }
            set
            {
                // check if bold or italic in style name
                if (State == ResourceState.Active && value != mStyleName)
                {
                    italic = value != null ? (value.ToLower().Contains("italic")) : false;
                    bold = value != null ? (value.ToLower().Contains("bold")) : false;
                }
                SetValueAndThrowChange(value, ref mStyleName, "styleName");
            }
        }

        [DataMember]
        [Inspectable("fonteditor_size", null, 154, Category = "Inspector_Category_Presets", Order = 210)]
        public float size
        {
            get { return GetValue(mSize, "size"); }
            set { SetValueAndThrowChange(value, ref mSize, "size"); }
        }

        [DataMember]
        [InspectableIgnore]
        [UndoDisable()]
        public bool bold
        {
            get { return GetValue(mBold, "bold"); }
            set { SetValueAndThrowChange(value, ref mBold, "bold"); }
        }

        [DataMember]
        [InspectableIgnore]
        [UndoDisable()]
        public bool italic
        {
            get { return GetValue(mItalic, "italic"); }
            set { SetValueAndThrowChange(value, ref mItalic, "italic"); }
        }

        [DataMember]
        [InspectableIgnore]
        public int charset
        {
            get { return GetValue(mCharset, "charset"); }
            set { SetValueAndThrowChange(value, ref mCharset, "charset"); }
        }

        [DataMember]
        [Inspectable("fonteditor_render_mode", null, 200, Category = "Inspector_Category_Presets", Order = 220)]
        public eAntiAliasMode AntiAlias
        {
            get { return GetValue(mAntiAlias, "AntiAlias"); }
            set { SetValueAndThrowChange(value, ref mAntiAlias, "AntiAlias"); }
        }

        [DataMember]
        [InspectableIgnore]
        public int first
        {
            get { return GetValue(mFirst, "first"); }
            set { SetValueAndThrowChange(value, ref mFirst, "first"); }
        }

        [DataMember]
        [InspectableIgnore]
        public int last
        {
            get { return GetValue(mLast, "last"); }
            set { SetValueAndThrowChange(value, ref mLast, "last"); }
        }

        [DataMember]
        public string sampleText
        {
            get { return GetValue(mSampleText, "sampleText"); }
            set { SetValueAndThrowChange(value, ref mSampleText, "sampleText"); }
        }

        [DataMember]
        [Inspectable("fonteditor_includettf", "fonteditor_includettf_tooltip", 243, CustomLayout = "Inspector_FontIncludeTTF", Category = "Inspector_Category_Properties", Order = 120)]
        public bool includeTTF
        {
            get { return GetValue(mIncludeTTF, "includeTTF"); }
            set { SetValueAndThrowChange(value, ref mIncludeTTF, "includeTTF"); }
        }


        [DataMember]
        public string TTFName
        {
            get { return GetValue(mTTFName, "TTFName"); }
            set { SetValueAndThrowChange(value, ref mTTFName, "TTFName"); }
        }


        [DataMember]
        [Inspectable("SpriteEditor_TextureGroup", null, 265, CustomLayout = "Inspector_TexGroupGadget", Category = "Inspector_Category_Properties", Order = 110)]
        [JsonConverter(typeof(ResourceLinkConverter))]
        [GMSCSymbolicLink(typeof(TextureGroupsSymbolicLink))]
        public GMTextureGroup textureGroupId
        {
            // Unlike most properties, the texture group goes through the config-value accessors.
            get { return GetConfigValue(mTextureGroup, "textureGroupId"); }
            set { SetConfigValueAndThrowChange(value, ref mTextureGroup, false, "textureGroupId"); }
        }

        [DataMember]
        [InspectableIgnore]
        public int ascenderOffset
        {
            get { return GetValue(mAscenderOffset, "ascenderOffset"); }
            set { SetValueAndThrowChange(value, ref mAscenderOffset, "ascenderOffset"); }
        }

        [DataMember]
        [InspectableIgnore]
        public int ascender
        {
            get { return GetValue(mAscender, "ascender"); }
            set { SetValueAndThrowChange(value, ref mAscender, "ascender"); }
        }

        [DataMember]
        [InspectableIgnore]
        public int lineHeight
        {
            get { return GetValue(mLineHeight, "lineHeight"); }
            set { SetValueAndThrowChange(value, ref mLineHeight, "lineHeight"); }
        }

        [DataMember]
        [Inspectable("fonteditor_enablesdf", "fonteditor_enablesdf_tooltip", 313, Category = "Inspector_Category_Properties", Order = 140)]
        [UndoDisable()]
        public bool usesSDF
        {
            get { return GetValue(mUsesSDF, "usesSDF"); }
            set
            {
                // The field is compared before it is assigned, so regenerateBitmap is flagged only
                // on an actual change.
                if (value != mUsesSDF)
                {
                    regenerateBitmap = true;
                }
                SetValueAndThrowChange(value, ref mUsesSDF, "usesSDF");
            }
        }

        [DataMember]
        [Inspectable("fonteditor_sdfspread", "fonteditor_sdfspread_tooltip", 332, Category = "Inspector_Category_Properties", Order = 160)]
        [UndoDisable()]
        public int sdfSpread
        {
            get { return GetValue(mSDFSpread, "sdfSpread"); }
            set
            {
                // Clamped to 2..32: 1 becomes 2 and 40 becomes 32. The regenerate check uses the
                // clamped value, so setting 40 when the spread is already 32 flags nothing.
                int newSpread = value;
                if (newSpread < 2) { newSpread = 2; }
                if (newSpread > 32) { newSpread = 32; }
                if (newSpread != mSDFSpread)
                {
                    regenerateBitmap = true;
                }
                SetValueAndThrowChange(newSpread, ref mSDFSpread, "sdfSpread");
            }
        }

        [DataMember]
        [UndoDisable()]
        public ResourceDictionary<int, Glyph> glyphs
        {
            get { return GetValue(mGlyphs, "glyphs"); }
            // The collection properties use the always-notify setter variant rather than the
            // comparing one.
            set { SetValueAndAlwaysThrowChange(value, ref mGlyphs, "glyphs"); }
        }

        [DataMember]
        [InspectableIgnore]
        [UndoDisable()]
        public ResourceList<KerningPair> kerningPairs
        {
            get { return GetValue(mKerningPairs, "kerningPairs"); }
            set { SetValueAndAlwaysThrowChange(value, ref mKerningPairs, "kerningPairs"); }
        }

        [Inspectable("", null, 383, CustomLayout = "Inspector_FontGlyphRange", Category = "Inspector_Category_Glyphs", AutoExpand = false, AllowCoalesce = false, Order = 300)]
        [DataMember]
        public ResourceList<FontRange> ranges
        {
            get { return GetValue(mRanges, "ranges"); }
            set
            {
                SetValueAndAlwaysThrowChange(value, ref mRanges, "ranges");
            }
        }

        [DataMember]
        [InspectableIgnore]
        [UndoDisable()]
        public bool regenerateBitmap
        {
            get { return GetValue(mRegenerateBitmap, "regenerateBitmap"); }
            set { SetValueAndThrowChange(value, ref mRegenerateBitmap, "regenerateBitmap"); }
        }

        [DataMember]
        [InspectableIgnore]
        [UndoDisable()]
        public bool canGenerateBitmap
        {
            get { return GetValue(mCanGenerateBitmap, "canGenerateBitmap"); }
            set { SetValueAndThrowChange(value, ref mCanGenerateBitmap, "canGenerateBitmap"); }
        }

        [DataMember]
        [InspectableIgnore]
        [UndoDisable()]
        public bool maintainGms1Font
        {
            get { return GetValue(mMaintainGms1Font, "maintainGms1Font"); }
            set { SetValueAndThrowChange(value, ref mMaintainGms1Font, "maintainGms1Font"); }
        }

        #endregion Core data properties

        public override string GetDirectory(string _name = null)
        {
            // Example: name "fnt_Main" gives "fonts/fnt_Main". A supplied _name takes precedence,
            // and a null name falls back to an empty segment.
            return FileIO.PathCombine("fonts", _name ?? name ?? string.Empty);
        }

        /// <summary>
        /// A bare file name such as "fnt_Main.png"; callers combine it with GetDirectory.
        /// </summary>
        public string GetFontTexturePath(string _name = null)
        {
            return (_name ?? name) + ".png";
        }

        /// <summary>
        /// Lists the resource path and the texture, plus the TTF file only while includeTTF is set.
        /// </summary>
        public override List<string> GetAllFilePaths()
        {
            List<string> filePaths = new List<string>
            {
                path,
                FileIO.PathCombine(GetDirectory(), GetFontTexturePath())
            };

            if (includeTTF)
            {
                filePaths.Add(FileIO.PathCombine(GetDirectory(), TTFName));
            }

            return filePaths;
        }

        /// <summary>
        /// Renames a font resource, then rename all the files associated with it.
        /// </summary>
        /// <param name="_newName"></param>
        /// <returns></returns>
        protected override bool Rename(string _newName)
        {
            // An active font in a read-only project reports success without renaming anything.
            if (IsActive && (project?.isReadOnly) == true)
            {
                return true;
            }
            // The old name is captured before base.Rename changes it, because the texture is moved
            // from the old file name to the new one. A failure in either step returns false.
            string oldName = name;

            if (base.Rename(_newName))
            {
                string oldTexturePath = GetFontTexturePath(oldName);
                string newTexturePath = GetFontTexturePath(_newName);
                if (!RenameResourceFile(_newName, oldTexturePath, newTexturePath))
                {
                    return false;
                }
                return true;
            }
            return false;
        }

        public override void PostDeserialise(GMProject _project)
        {
            // The texture group is settled before base.PostDeserialise. A missing group, or one
            // from another project, is replaced by the project's first group, which is null when
            // there are none. The font is then marked dirty so the change is saved.
            if (textureGroupId == null)
            {
                MessageIO.ShowInfo("TextureGroup missing for Font - " + name + " - resetting to Default Texture Group");
                textureGroupId = _project.TextureGroups.FirstOrDefault();
                SetDirty();
            }
            else if (textureGroupId.project != _project) // These can get out of sync with the restructure of the resource tree.
            {
                textureGroupId = _project.TextureGroups.FirstOrDefault();
                SetDirty();
            }

            if (textureGroupId != null)
            {
                // Registers the font as a user of its group, so the group's references include it.
                textureGroupId.AddReference(this);
            }

            base.PostDeserialise(_project);
            //*** Set starting values of runtime only members, keeping this to a minimum and try not to trigger IsDirty()
            mCanGenerateBitmap = true;
        }

        public override void PostImport(GMProject _project)
        {
            base.PostImport(_project);
            // A null group also takes this branch, since null?.project is null. Only a replaced
            // group is given a reference to this font here.
            if (textureGroupId?.project != _project) // These can get out of sync with the restructure of the resource tree.
            {
                textureGroupId = _project.TextureGroups.FirstOrDefault();
                textureGroupId?.AddReference(this);
                SetDirty();
            }
        }

        protected override void SetIChangeableOwners()
        {
            // Each collection is told that this font owns it. The null checks are there because
            // the setters accept null.
            if (glyphs != null) { glyphs.Owner = this; }
            if (kerningPairs != null) { kerningPairs.Owner = this; }
            if (ranges != null) { ranges.Owner = this; }
        }
    }
}
