/*
 * Holds a font resource's settings for serialisation and the inspector. Each property is backed by
 * a private field: reads go through GetValue, and writes go through SetValueAndThrowChange. The
 * collections use the AlwaysThrowChange setter, and the texture group uses the Config pair. Files
 * are laid out as a "fonts/<name>" directory holding "<name>.png" and, when includeTTF is set, a
 * TTF file named by TTFName. Rename moves the texture file along with the resource.
 * PostDeserialise repairs the texture-group link before the base runs, and SetIChangeableOwners
 * points the three collections back at this font.
 */
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using SolbeTec.Inspector23LTS22;

namespace SolbeTec.ResourcesLTS22
{
    [System.Runtime.Serialization.DataContract]
    public class GMFont : ResourceBase
    {
        /// <summary>
        /// Plain field with no DataMember, so it is not written out with the rest of the font.
        /// </summary>
        public bool isImporting = false;

        private eFontHinting mHinting;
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
        private bool mIncludeTTF;
        private GMTextureGroup mTextureGroup;
        private int mAscenderOffset;
        private int mAscender;
        /// <summary>
        /// Glyphs keyed by int; starts empty rather than null, so callers get a collection until
        /// one is explicitly assigned.
        /// </summary>
        private ResourceDictionary<int, Glyph> mGlyphs = new ResourceDictionary<int, Glyph>();
        private ResourceList<KerningPair> mKerningPairs = new ResourceList<KerningPair>();

        #region Serialized data

        [System.Runtime.Serialization.DataMember]
        [Inspectable("fonteditor_options_hintingalg", "fonteditor_options_hintingalg_tooltip", Category = "Inspector_Category_FontOptions", Order = 400, AutoExpand = false)]
        public eFontHinting hinting
        {
            get { return GetValue(mHinting); }
            set { SetValueAndThrowChange(value, ref mHinting); }
        }

        [System.Runtime.Serialization.DataMember]
        [Inspectable("fonteditor_options_glyphop", "fonteditor_options_glyphop_tooltip", Category = "Inspector_Category_FontOptions", Order = 410)]
        public eGlyphOperations glyphOperations
        {
            get { return GetValue(mGlyphOperations); }
            set { SetValueAndThrowChange(value, ref mGlyphOperations); }
        }

        [System.Runtime.Serialization.DataMember]
        [Inspectable("fonteditor_options_intepreter", "fonteditor_options_intepreter_tooltip", Category = "Inspector_Category_FontOptions", Order = 420)]
        public eFontInterpreter interpreter
        {
            get { return GetValue(mInterpreter); }
            set { SetValueAndThrowChange(value, ref mInterpreter); }
        }

        [System.Runtime.Serialization.DataMember]
        [Inspectable("fonteditor_options_conversion", "fonteditor_options_conversion_tooltip", Category = "Inspector_Category_FontOptions", Order = 430)]
        public eFixedPointRounding pointRounding
        {
            get { return GetValue(mPointRounding); }
            set { SetValueAndThrowChange(value, ref mPointRounding); }
        }

        [System.Runtime.Serialization.DataMember]
        [Inspectable("fonteditor_options_apply_kerning", "fonteditor_options_apply_kerning_tooltip", Category = "Inspector_Category_FontOptions", Order = 440)]
        public eApplyKerning applyKerning
        {
            get { return GetValue(mApplyKerning); }
            set { SetValueAndThrowChange(value, ref mApplyKerning); }
        }


        private string mFontName = "";
        [System.Runtime.Serialization.DataMember]
        [Inspectable("fonteditor_font", null, Category = "Inspector_Category_Properties", CustomLayout = "Inspector_FontName", Order = 100)]
        public string fontName
        {
            get { return GetValue(mFontName); }
            set { SetValueAndThrowChange(value, ref mFontName); }
        }

        private string mStyleName = "Regular";
        [System.Runtime.Serialization.DataMember]
        [Inspectable("fonteditor_stylename", null, Category = "Inspector_Category_Presets", CustomLayout = "Inspector_FontStyle", Order = 200)]
        public string styleName
        {
            get { return GetValue(mStyleName); }
            set
            {
                // Bold and italic are derived from the style name only while the resource is
                // active and the name actually changes. During deserialisation the stored bold and
                // italic values are kept as read. The match is a case-insensitive substring check,
                // so "Bold Italic" sets both true, "Regular" clears both, and null clears both.
                // Going through the properties means each flag raises its own change.
                if (ResourceState.Active == State && value != mStyleName)
                {
                    italic = value != null && value.ToLower().Contains("italic");
                    bold = value != null && value.ToLower().Contains("bold");
                }

                SetValueAndThrowChange(value, ref mStyleName);
            }
        }

