/*
 * Models a font resource: generator settings (typeface, style, size, anti-aliasing, hinting and
 * glyph options, SDF), the generated glyph table, kerning pairs, character ranges and a link to a
 * texture group. Properties read through GetValue and write through SetValueAndThrowChange or its
 * variants, so every change goes through the base class. Some setters act on others: changing the
 * style name of an active font sets bold and italic, and changing SDF use or spread sets
 * regenerateBitmap. The font keeps a .png texture and, optionally, a TTF file in its "fonts"
 * directory and renames the texture with itself. After loading or import, the texture group is
 * rebound to one from the current project.
 */
using GMSCLibrary23;
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using SolbeTec.Copying23;
using SolbeTec.Json23;
using SolbeTec.Resources;
using SolbeTec.ResourcesJUN23.FastSerialisation;
using SolbeTec.Serialisation;
using SolbeTec.Inspector23;
using SolbeTec.Resources.Skins;

namespace SolbeTec.ResourcesJUN23
{
    [DataContract]
    public class GMFont : ResourceBase
    {
        private string mFontName = "";
        private string mStyleName = "Regular";
        private eAntiAliasMode mAntiAlias = eAntiAliasMode.Normal;
        private string mSampleText = "abcdef ABCDEF\n0123456789 .,<>\"'&!?\nthe quick brown fox jumps over the lazy dog\nTHE QUICK BROWN FOX JUMPS OVER THE LAZY DOG\nDefault character: ▯ (9647)";
        private string mTTFName = "";
        /// <summary>
        /// Default spread; the sdfSpread setter keeps the value between 2 and 32.
        /// </summary>
        private int mSDFSpread = 8;
        private ResourceDictionary<int, Glyph> mGlyphs = new ResourceDictionary<int, Glyph>();
        private ResourceList<KerningPair> mKerningPairs = new ResourceList<KerningPair>();
        private ResourceList<FontRange> mRanges = new ResourceList<FontRange>();

        public bool isImporting;

        private eFontHinting mHinting;
        [DataMember]
        [Inspectable("fonteditor_options_hintingalg", "fonteditor_options_hintingalg_tooltip", 66, Category = "Inspector_Category_FontOptions", Order = 400, AutoExpand = false)]
        public eFontHinting hinting
        {
            get { return GetValue(mHinting); }
            set { SetValueAndThrowChange(value, ref mHinting); }
        }

        private eGlyphOperations mGlyphOperations;
        [DataMember]
        [Inspectable("fonteditor_options_glyphop", "fonteditor_options_glyphop_tooltip", 77, Category = "Inspector_Category_FontOptions", Order = 410)]
        public eGlyphOperations glyphOperations
        {
            get { return GetValue(mGlyphOperations); }
            set { SetValueAndThrowChange(value, ref mGlyphOperations); }
        }
        
        private eFontInterpreter mInterpreter;
        [DataMember]
        [Inspectable("fonteditor_options_intepreter", "fonteditor_options_intepreter_tooltip", 88, Category = "Inspector_Category_FontOptions", Order = 420)]
        public eFontInterpreter interpreter
        {
            get { return GetValue(mInterpreter); }
            set { SetValueAndThrowChange(value, ref mInterpreter); }
        }
        
        private eFixedPointRounding mPointRounding;
        [DataMember]
        [Inspectable("fonteditor_options_conversion", "fonteditor_options_conversion_tooltip", 99, Category = "Inspector_Category_FontOptions", Order = 430)]
        public eFixedPointRounding pointRounding
        {
            get { return GetValue(mPointRounding); }
            set { SetValueAndThrowChange(value, ref mPointRounding); }
        }

        private eApplyKerning mApplyKerning;
        [DataMember]
        [Inspectable("fonteditor_options_apply_kerning", "fonteditor_options_apply_kerning_tooltip", 110, Category = "Inspector_Category_FontOptions", Order = 440)]
        public eApplyKerning applyKerning
        {
            get { return GetValue(mApplyKerning); }
            set { SetValueAndThrowChange(value, ref mApplyKerning); }
        }
        
