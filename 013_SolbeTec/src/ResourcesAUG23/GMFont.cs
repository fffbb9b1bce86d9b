/*
 * Describes a font resource as a set of change-tracked properties, each backed by a private field
 * that is read through GetValue and written through SetValueAndThrowChange or a variant of it. The
 * setters for the style name, the SDF flag and the SDF spread derive further values from what is
 * written: bold, italic and regenerateBitmap. On disk a font is a directory under "fonts" holding
 * its metadata file, a texture PNG named after the font and, when includeTTF is set, a TTF file.
 * Rename moves the texture along with the base rename. PostDeserialise and PostImport bind the
 * font to a texture group of the current project, falling back to the first one.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using GMSCLibrary23;
using Newtonsoft.Json;
using SolbeTec.Helpers;
using SolbeTec.Inspector23;
using SolbeTec.ResourcesAUG23.FastSerialisation;

namespace SolbeTec.ResourcesAUG23
{
    [DataContract]
    public class GMFont : ResourceBase
    {
        public bool isImporting = false;

        /// <summary>
        /// This and the four option properties after it start at enum value 0 and sit together in
        /// the inspector's font options category, ordered 400 to 440.
        /// </summary>
        private eFontHinting mHinting = 0;
        [DataMember]
        [Inspectable("fonteditor_options_hintingalg", "fonteditor_options_hintingalg_tooltip", Category = "Inspector_Category_FontOptions", Order = 400, AutoExpand = false)]
        public eFontHinting hinting
        {
            get { return GetValue(mHinting); }
            set { SetValueAndThrowChange(value, ref mHinting); }
        }

        private eGlyphOperations mGlyphOperations = 0;
        [DataMember]
        [Inspectable("fonteditor_options_glyphop", "fonteditor_options_glyphop_tooltip", Category = "Inspector_Category_FontOptions", Order = 410)]
        public eGlyphOperations glyphOperations
        {
            get { return GetValue(mGlyphOperations); }
            set { SetValueAndThrowChange(value, ref mGlyphOperations); }
        }

        private eFontInterpreter mInterpreter = 0;
        [DataMember]
        [Inspectable("fonteditor_options_intepreter", "fonteditor_options_intepreter_tooltip", Category = "Inspector_Category_FontOptions", Order = 420)]
        public eFontInterpreter interpreter
        {
            get { return GetValue(mInterpreter); }
            set { SetValueAndThrowChange(value, ref mInterpreter); }
        }

        private eFixedPointRounding mPointRounding = 0;
        [DataMember]
        [Inspectable("fonteditor_options_conversion", "fonteditor_options_conversion_tooltip", Category = "Inspector_Category_FontOptions", Order = 430)]
        public eFixedPointRounding pointRounding
        {
            get { return GetValue(mPointRounding); }
            set { SetValueAndThrowChange(value, ref mPointRounding); }
        }

        private eApplyKerning mApplyKerning = 0;
        [DataMember]
        [Inspectable("fonteditor_options_apply_kerning", "fonteditor_options_apply_kerning_tooltip", Category = "Inspector_Category_FontOptions", Order = 440)]
        public eApplyKerning applyKerning
        {
            get { return GetValue(mApplyKerning); }
            set { SetValueAndThrowChange(value, ref mApplyKerning); }
        }

        private string mFontName = "";
        [DataMember]
        [Inspectable("fonteditor_font", Category = "Inspector_Category_Properties", CustomLayout = "Inspector_FontName", Order = 100)]
        public string fontName
        {
            get { return GetValue(mFontName); }
            set { SetValueAndThrowChange(value, ref mFontName); }
        }

        /// <summary>
        /// Defaults to "Regular", so a new font starts with bold and italic both false.
        /// </summary>
        private string mStyleName = "Regular";
        [DataMember]
        [Inspectable("fonteditor_stylename", Category = "Inspector_Category_Presets", CustomLayout = "Inspector_FontStyle", Order = 200)]
        public string styleName
        {
            get { return GetValue(mStyleName); }
            set
            {
                // The flags follow the name only for an active font and only when the value really
                // changes, so flags loaded with the font keep their stored state. Matching is a
                // case-insensitive substring test: "Bold Italic" sets both flags true, and
                // "Regular" clears both.
                if (ResourceState.Active == State && value != mStyleName)
                {
                    italic = value != null && value.ToLower().Contains("italic");
                    bold = value != null && value.ToLower().Contains("bold");
                }
                SetValueAndThrowChange(value, ref mStyleName);
            }
        }

        private float mSize;
        [DataMember]
        [Inspectable("fonteditor_size", Category = "Inspector_Category_Presets", Order = 210)]
        public float size
        {
            get { return GetValue(mSize); }
            set { SetValueAndThrowChange(value, ref mSize); }
        }

        /// <summary>
        /// Hidden from the inspector and excluded from undo. The styleName setter writes it.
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

        private eAntiAliasMode mAntiAlias = eAntiAliasMode.Normal;
        [DataMember]
        [Inspectable("fonteditor_render_mode", Category = "Inspector_Category_Presets", Order = 220)]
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

        private string mSampleText = "abcdef ABCDEF\n0123456789 .,<>\"'&!?\nthe quick brown fox jumps over the lazy dog\nTHE QUICK BROWN FOX JUMPS OVER THE LAZY DOG\nDefault character: ▯ (9647)";
        [DataMember]
        public string sampleText
        {
            get { return GetValue(mSampleText); }
            set { SetValueAndThrowChange(value, ref mSampleText); }
        }

        private bool mIncludeTTF;
        [DataMember]
        [Inspectable("fonteditor_includettf", "fonteditor_includettf_tooltip", CustomLayout = "Inspector_FontIncludeTTF", Category = "Inspector_Category_Properties", Order = 120)]
        public bool includeTTF
        {
            get { return GetValue(mIncludeTTF); }
            set { SetValueAndThrowChange(value, ref mIncludeTTF); }
        }

        /// <summary>
        /// File name only; GetAllFilePaths combines it with the font directory when includeTTF is
        /// set.
        /// </summary>
        private string mTTFName = "";
        [DataMember]
        public string TTFName
        {
            get { return GetValue(mTTFName); }
            set { SetValueAndThrowChange(value, ref mTTFName); }
        }

        /// <summary>
        /// Held as a link to another resource: it is read and written through the config-aware
        /// accessors and serialised through ResourceLinkConverter. PostDeserialise and PostImport
        /// add this font to the group's references.
        /// </summary>
        private GMTextureGroup mTextureGroup;
        [DataMember]
        [Inspectable("SpriteEditor_TextureGroup", CustomLayout =  "Inspector_TexGroupGadget", Category = "Inspector_Category_Properties", Order = 110)]
        [JsonConverter(typeof(ResourceLinkConverter))]
        [GMSCSymbolicLink(typeof(TextureGroupsSymbolicLink))]
        public GMTextureGroup textureGroupId
        {
            get { return GetConfigValue(mTextureGroup); }
            set { SetConfigValueAndThrowChange(value, ref mTextureGroup); }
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
        [Inspectable("fonteditor_enablesdf", "fonteditor_enablesdf_tooltip", Category = "Inspector_Category_Properties", Order = 140)]
        [UndoDisable]
        public bool usesSDF
        {
            get
            {
                return GetValue(mUsesSDF);
            }
            set
            {
                // Flipping the SDF flag marks the bitmap for regeneration; writing the value
                // already stored does not.
                if (value != mUsesSDF)
                    regenerateBitmap = true;
                SetValueAndThrowChange(value, ref mUsesSDF);
            }
        }

        private int mSDFSpread = 8;
        [DataMember]
        [Inspectable("fonteditor_sdfspread", "fonteditor_sdfspread_tooltip", Category = "Inspector_Category_Properties", Order = 160)]
        [UndoDisable]
        public int sdfSpread
        {
            get
            {
                return GetValue(mSDFSpread);
            }
            set
            {
                // Clamped to the range 2 to 32 before storing: 1 becomes 2, 40 becomes 32, and 12
                // stays 12. Regeneration is flagged only when the clamped value differs from the
                // stored one, so writing 40 while 32 is stored flags nothing.
                var val = value;
                if (val < 2)
                    val = 2;
                else if (val > 32)
                    val = 32;
                if (val != mSDFSpread)
                    regenerateBitmap = true;
                SetValueAndThrowChange(val, ref mSDFSpread);
            }
        }

        /// <summary>
        /// Glyphs keyed by int. This collection, kerningPairs and ranges are given this font as
        /// Owner in SetIChangeableOwners, and replacing any of them goes through
        /// SetValueAndAlwaysThrowChange rather than the plain setter.
        /// </summary>
        private ResourceDictionary<int, Glyph> mGlyphs = new ResourceDictionary<int, Glyph>();
        [DataMember]
        [UndoDisable]
        public ResourceDictionary<int, Glyph> glyphs
        {
            get { return GetValue(mGlyphs); }
            set { SetValueAndAlwaysThrowChange(value, ref mGlyphs); }
        }

        private ResourceList<KerningPair> mKerningPairs = new ResourceList<KerningPair>();
        [DataMember]
        [InspectableIgnore]
        [UndoDisable]
        public ResourceList<KerningPair> kerningPairs
        {
            get { return GetValue(mKerningPairs); }
            set { SetValueAndAlwaysThrowChange(value, ref mKerningPairs); }
        }

        private ResourceList<FontRange> mRanges = new ResourceList<FontRange>();
        [DataMember]
        [Inspectable("", AllowCoalesce = false, CustomLayout = "Inspector_FontGlyphRange", AutoExpand = false, Category = "Inspector_Category_Glyphs", Order = 300)]
        public ResourceList<FontRange> ranges
        {
            get { return GetValue(mRanges); }
            set { SetValueAndAlwaysThrowChange(value, ref mRanges); } 
        }

        /// <summary>
        /// Set to true by the usesSDF and sdfSpread setters when their values change; nothing in
        /// this class clears it.
        /// </summary>
        private bool mRegenerateBitmap;
        [DataMember]
        [InspectableIgnore]
        [UndoDisable]
        public bool regenerateBitmap
        {
            get { return GetValue(mRegenerateBitmap); }
            set { SetValueAndThrowChange(value, ref mRegenerateBitmap); }
        }

        /// <summary>
        /// Starts true and is forced back to true on the field in PostDeserialise, whatever value
        /// was saved.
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
            // The directory is "fonts" joined with the given name, else the font's own name, else
            // an empty string.
            return FileIO.PathCombine(new string[]
            {
                                        "fonts",
                                        _name ?? name ?? string.Empty
            });
        }

        public string GetFontTexturePath(string _name = null)
        {
            // File name only, for example "title.png" for a font named "title". With both names
            // null, the concatenation gives ".png".
            return (_name ?? name) + ".png";
        }

        /// <summary>
        /// Lists the metadata path and the texture inside the font directory, plus the TTF in that
        /// directory only when includeTTF is set.
        /// </summary>
        public override List<string> GetAllFilePaths()
        {
            var retval = new List<string>
                {
                    path,
                    FileIO.PathCombine(GetDirectory(),GetFontTexturePath())
                };

            if (includeTTF)
            {
                retval.Add(FileIO.PathCombine(GetDirectory(),TTFName));
            }

            return retval;
        }

        #region Overrides

        protected override bool Rename(string _newName)
        {
            bool canRename = true;
            // For an active font in a read-only project, nothing is renamed, yet true is returned.
            if (IsActive && project?.isReadOnly == true)
            {
                canRename = false;
            }

            if (!canRename)
                return true;

            // Captured before base.Rename so that the old texture file name can still be built
            // afterwards.
            var oldName = name;
            string appPath = FileIO.FolderName(ProjectInfo.GetProjectPath(project));

            // Rename base
            if (base.Rename(_newName))
            {
                // Rename texture file
                var oldFontTex = GetFontTexturePath(oldName);
                var newFontTex = GetFontTexturePath(_newName);
                // A failed texture move makes the whole rename report false, even though the base
                // rename has already succeeded.
                if (!RenameResourceFile(_newName, oldFontTex, newFontTex))
                    return false;

                return true;
            }
            return false;
        }

        public override void PostDeserialise(GMProject _project)
        {
            // A font with no texture group is reported and given the project's first group. A font
            // pointing at another project's group is switched silently. Both cases mark the font
            // dirty.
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

            // FirstOrDefault yields null when the project has no texture groups, so the
            // registration is guarded.
            if (textureGroupId != null)
            {
                textureGroupId.AddReference(this);
            }

            base.PostDeserialise(_project);
            // Written to the field directly, after the base call, so no change notification is
            // raised.
            mCanGenerateBitmap = true;
        }

        public override void PostImport(GMProject _project)
        {
            base.PostImport(_project);
            // A null group also fails this test and so receives the project's first group. The
            // font is added to the group's references only in this branch.
            if (textureGroupId?.project != _project)
            {
                textureGroupId = _project.TextureGroups.FirstOrDefault();
                textureGroupId?.AddReference(this);
                SetDirty();
            }
        }

        /// <summary>
        /// Points the Owner of each non-null collection back at this font.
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

        #endregion
    }
}