        [System.Runtime.Serialization.DataMember]
        [Inspectable("fonteditor_size", null, Category = "Inspector_Category_Presets", Order = 210)]
        public float size
        {
            get { return GetValue(mSize); }
            set { SetValueAndThrowChange(value, ref mSize); }
        }

        [System.Runtime.Serialization.DataMember]
        [InspectableIgnore]
        [UndoDisable]
        public bool bold
        {
            get { return GetValue(mBold); }
            set { SetValueAndThrowChange(value, ref mBold); }
        }

        [System.Runtime.Serialization.DataMember]
        [InspectableIgnore]
        [UndoDisable]
        public bool italic
        {
            get { return GetValue(mItalic); }
            set { SetValueAndThrowChange(value, ref mItalic); }
        }

        [System.Runtime.Serialization.DataMember]
        [InspectableIgnore]
        public int charset
        {
            get { return GetValue(mCharset); }
            set { SetValueAndThrowChange(value, ref mCharset); }
        }

        private eAntiAliasMode mAntiAlias = eAntiAliasMode.Normal;
        [System.Runtime.Serialization.DataMember]
        [Inspectable("fonteditor_render_mode", null, Category = "Inspector_Category_Presets", Order = 220)]
        public eAntiAliasMode AntiAlias
        {
            get { return GetValue(mAntiAlias); }
            set { SetValueAndThrowChange(value, ref mAntiAlias); }
        }

        [System.Runtime.Serialization.DataMember]
        [InspectableIgnore]
        public int first
        {
            get { return GetValue(mFirst); }
            set { SetValueAndThrowChange(value, ref mFirst); }
        }

        [System.Runtime.Serialization.DataMember]
        [InspectableIgnore]
        public int last
        {
            get { return GetValue(mLast); }
            set { SetValueAndThrowChange(value, ref mLast); }
        }

        /// <summary>
        /// Default preview text shown for a new font; it is serialised like any other property.
        /// </summary>
        private string mSampleText = "abcdef ABCDEF\n0123456789 .,<>\"\'&!?\nthe quick brown fox jumps over the lazy dog\nTHE QUICK BROWN FOX JUMPS OVER THE LAZY DOG\nDefault character: ▯ (9647)";
        [System.Runtime.Serialization.DataMember]
        public string sampleText
        {
            get { return GetValue(mSampleText); }
            set { SetValueAndThrowChange(value, ref mSampleText); }
        }

        private string mTTFName = "";

        [System.Runtime.Serialization.DataMember]
        [Inspectable("fonteditor_includettf", "fonteditor_includettf_tooltip", CustomLayout = "Inspector_FontIncludeTTF", Category = "Inspector_Category_Properties", Order = 120)]
        public bool includeTTF
        {
            get { return GetValue(mIncludeTTF); }
            set { SetValueAndThrowChange(value, ref mIncludeTTF); }
        }

        [System.Runtime.Serialization.DataMember]
        public string TTFName
        {
            get { return GetValue(mTTFName); }
            set { SetValueAndThrowChange(value, ref mTTFName); }
        }

        /// <summary>
        /// Stored as a link to the texture-group resource via ResourceLinkConverter rather than as
        /// an embedded object. PostDeserialise may replace it.
        /// </summary>
        [System.Runtime.Serialization.DataMember]
        [Inspectable("SpriteEditor_TextureGroup", null, CustomLayout = "Inspector_TexGroupGadget", Category = "Inspector_Category_Properties", Order = 110)]
        [Newtonsoft.Json.JsonConverter( typeof(ResourceLinkConverter))]
        public GMTextureGroup textureGroupId
        {
            get { return GetConfigValue(mTextureGroup); }
            set { SetConfigValueAndThrowChange(value, ref mTextureGroup); }
        }

        [System.Runtime.Serialization.DataMember]
        [InspectableIgnore]
        public int ascenderOffset
        {
            get { return GetValue(mAscenderOffset); }
            set { SetValueAndThrowChange(value, ref mAscenderOffset); }
        }

        [System.Runtime.Serialization.DataMember]
        [InspectableIgnore]
        public int ascender
        {
            get { return GetValue(mAscender); }
            set { SetValueAndThrowChange(value, ref mAscender); }
        }

        [System.Runtime.Serialization.DataMember]
        [UndoDisable]
        public ResourceDictionary<int, Glyph> glyphs
        {
            get { return GetValue(mGlyphs); }
            // Glyph, kerning and range collections all use the AlwaysThrowChange setter, unlike
            // the scalar properties.
            set { SetValueAndAlwaysThrowChange(value, ref mGlyphs); }
        }

        [System.Runtime.Serialization.DataMember]
        [InspectableIgnore]
        [UndoDisable]
        public ResourceList<KerningPair> kerningPairs
        {
            get { return GetValue(mKerningPairs); }
            set { SetValueAndAlwaysThrowChange(value, ref mKerningPairs); }
        }