        [DataMember]
        [Inspectable("fonteditor_font", null, 122, Category = "Inspector_Category_Properties", CustomLayout = "Inspector_FontName", Order = 100)]
        public string fontName
        {
            get { return GetValue(mFontName); }
            set { SetValueAndThrowChange(value, ref mFontName); }
        }

        [DataMember]
        [Inspectable("fonteditor_stylename", null, 133, Category = "Inspector_Category_Presets", CustomLayout = "Inspector_FontStyle", Order = 200)]
        public string styleName
        {
            get { return GetValue(mStyleName); }
            set
            {
                // Applies only to an active font whose style actually changes, so loading does not
                // overwrite the stored bold and italic flags.
                if (State == ResourceState.Active && value != mStyleName)
                {
                    italic = value != null && value.ToLower().Contains("italic");
                    // A case-insensitive substring test: "Bold Italic" sets both flags, "Regular"
                    // clears both, and null clears both.
                    bold = value != null && value.ToLower().Contains("bold");
                }
                SetValueAndThrowChange(value, ref mStyleName);
            }
        }

        private float mSize;
        [DataMember]
        [Inspectable("fonteditor_size", null, 151, Category = "Inspector_Category_Presets", Order = 210)]
        public float size
        {
            get { return GetValue(mSize); }
            set { SetValueAndThrowChange(value, ref mSize); }
        }

        /// <summary>
        /// Hidden from the inspector and from undo, and set as a side effect of styleName.
        /// </summary>
        private bool mBold;
        [DataMember]
        [InspectableIgnore]
        [UndoDisable]
        public bool bold
        {
            get { return GetValue(mBold); }
            set { SetValueAndThrowChange(value, ref mBold); }
        }

        private bool mItalic;
        [DataMember]
        [InspectableIgnore]
        [UndoDisable]
        public bool italic
        {
            get { return GetValue(mItalic); }
            set { SetValueAndThrowChange(value, ref mItalic); }
        }

        private int mCharset;
        [DataMember]
        [InspectableIgnore]
        public int charset
        {
            get { return GetValue(mCharset); }
            set { SetValueAndThrowChange(value, ref mCharset); }
        }

        [DataMember]
        [Inspectable("fonteditor_render_mode", null, 197, Category = "Inspector_Category_Presets", Order = 220)]
        public eAntiAliasMode AntiAlias
        {
            get { return GetValue(mAntiAlias); }
            set { SetValueAndThrowChange(value, ref mAntiAlias); }
        }

        private int mFirst;
        [DataMember]
        [InspectableIgnore]
        public int first
        {
            get { return GetValue(mFirst); }
            set { SetValueAndThrowChange(value, ref mFirst); }
        }

        private int mLast;
        [DataMember]
        [InspectableIgnore]
        public int last
        {
            get { return GetValue(mLast); }
            set { SetValueAndThrowChange(value, ref mLast); }
        }

        [DataMember]
        public string sampleText
        {
            get { return GetValue(mSampleText); }
            set { SetValueAndThrowChange(value, ref mSampleText); }
        }
        
        private bool mIncludeTTF;
        [DataMember]
        [Inspectable("fonteditor_includettf", "fonteditor_includettf_tooltip", 240, CustomLayout = "Inspector_FontIncludeTTF", Category = "Inspector_Category_Properties", Order = 120)]
        public bool includeTTF
        {
            get { return GetValue(mIncludeTTF); }
            set { SetValueAndThrowChange(value, ref mIncludeTTF); }
        }

        [DataMember]
        public string TTFName
        {
            get { return GetValue(mTTFName); }
            set { SetValueAndThrowChange(value, ref mTTFName); }
        }

        private GMTextureGroup mTextureGroup;
        [DataMember]
        [Inspectable("SpriteEditor_TextureGroup", null, 262, CustomLayout = "Inspector_TexGroupGadget", Category = "Inspector_Category_Properties", Order = 110)]
        [JsonConverter(typeof(ResourceLinkConverter))]
        [GMSCSymbolicLink(typeof(TextureGroupsSymbolicLink))]
        public GMTextureGroup textureGroupId
        {
            // Unlike the other properties, the texture group uses the config-aware getter and
            // setter.
            get { return GetConfigValue(mTextureGroup); }
            set { SetConfigValueAndThrowChange(value, ref mTextureGroup, false); }
        }

        private int mAscenderOffset;
        [DataMember]
        [InspectableIgnore]
        public int ascenderOffset
        {
            get { return GetValue(mAscenderOffset); }
            set { SetValueAndThrowChange(value, ref mAscenderOffset); }
        }

        private int mAscender;
        [DataMember]
        [InspectableIgnore]
        public int ascender
        {
            get { return GetValue(mAscender); }
            set { SetValueAndThrowChange(value, ref mAscender); }
        }

        private int mLineHeight;
        [DataMember]
        [InspectableIgnore]
        public int lineHeight
        {
            get { return GetValue(mLineHeight); }
            set { SetValueAndThrowChange(value, ref mLineHeight); }
        }

        private bool mUsesSDF;
        [DataMember]
        [Inspectable("fonteditor_enablesdf", "fonteditor_enablesdf_tooltip", 310, Category = "Inspector_Category_Properties", Order = 140)]
        [UndoDisable]
        public bool usesSDF
        {
            get { return GetValue(mUsesSDF); }
            set
            {
                // The regeneration flag is raised only on a real change, before the new value is
                // stored.
                if (value != mUsesSDF)
                {
                    regenerateBitmap = true;
                }
                SetValueAndThrowChange(value, ref mUsesSDF);
            }
        }

        [DataMember]
        [Inspectable("fonteditor_sdfspread", "fonteditor_sdfspread_tooltip", 329, Category = "Inspector_Category_Properties", Order = 160)]
        [UndoDisable]
        public int sdfSpread
        {
            get { return GetValue(mSDFSpread); }
            set
            {
                // Clamps to 2..32: 1 becomes 2, 40 becomes 32, and 8 is kept. The comparison below
                // uses the clamped value, so setting 40 when the spread is already 32 does not
                // trigger regeneration.
                int _value = value;
                if (_value < 2)
                {
                    _value = 2;
                }
                else if (_value > 32)
                {
                    _value = 32;
                }
                if (_value != mSDFSpread)
                {
                    regenerateBitmap = true;
                }
                SetValueAndThrowChange(_value, ref mSDFSpread);
            }
        }

        [DataMember]
        [UndoDisable]
        public ResourceDictionary<int, Glyph> glyphs
        {
            get { return GetValue(mGlyphs); }
            set { SetValueAndAlwaysThrowChange(value, ref mGlyphs); }
        }

        [DataMember]
        [InspectableIgnore]
        [UndoDisable]
        public ResourceList<KerningPair> kerningPairs
        {
            get { return GetValue(mKerningPairs); }
            set { SetValueAndAlwaysThrowChange(value, ref mKerningPairs); }
        }

        [DataMember]
        [Inspectable("", null, 380, CustomLayout = "Inspector_FontGlyphRange", Category = "Inspector_Category_Glyphs", AutoExpand = false, AllowCoalesce = false, Order = 300)]
        public ResourceList<FontRange> ranges
        {
            get { return GetValue(mRanges); }
            set { SetValueAndAlwaysThrowChange(value, ref mRanges); }
        }

        private bool mRegenerateBitmap;
        [DataMember]
        [InspectableIgnore]
        [UndoDisable]
        public bool regenerateBitmap
        {
            // Raised by the usesSDF and sdfSpread setters when their values change.
            get { return GetValue(mRegenerateBitmap); }
            set { SetValueAndThrowChange(value, ref mRegenerateBitmap); }
        }