        private ResourceList<FontRange> mRanges = new ResourceList<FontRange>();

        [Inspectable("", null, CustomLayout = "Inspector_FontGlyphRange", Category = "Inspector_Category_Glyphs", AutoExpand = false, AllowCoalesce = false, Order = 300)]
        [System.Runtime.Serialization.DataMember]
        public ResourceList<FontRange> ranges
        {
            get { return GetValue(mRanges); }
            set { SetValueAndAlwaysThrowChange(value, ref mRanges); }
        }

        private bool mRegenerateBitmap;

        [System.Runtime.Serialization.DataMember]
        [InspectableIgnore]
        [UndoDisable]
        public bool regenerateBitmap
        {
            get { return GetValue(mRegenerateBitmap); }
            set {SetValueAndThrowChange(value, ref mRegenerateBitmap); }
        }

        private bool mCanGenerateBitmap = true;
        [System.Runtime.Serialization.DataMember]
        [InspectableIgnore]
        [UndoDisable]
        public bool canGenerateBitmap
        {
            get { return GetValue(mCanGenerateBitmap); }
            set { SetValueAndThrowChange(value, ref mCanGenerateBitmap); }
        }

        
        private bool mMaintainGms1Font;
        [System.Runtime.Serialization.DataMember]
        [InspectableIgnore]
        [UndoDisable]
        public bool maintainGms1Font
        {
            get { return GetValue(mMaintainGms1Font); }
            set { SetValueAndThrowChange(value, ref mMaintainGms1Font); }
        }
        
        #endregion

        /// <summary>
        /// Builds the resource directory from "fonts" and the name. An explicit _name wins over the
        /// current name, and a null name gives an empty final segment instead of failing.
        /// </summary>
        public override string GetDirectory(string _name = null)
        {
            return FileIO.PathCombine(new string[] { "fonts", _name != null ? _name : name ?? string.Empty });
        }

        /// <summary>
        /// Returns a bare file name with no directory; callers combine it with GetDirectory. If
        /// both names are null, the result is just ".png".
        /// </summary>
        public string GetFontTexturePath(string _name = null)
        {
            string fname = (_name != null ? _name : name);
            return fname + ".png";
        }

        /// <summary>
        /// Paths are the resource path and the texture inside the font directory. The TTF entry is
        /// added only when includeTTF is true, also relative to GetDirectory.
        /// </summary>
        public override List<string> GetAllFilePaths()
        {
            List<string> list = new List<string>() { path, FileIO.PathCombine(new string[] { GetDirectory(), GetFontTexturePath() }) };
            if (includeTTF)
                list.Add(FileIO.PathCombine(new string[] { GetDirectory(), TTFName }));
            return list;
        }

        protected override bool Rename(string _newName)
        {
            // In a read-only project an active font reports success without renaming anything or
            // touching files.
            if (IsActive == true && project?.isReadOnly == true)
                return true;

            // The old name must be captured before base.Rename changes it, otherwise the old
            // texture path could not be built.
            string oldName = name;

            if (base.Rename(_newName))
            {
                string oldFontPath = GetFontTexturePath(oldName);
                string newFontPath = GetFontTexturePath(_newName);
                // The texture file is renamed only after the base rename succeeds. If
                // RenameResourceFile fails, false is returned even though the base rename has
                // already run.
                if (!RenameResourceFile(_newName, oldFontPath, newFontPath))
                    return false;

                return true;
            }

            return false;
        }

        public override void PostDeserialise(GMProject _project)
        {
            // A missing group falls back to the project's first texture group. A group owned by a
            // different project is swapped the same way, without a message. SetDirty marks the
            // font so the repaired link is saved.
            if (textureGroupId == null)
            {
                MessageIO.ShowInfo($"TextureGroup missing for Font - {name} - resetting to Default Texture Group");
                textureGroupId = _project.TextureGroups.FirstOrDefault();
                SetDirty();
            }
            else if (ReferenceEquals(textureGroupId.project, _project) == false)
            {
                textureGroupId = _project.TextureGroups.FirstOrDefault();
                SetDirty();
            }

            // FirstOrDefault yields null when the project has no texture groups, so the reference
            // is only registered when a group exists.
            if( textureGroupId != null )
                textureGroupId.AddReference(this);

            base.PostDeserialise(_project);

            // Written to the field directly, bypassing the setter, so any loaded false value is
            // overridden once loading finishes.
            mCanGenerateBitmap = true;
        }

        /// <summary>
        /// Hands ownership of each non-null collection to this font. A null collection is skipped.
        /// </summary>
        protected override void SetIChangeableOwners()
        {
            if (glyphs != null)
                glyphs.Owner = this;
            if (kerningPairs != null)
                kerningPairs.Owner = this;
            if (ranges != null)
                ranges.Owner = this;
        }

    }
}