        /// <summary>
        /// Set straight to true on the field at the end of PostDeserialise, bypassing the setter.
        /// </summary>
        private bool mCanGenerateBitmap = true;
        [DataMember]
        [InspectableIgnore]
        [UndoDisable]
        public bool canGenerateBitmap
        {
            get { return GetValue(mCanGenerateBitmap); }
            set { SetValueAndThrowChange(value, ref mCanGenerateBitmap); }
        }

        private bool mMaintainGms1Font;
        [DataMember]
        [InspectableIgnore]
        [UndoDisable]
        public bool maintainGms1Font
        {
            get { return GetValue(mMaintainGms1Font); }
            set { SetValueAndThrowChange(value, ref mMaintainGms1Font); }
        }

        public override string GetDirectory(string _name = null)
        {
            // _name overrides the current name; if both are null an empty segment is combined.
            return FileIO.PathCombine("fonts", _name ?? name ?? string.Empty);
        }

        public string GetFontTexturePath(string _name = null)
        {
            // Returns only a file name, with no directory: "title" gives "title.png".
            return (_name ?? name) + ".png";
        }

        public override List<string> GetAllFilePaths()
        {
            // The resource file and the texture inside the font's directory are always listed; the
            // TTF file is added only when includeTTF is set.
            List<string> paths = new List<string>
            {
                path,
                FileIO.PathCombine(GetDirectory(), GetFontTexturePath())
            };
            if (includeTTF)
            {
                paths.Add(FileIO.PathCombine(GetDirectory(), TTFName));
            }
            return paths;
        }

        protected override bool Rename(string _newName)
        {
            // On a read-only project an active font reports success without renaming anything.
            if (IsActive && project?.isReadOnly == true)
            {
                return true;
            }
            // The old name is taken before base.Rename changes it, so the old texture file name
            // can still be built.
            var oldName = name;
            if (base.Rename(_newName))
            {
                string oldTexturePath = GetFontTexturePath(oldName);
                string newTexturePath = GetFontTexturePath(_newName);
                // The texture file is renamed only after the base rename succeeds, and the result
                // is false if that file rename fails.
                if (!RenameResourceFile(_newName, oldTexturePath, newTexturePath))
                    return false;
                return true;
            }
            return false;
        }

        public override void PostDeserialise(GMProject _project)
        {
            // A missing group is replaced, with an info message, by the project's first texture
            // group; a group from another project is replaced silently. In both cases the font is
            // marked dirty.
            if (textureGroupId == null)
            {
                MessageIO.ShowInfo("TextureGroup missing for Font - " + name + " - resetting to Default Texture Group");
                textureGroupId = _project.TextureGroups.FirstOrDefault();
                SetDirty();
            }
            else if (textureGroupId.project != _project)
            {
                textureGroupId = _project.TextureGroups.FirstOrDefault();
                SetDirty();
            }
            // With no texture groups in the project, FirstOrDefault gives null and no reference is
            // registered.
            if (textureGroupId != null)
            {
                // The font registers itself with its group before base.PostDeserialise runs.
                textureGroupId.AddReference(this);
            }
            base.PostDeserialise(_project);
            mCanGenerateBitmap = true;
        }

        public override void PostImport(GMProject _project)
        {
            base.PostImport(_project);
            // A null group also passes this test, because null?.project is null and differs from
            // _project.
            if (textureGroupId?.project != _project)
            {
                textureGroupId = _project.TextureGroups.FirstOrDefault();
                textureGroupId?.AddReference(this);
                SetDirty();
            }
        }

        /// <summary>
        /// Hands each collection this font as its Owner; a null collection is skipped.
        /// </summary>
        protected override void SetIChangeableOwners()
        {
            if (glyphs != null)
            {
                glyphs.Owner = this;
            }
            if (kerningPairs != null)
            {
                kerningPairs.Owner = this;
            }
            if (ranges != null)
            {
                ranges.Owner = this;
            }
        }
    }
}
