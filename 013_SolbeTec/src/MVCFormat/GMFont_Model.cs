/*
 * Stores a font resource's settings and owns its glyph and kerning-pair child models. Each
 * property is read through GetConfigProperty and written through SetConfigProperty, and most
 * setters then raise a change notification. Setters refuse changes on a locked or deleted model,
 * and many also refuse changes on a loaded model unless isImporting is raised or the bitmap can be
 * generated. Copy and OverwriteWithModel pull field values from another font model, the first
 * firing events and the second collecting change records. The sub-model overrides walk glyphs and
 * kerning pairs for registration, dirty tracking, config deltas and teardown, while
 * FixDeprecatedValues and PatchProperty turn stored texture group indices into texture group ids
 * for each config.
 */
using System;
using System.Linq;
using System.Reflection;
using System.IO;
using System.Collections.Generic;
using System.Runtime.Serialization;

using SolbeTec.Resources;



namespace SolbeTec.MVCFormat
{
   // The attributes mark which properties are serialised, which ones flag a bitmap rebuild
   // ([Regenerate], checked in OnFontChange), and which one is tagged configurable.
   [DataContract]
#pragma warning disable 0660, 0661
	public class GMFont_Model : GMResource_Model
	{
		/// <summary>
		/// Parsed again on every read. The two constructors that create or re-create a model stamp
		/// it into m_mvcversion, but the copy constructor does not assign it.
		/// </summary>
		static internal MVC.MVCVersion LatestMVCVersion		{ get { return MVC.MVCVersion.Parse("1.1"); } }

		//A convenience property for getting the latest controller of this model as its correct Type
		public GMFont_Controller controller
		{
			// Creates the controller lazily on first access, so callers never need to call
			// CreateController themselves.
			get
			{
				if (m_controller == null)
					CreateController();

				// The "as" cast yields null rather than throwing if m_controller holds some other
				// type.
				return m_controller as GMFont_Controller;
			}
		}

		//A convenience property for getting the latest view of this model as its correct Type
		public GMFont_View view
		{
			// Same lazy pattern as controller, using CreateView to build the view on first access.
			get
			{
				if (m_view == null)
					CreateView();

				return m_view as GMFont_View;
			}
		}

		//Inherited model type
		public Type parentType { get { return typeof(GMResource_Model); } }
		/// <summary>
		/// Returns the instance itself, seen through its base type, which matches parentType.
		/// </summary>
		public GMResource_Model parent { get { return this; } }


		//Properties
		private string m_fontName = "";
		/// <summary>
		/// These backing fields hold the value used when GetConfigProperty finds nothing else for
		/// the property. Fields without an initialiser start at zero, false or null.
		/// </summary>
		private string m_styleName = "Regular";
        private eFontHinting m_hinting;
        private eGlyphOperations m_glyphOperations;
        private eFontInterpreter m_interpreter;
        private eFixedPointRounding m_pointRounding;
        private float m_size;
        private bool m_bold;
        private bool m_italic;
        private int m_charset;
        private eAntiAliasMode m_AntiAlias = eAntiAliasMode.Normal;
		private int m_first;
		private int m_last;
		/// <summary>
		/// The default text uses real newline characters. Text loaded with escaped newline
		/// sequences is converted to this form in Finalise.
		/// </summary>
		private string m_sampleText = "abcdef ABCDEF\n0123456789 .,<>\"'&!?\nthe quick brown fox jumps over the lazy dog\nTHE QUICK BROWN FOX JUMPS OVER THE LAZY DOG\nDefault character: ▯ (9647)";
        private bool m_includeTTF;
        private string m_TTFName = "";
        /// <summary>
        /// Starts as Guid.Empty until a texture group is assigned, for example by
        /// FixDeprecatedValues or PatchProperty.
        /// </summary>
        private Guid m_textureGroupId = Guid.Empty;
        private int m_ascenderOffset; // This SHOULD be the distance between the top of the line and
                                      // the base of uppercase letters. Most distances are too small
                                      // or too big so we'll use this to offset the top so its 
                                      // consistent when displayed in the GUI and game.

		private bool m_isImporting;
		/// <summary>
		/// Acts as a bypass flag: while true, the guarded setters accept changes on a loaded model
		/// even when canGenerateBitmap is false.
		/// </summary>
		public bool isImporting
		{
			get { return (bool) GetConfigProperty("isImporting", m_isImporting); }
            // Like the other setters, this ignores a write of the value it already holds, so no
            // config change is recorded for it.
            set { if (!m_locked && !m_deleted && !ComparePropertyValue(value, isImporting)) this.SetConfigProperty("isImporting", value, ref m_isImporting); }
		}

		/// <summary>
		/// Glyphs are keyed by an int per character. Both these collections hold child models that
		/// the sub-model overrides below walk.
		/// </summary>
		private Dictionary<int, GMGlyph_Model> m_glyphs;
		private List<GMKerningPair_Model> m_kerningPairs;
		private List<Core.Utils.ipoint> m_ranges;
		private bool m_regenerateBitmap;
		/// <summary>
		/// This flag is raised by OnFontChange and cleared in Finalise.
		/// </summary>
		public bool regenerateBitmap
		{
			get { return (bool) GetConfigProperty("regenerateBitmap", m_regenerateBitmap); }
			// Has the same loaded/import/generation guard as the font settings, but it raises no
			// change event. For example, on a loaded model with maintainGms1Font true and
			// isImporting false, setting it to true is silently ignored.
			set { if (!m_locked && !m_deleted && !ComparePropertyValue(value, regenerateBitmap)) if (!m_loaded || isImporting || canGenerateBitmap) SetConfigProperty("regenerateBitmap", value, ref m_regenerateBitmap); }
		}

		private bool m_canGenerateBitmap;
		public bool canGenerateBitmap
		{
			// Derived on every read and does not use m_canGenerateBitmap. For example, fontName "
			// " or maintainGms1Font true gives false, which blocks most setters on a loaded model.
			get { return !maintainGms1Font && !String.IsNullOrWhiteSpace(fontName); }
			// ComparePropertyValue compares against the derived getter value, not against the
			// stored field.
			set { if (!m_locked && !m_deleted && !ComparePropertyValue(value, canGenerateBitmap)) SetConfigProperty("canGenerateBitmap", value, ref m_canGenerateBitmap); }
		}

        //Gets and sets the value and automatically logs it as a config change and triggers an on change event
        //for the instance of this class of the corresponding controller.


        private bool m_maintainGms1Font;

        // Properties
        [DataMember]
		[Regenerate]
		public eFontHinting				hinting				{ get { return (eFontHinting) GetConfigProperty("hinting", m_hinting); }
                                                                    // Shared setter pattern: skip if locked, deleted or
                                                                    // unchanged; on a loaded model, also skip unless
                                                                    // importing or canGenerateBitmap is true. Otherwise
                                                                    // store the value for the config and announce the
                                                                    // property name through Throw_OnChange.
                                                                    set { if (!m_locked && !m_deleted && !ComparePropertyValue(value, hinting)) if (!m_loaded || isImporting || canGenerateBitmap) { SetConfigProperty("hinting", value, ref m_hinting); Throw_OnChange("hinting"); } } }
		[DataMember]
		[Regenerate]
		public eGlyphOperations			glyphOperations		{ get { return (eGlyphOperations) GetConfigProperty("glyphOperations", m_glyphOperations); }
                                                                    set { if (!m_locked && !m_deleted && !ComparePropertyValue(value, glyphOperations)) if (!m_loaded || isImporting || canGenerateBitmap) { SetConfigProperty("glyphOperations", value, ref m_glyphOperations); Throw_OnChange("glyphOperations"); } } }
		[DataMember]
		[Regenerate]
		public eFontInterpreter			interpreter			{ get { return (eFontInterpreter) GetConfigProperty("interpreter", m_interpreter); }
                                                                    set { if (!m_locked && !m_deleted && !ComparePropertyValue(value, interpreter)) if (!m_loaded || isImporting || canGenerateBitmap) { SetConfigProperty("interpreter", value, ref m_interpreter); Throw_OnChange("interpreter"); } } }
		[DataMember]
		[Regenerate]
		public eFixedPointRounding		pointRounding		{ get { return (eFixedPointRounding) GetConfigProperty("pointRounding", m_pointRounding); }
                                                                    set { if (!m_locked && !m_deleted && !ComparePropertyValue(value, pointRounding)) if (!m_loaded || isImporting || canGenerateBitmap) { SetConfigProperty("pointRounding", value, ref m_pointRounding); Throw_OnChange("pointRounding"); } } }
		[DataMember]
		[Regenerate]
        public string					fontName			{ get { return (string) GetConfigProperty("fontName", m_fontName); }
                                                                    // fontName has no loaded guard. Because
                                                                    // canGenerateBitmap needs a non-blank fontName, a
                                                                    // loaded model with an empty name could otherwise
                                                                    // never be given one.
                                                                    set { if (!m_locked && !m_deleted && !ComparePropertyValue(value, fontName)) { SetConfigProperty("fontName", value, ref m_fontName); Throw_OnChange("fontName"); } } }
		[DataMember]
		[Regenerate]
		public string					styleName			{ get { return (string) GetConfigProperty("styleName", m_styleName); }
                                                                    set { if (!m_locked && !m_deleted && !ComparePropertyValue(value, styleName)) if (!m_loaded || isImporting || canGenerateBitmap) { SetConfigProperty("styleName", value, ref m_styleName); Throw_OnChange("styleName"); } } }
        [DataMember]
		[Regenerate]
		public float					size				{ get { return (float) GetConfigProperty("size", m_size); }
                                                                    set { if (!m_locked && !m_deleted && !ComparePropertyValue(value, size)) if (!m_loaded || isImporting || canGenerateBitmap) { SetConfigProperty("size", value, ref m_size); Throw_OnChange("size"); } } }
		[DataMember]
		[Regenerate]
		public bool						bold				{ get { return (bool) GetConfigProperty("bold", m_bold); }
                                                                    set { if (!m_locked && !m_deleted && !ComparePropertyValue(value, bold)) if (!m_loaded || isImporting || canGenerateBitmap) { SetConfigProperty("bold", value, ref m_bold); Throw_OnChange("bold"); } } }
		[DataMember]
		[Regenerate]
		public bool						italic				{ get { return (bool) GetConfigProperty("italic", m_italic); }
                                                                    set { if (!m_locked && !m_deleted && !ComparePropertyValue(value, italic)) if (!m_loaded || isImporting || canGenerateBitmap) { SetConfigProperty("italic", value, ref m_italic); Throw_OnChange("italic"); } } }
		[DataMember]
		[Regenerate]
		public int						charset				{ get { return (int) GetConfigProperty("charset", m_charset); }
                                                                    set { if (!m_locked && !m_deleted && !ComparePropertyValue(value, charset)) if (!m_loaded || isImporting || canGenerateBitmap) { SetConfigProperty("charset", value, ref m_charset); Throw_OnChange("charset"); } } }
		[DataMember]
		[Regenerate]
		public eAntiAliasMode			AntiAlias			{ get { return (eAntiAliasMode) GetConfigProperty("AntiAlias", m_AntiAlias); }
                                                                    set { if (!m_locked && !m_deleted && !ComparePropertyValue(value, AntiAlias)) if (!m_loaded || isImporting || canGenerateBitmap) { SetConfigProperty("AntiAlias", value, ref m_AntiAlias); Throw_OnChange("AntiAlias"); } } }
		[DataMember]
		[Regenerate]
		public int						first				{ get { return (int) GetConfigProperty("first", m_first); }
                                                                    set { if (!m_locked && !m_deleted && !ComparePropertyValue(value, first)) if (!m_loaded || isImporting || canGenerateBitmap) { SetConfigProperty("first", value, ref m_first); Throw_OnChange("first"); } } }
		[DataMember]
		[Regenerate]
		public int						last				{ get { return (int) GetConfigProperty("last", m_last); }
                                                                    set { if (!m_locked && !m_deleted && !ComparePropertyValue(value, last)) if (!m_loaded || isImporting || canGenerateBitmap) { SetConfigProperty("last", value, ref m_last); Throw_OnChange("last"); } } }
		[DataMember]
        public string					sampleText			{ get { return (string) GetConfigProperty("sampleText", m_sampleText); }
                                                                    // sampleText, includeTTF and TTFName carry no
                                                                    // [Regenerate] attribute, so OnFontChange does not
                                                                    // flag a rebuild for them. They also skip the loaded
                                                                    // guard.
                                                                    set { if (!m_locked && !m_deleted && !ComparePropertyValue(value, sampleText)) { SetConfigProperty("sampleText", value, ref m_sampleText); Throw_OnChange("sampleText"); } } }
		[DataMember]
		public bool                     includeTTF			{ get { return (bool) GetConfigProperty("includeTTF", m_includeTTF); }
                                                                    set { if (!m_locked && !m_deleted && !ComparePropertyValue(value, includeTTF)) { SetConfigProperty("includeTTF", value, ref m_includeTTF); Throw_OnChange("includeTTF"); } } }
		[DataMember]
        public string					TTFName				{ get { return (string) GetConfigProperty("TTFName", m_TTFName); }
                                                                    set { if (!m_locked && !m_deleted && !ComparePropertyValue(value, TTFName)) { SetConfigProperty("TTFName", value, ref m_TTFName); Throw_OnChange("TTFName"); } } }
		[DataMember]
		[MVC.Configurable("textureGroupId")]
		public Guid						textureGroupId		{ get { return (Guid) GetConfigProperty("textureGroupId", m_textureGroupId); }
                                                                    set { if (!m_locked && !m_deleted && !ComparePropertyValue(value, textureGroupId)) { SetConfigProperty("textureGroupId", value, ref m_textureGroupId); Throw_OnChange("textureGroupId"); } } }
        [DataMember]
		public int						ascenderOffset		{ get { return (int) GetConfigProperty("ascenderOffset", m_ascenderOffset); }
                                                                    // Has the loaded guard but no [Regenerate]
                                                                    // attribute, so a change here does not flag the
                                                                    // bitmap for rebuilding.
                                                                    set { if (!m_locked && !m_deleted && !ComparePropertyValue(value, ascenderOffset)) if (!m_loaded || isImporting || canGenerateBitmap) { SetConfigProperty("ascenderOffset", value, ref m_ascenderOffset); Throw_OnChange("ascenderOffset"); } } }
		[DataMember]
		[Regenerate]
		public Dictionary<int, GMGlyph_Model>
									glyphs				{ get { return (Dictionary<int, GMGlyph_Model>) GetConfigProperty("glyphs", m_glyphs); }
                                                                    // No equality skip: every accepted assignment raises
                                                                    // "glyphs". Glyph models held by the old dictionary
                                                                    // but absent from the new one are deleted. For
                                                                    // example, old {65: A, 66: B} replaced by {65: A}
                                                                    // deletes B and keeps A.
                                                                    set { if (!m_locked && !m_deleted) if (!m_loaded || isImporting || canGenerateBitmap) { Dictionary<int, GMGlyph_Model> old = glyphs; SetConfigProperty("glyphs", value, ref m_glyphs); if (value != old && old != null) { foreach (var pair in old) if (!value.ContainsValue(pair.Value)) pair.Value.Delete(); } Throw_OnChange("glyphs"); } } }
		[DataMember]
		public List<GMKerningPair_Model>
									kerningPairs		{ get { return (List<GMKerningPair_Model>) GetConfigProperty("kerningPairs", m_kerningPairs); }
                                                                    // Gated on !maintainGms1Font rather than
                                                                    // canGenerateBitmap, so kerning pairs stay editable
                                                                    // on a loaded model whose fontName is blank. Pairs
                                                                    // dropped from the new list are deleted.
                                                                    set { if (!m_locked && !m_deleted) if (!m_loaded || isImporting || !maintainGms1Font) { List<GMKerningPair_Model> old = kerningPairs; SetConfigProperty("kerningPairs", value, ref m_kerningPairs); if (value != old && old != null) { foreach (GMKerningPair_Model pair in old) if (!value.Contains(pair)) pair.Delete(); } Throw_OnChange("kerningPairs"); } } }
		[DataMember]
		[Regenerate]
		public List<Core.Utils.ipoint>
									ranges				{ get { return (List<Core.Utils.ipoint>) GetConfigProperty("ranges", m_ranges); }
                                                                    // Ranges are plain points rather than child models,
                                                                    // so nothing is pruned when the list is replaced.
                                                                    set { if (!m_locked && !m_deleted) if (!m_loaded || isImporting || canGenerateBitmap) { SetConfigProperty("ranges", value, ref m_ranges); Throw_OnChange("ranges"); } } }
        [DataMember]
		public bool						maintainGms1Font	{ get { return (bool) GetConfigProperty("maintainGms1Font", m_maintainGms1Font); }
                                                                    // Changing this flag also changes canGenerateBitmap
                                                                    // and the kerning-pair guard. It therefore decides
                                                                    // which other setters accept changes on a loaded
                                                                    // model.
                                                                    set { if (!m_locked && !m_deleted && !ComparePropertyValue(value, maintainGms1Font)) { SetConfigProperty("maintainGms1Font", value, ref m_maintainGms1Font); Throw_OnChange("maintainGms1Font"); } } }


		//Contructor
		//
		public GMFont_Model()
		{
			// A newly created model is tagged with the current model name and version.
			m_modelName	= "GMFont";
			m_mvcversion = LatestMVCVersion;
		}


		//Constructor with already used id (de-serialisation purposes only)
		//
		public GMFont_Model(Guid _id, MVC.ModelManager _pModelManager) : base(_id, _pModelManager)
		{
			// Used when rebuilding a model with an existing id. It is stamped with the same name
			// and version as a new model.
			m_modelName	= "GMFont";
			m_mvcversion = LatestMVCVersion;
		}


		//Copy constructor
		//
		public GMFont_Model(Guid _id, MVC.ModelManager _pModelManager, GMFont_Model _cloneModel) : base(_id, _pModelManager, _cloneModel)
		{
			// Only the model name is set here; copying of values is left to the base constructor.
			m_modelName	= "GMFont";
		}


		//Copy function...
		//
		public override void Copy(MVC.ModelBase _copyModel, bool _sendEvents = true)
		{
			// The base part is copied first. Font fields are then written straight into their
			// backing fields, so the setters' lock, loaded and config handling is not involved.
			// Each scalar field that differs is assigned and, if _sendEvents is true, announced.
			base.Copy(_copyModel, _sendEvents);


			// If the source is not a font model, only the base copy happens.
			GMFont_Model model = _copyModel as GMFont_Model;

			if (model != null)
			{
				if (m_hinting != model.m_hinting)
				{
					m_hinting = model.m_hinting;
					if (_sendEvents) Throw_OnChange("hinting");
				}
				if (m_glyphOperations != model.m_glyphOperations)
				{
					m_glyphOperations = model.m_glyphOperations;
					if (_sendEvents) Throw_OnChange("glyphOperations");
				}
				if (m_interpreter != model.m_interpreter)
				{
					m_interpreter = model.m_interpreter;
					if (_sendEvents) Throw_OnChange("interpreter");
				}
				if (m_pointRounding != model.m_pointRounding)
				{
					m_pointRounding = model.m_pointRounding;
					if (_sendEvents) Throw_OnChange("pointRounding");
				}
				if (m_fontName != model.m_fontName)
				{
					m_fontName = model.m_fontName;
					if (_sendEvents) Throw_OnChange("fontName");
				}
				if (m_styleName != model.m_styleName)
				{
					m_styleName = model.m_styleName;
					if (_sendEvents) Throw_OnChange("styleName");
				}
				if (m_size != model.m_size)
				{
					m_size = model.m_size;
					if (_sendEvents) Throw_OnChange("size");
				}
				if (m_bold != model.m_bold)
				{
					m_bold = model.m_bold;
					if (_sendEvents) Throw_OnChange("bold");
				}
				if (m_italic != model.m_italic)
				{
					m_italic = model.m_italic;
					if (_sendEvents) Throw_OnChange("italic");
				}
				if (m_charset != model.m_charset)
				{
					m_charset = model.m_charset;
					if (_sendEvents) Throw_OnChange("charset");
				}
				if (m_AntiAlias != model.m_AntiAlias)
				{
					m_AntiAlias = model.m_AntiAlias;
					if (_sendEvents) Throw_OnChange("AntiAlias");
				}
				if (m_first != model.m_first)
				{
					m_first = model.m_first;
					if (_sendEvents) Throw_OnChange("first");
				}
				if (m_last != model.m_last)
				{
					m_last = model.m_last;
					if (_sendEvents) Throw_OnChange("last");
				}
				if (m_sampleText != model.m_sampleText)
				{
					m_sampleText = model.m_sampleText;
					if (_sendEvents) Throw_OnChange("sampleText");
				}
				if (m_includeTTF != model.m_includeTTF)
				{
					m_includeTTF = model.m_includeTTF;
					if (_sendEvents) Throw_OnChange("includeTTF");
				}
				if (m_TTFName != model.m_TTFName)
				{
					m_TTFName = model.m_TTFName;
					if (_sendEvents) Throw_OnChange("TTFName");
				}
				if (m_textureGroupId != model.m_textureGroupId)
				{
					m_textureGroupId = model.m_textureGroupId;
					if (_sendEvents) Throw_OnChange("textureGroupId");
				}
				if (m_ascenderOffset != model.m_ascenderOffset)
				{
					m_ascenderOffset = model.m_ascenderOffset;
					if (_sendEvents) Throw_OnChange("ascenderOffset");
				}
				// The dictionary is copied, then each glyph is replaced by its own clone, so the
				// two fonts never share glyph models. For example, source {65: g} gives {65:
				// g.Clone()}.
				m_glyphs = (model.m_glyphs != null) ? new Dictionary<int, GMGlyph_Model>(model.m_glyphs) : null;
				if (m_glyphs != null)
				{
					// The loop reads entries from a snapshot because m_glyphs itself is changed by
					// Remove and Add inside the loop.
					Dictionary<int, GMGlyph_Model> cloneGlyphs = new Dictionary<int, GMGlyph_Model>(m_glyphs);

					for (int i = 0; i < cloneGlyphs.Count; ++i)
					{
						KeyValuePair<int, GMGlyph_Model> pair = cloneGlyphs.ElementAt(i);

						m_glyphs.Remove(pair.Key);
						m_glyphs.Add(pair.Key, pair.Value.Clone());
					}
				}
				// Unlike the scalar fields, the collection events fire whenever _sendEvents is
				// true, even if nothing changed.
				if (_sendEvents) Throw_OnChange("glyphs");
				// Kerning pairs are cloned in place by index, which keeps the source's order.
				m_kerningPairs = (model.m_kerningPairs != null) ? new List<GMKerningPair_Model>(model.m_kerningPairs) : null;
				if (m_kerningPairs != null)
				{
					List<GMKerningPair_Model> cloneKerningPairs = new List<GMKerningPair_Model>(m_kerningPairs);

					for (int i = 0; i < cloneKerningPairs.Count; ++i)
					{
						m_kerningPairs[i] = m_kerningPairs[i].Clone();
					}
				}
				if (_sendEvents) Throw_OnChange("kerningPairs");
				// The ranges list is copied, but no per-element clone is made.
				m_ranges = (model.m_ranges != null) ? new List<Core.Utils.ipoint>(model.m_ranges) : null;
				if (_sendEvents) Throw_OnChange("ranges");
				if (m_maintainGms1Font != model.m_maintainGms1Font)
				{
					m_maintainGms1Font = model.m_maintainGms1Font;
					if (_sendEvents) Throw_OnChange("maintainGms1Font");
				}
				
			}
		}

		//Abstract over-write
		//
		override internal void OverwriteWithModel(MVC.ModelBase _copyModel, List<MVC.ModelPropertyChange> _changeList )
		{
			// Same transfer as Copy, but each change is appended to _changeList instead of raising
			// an event immediately. Glyphs, kerningPairs and ranges are always recorded.
			base.OverwriteWithModel(_copyModel, _changeList );


			GMFont_Model model = _copyModel as GMFont_Model;

			if (model != null)
			{
				if (m_hinting != model.m_hinting)
				{
					m_hinting = model.m_hinting;
									_changeList.Add(new MVC.ModelPropertyChange(this, "hinting"));
				}
				if (m_glyphOperations != model.m_glyphOperations)
				{
					m_glyphOperations = model.m_glyphOperations;
									_changeList.Add(new MVC.ModelPropertyChange(this, "glyphOperations"));
				}
				if (m_interpreter != model.m_interpreter)
				{
					m_interpreter = model.m_interpreter;
									_changeList.Add(new MVC.ModelPropertyChange(this, "interpreter"));
				}
				if (m_pointRounding != model.m_pointRounding)
				{
					m_pointRounding = model.m_pointRounding;
									_changeList.Add(new MVC.ModelPropertyChange(this, "pointRounding"));
				}
				if (m_fontName != model.m_fontName)
				{
					m_fontName = model.m_fontName;
									_changeList.Add(new MVC.ModelPropertyChange(this, "fontName"));
				}
				if (m_styleName != model.m_styleName)
				{
					m_styleName = model.m_styleName;
									_changeList.Add(new MVC.ModelPropertyChange(this, "styleName"));
				}
				if (m_size != model.m_size)
				{
					m_size = model.m_size;
									_changeList.Add(new MVC.ModelPropertyChange(this, "size"));
				}
				if (m_bold != model.m_bold)
				{
					m_bold = model.m_bold;
									_changeList.Add(new MVC.ModelPropertyChange(this, "bold"));
				}
				if (m_italic != model.m_italic)
				{
					m_italic = model.m_italic;
									_changeList.Add(new MVC.ModelPropertyChange(this, "italic"));
				}
				if (m_charset != model.m_charset)
				{
					m_charset = model.m_charset;
									_changeList.Add(new MVC.ModelPropertyChange(this, "charset"));
				}
				if (m_AntiAlias != model.m_AntiAlias)
				{
					m_AntiAlias = model.m_AntiAlias;
									_changeList.Add(new MVC.ModelPropertyChange(this, "AntiAlias"));
				}
				if (m_first != model.m_first)
				{
					m_first = model.m_first;
									_changeList.Add(new MVC.ModelPropertyChange(this, "first"));
				}
				if (m_last != model.m_last)
				{
					m_last = model.m_last;
									_changeList.Add(new MVC.ModelPropertyChange(this, "last"));
				}
				if (m_sampleText != model.m_sampleText)
				{
					m_sampleText = model.m_sampleText;
									_changeList.Add(new MVC.ModelPropertyChange(this, "sampleText"));
				}
				if (m_includeTTF != model.m_includeTTF)
				{
					m_includeTTF = model.m_includeTTF;
									_changeList.Add(new MVC.ModelPropertyChange(this, "includeTTF"));
				}
				if (m_TTFName != model.m_TTFName)
				{
					m_TTFName = model.m_TTFName;
									_changeList.Add(new MVC.ModelPropertyChange(this, "TTFName"));
				}
				if (m_textureGroupId != model.m_textureGroupId)
				{
					m_textureGroupId = model.m_textureGroupId;
									_changeList.Add(new MVC.ModelPropertyChange(this, "textureGroupId"));
				}
				if (m_ascenderOffset != model.m_ascenderOffset)
				{
					m_ascenderOffset = model.m_ascenderOffset;
									_changeList.Add(new MVC.ModelPropertyChange(this, "ascenderOffset"));
				}
				// Unlike Copy, glyphs are not cloned here: the new dictionary refers to the
				// source's glyph models.
				m_glyphs = (model.m_glyphs != null) ? new Dictionary<int, GMGlyph_Model>(model.m_glyphs) : null;
								_changeList.Add(new MVC.ModelPropertyChange(this, "glyphs"));
				if (model.m_kerningPairs == null)
					m_kerningPairs = null;
				else
				{
					// The new list has the source's length and order. Matched pairs keep their old
					// instances, and unmatched pairs are the source's own instances.
					List<GMKerningPair_Model> newKerningPairs = new List<GMKerningPair_Model>(model.m_kerningPairs.Count);
					foreach (GMKerningPair_Model newModel in model.m_kerningPairs)
					{
						// Pairs are matched by id so that existing instances keep their identity
						// and only their fields are overwritten; pairs absent from the new list
						// are simply dropped, not deleted. If m_kerningPairs is null every
						// source pair is taken over as a new one.
						GMKerningPair_Model oldModel = (m_kerningPairs != null) ? m_kerningPairs.Find( delegate(GMKerningPair_Model _model) { return _model.id == newModel.id; } ) : null;

						if (oldModel != null)
						{
							// Nested changes from the pair go into the same _changeList, so the
							// caller sees one flat list.
							oldModel.OverwriteWithModel(newModel, _changeList );
							newKerningPairs.Add(oldModel);
						}
						else
						{
							newKerningPairs.Add(newModel);
						}
					}
					m_kerningPairs = newKerningPairs;
				}
				_changeList.Add(new MVC.ModelPropertyChange(this, "kerningPairs"));
				m_ranges = (model.m_ranges != null) ? new List<Core.Utils.ipoint>(model.m_ranges) : null;
								_changeList.Add(new MVC.ModelPropertyChange(this, "ranges"));
				if (m_maintainGms1Font != model.m_maintainGms1Font)
				{
					m_maintainGms1Font = model.m_maintainGms1Font;
									_changeList.Add(new MVC.ModelPropertyChange(this, "maintainGms1Font"));
				}
				
			}
		}


		//This function must be overridden in any derived classes to enum the sub-mvc models for
		//   system use (such as registering, de-registering etc).
		//   You MUST also recurse inside the derived members.
		//
		override public List<MVC.ModelBase> AllSubMVCModels()
		{
			// Returns the base list followed by each non-null glyph and its descendants, then each
			// non-null kerning pair and its descendants. Null entries are skipped.
			List<MVC.ModelBase> list = base.AllSubMVCModels();
			
			if (m_glyphs != null)
			{
				foreach(KeyValuePair<int,GMGlyph_Model> memberSet in m_glyphs)
				{
					if (memberSet.Value != null)
					{
						list.Add(memberSet.Value);
						list.AddRange(memberSet.Value.AllSubMVCModels());
					}
				}
			}
			if (m_kerningPairs != null)
			{
				foreach(GMKerningPair_Model memberSet in m_kerningPairs)
				{
					if (memberSet != null)
					{
						list.Add(memberSet);
						list.AddRange(memberSet.AllSubMVCModels());
					}
				}
			}
			
			return list;
		}

		//These are used to instance a controller and view and connect them
		//
		protected override void		CreateController()
		{
			// CreateAccess builds an instance of the given type for this model; the controller and
			// view getters call these on demand.
			m_controller = CreateAccess(typeof(GMFont_Controller));
		}
		
		protected override void		CreateView()
		{
			m_view = CreateAccess(typeof(GMFont_View));
		}

		override internal void DeleteMVCObjectReferences()
		{
			// Children are deleted before the base handles this model. This loop runs over the
			// live collections, unlike the Destroy and Dispose variants below.
			if (m_glyphs != null)
			{
				foreach (KeyValuePair<int,GMGlyph_Model> pair in m_glyphs)
					if (pair.Value != null) pair.Value.Delete();
			}
			if (m_kerningPairs != null)
			{
				foreach (GMKerningPair_Model member in m_kerningPairs)
					if (member != null) member.Delete();
			}
			base.DeleteMVCObjectReferences();
		}

		override internal void DestroyMVCObjectReferences()
		{
			if (m_glyphs != null)
			{
				// Enumerates a snapshot copy, so the loop is not disturbed if a child's Destroy
				// changes m_glyphs or m_kerningPairs.
				foreach (KeyValuePair<int,GMGlyph_Model> pair in new Dictionary<int, GMGlyph_Model>(m_glyphs))
					if (pair.Value != null) pair.Value.Destroy();
			}
			if (m_kerningPairs != null)
			{
				foreach (GMKerningPair_Model member in new List<GMKerningPair_Model>(m_kerningPairs))
					if (member != null) member.Destroy();
			}
			base.DestroyMVCObjectReferences();
		}

        override internal void DisposeMVCObjectReferences()
		{
			if (m_glyphs != null)
			{
				// Same snapshot approach as the Destroy variant, then the base disposes this
				// model.
				foreach (KeyValuePair<int,GMGlyph_Model> pair in new Dictionary<int, GMGlyph_Model>(m_glyphs))
					if (pair.Value != null) pair.Value.Dispose();
			}
			if (m_kerningPairs != null)
			{
				foreach (GMKerningPair_Model member in new List<GMKerningPair_Model>(m_kerningPairs))
					if (member != null) member.Dispose();
			}
			base.DisposeMVCObjectReferences();
		}

		/// <summary>
		/// Only kerningPairs is checked for per-config list deltas. The result is the list of
		/// collection names with changes, and it is empty when there are none.
		/// </summary>
		override protected List<string> CollectionsWithDeltaChanges( string _configName )
		{
			List<string> collectionsWithChanges = new List<string>();
			if (ListHasDeltaChanges<GMKerningPair_Model>(kerningPairs, _configName)) collectionsWithChanges.Add("kerningPairs");
			return collectionsWithChanges;
		}


		/// <summary>
		/// If a delta is stored for this config, the kerning-pair and ranges list changes are
		/// restored before the base pushes the rest. The lists are read through their getters.
		/// </summary>
		override internal void PushConfig_Collections( string _configName )
		{
			MVC.ConfigDelta delta;
			if ( ConfigDeltas.TryGetValue(_configName, out delta) )
			{
				delta.RestoreListChanges(kerningPairs, "kerningPairs");
				delta.RestoreListChanges(ranges, "ranges");
			}

			base.PushConfig_Collections(_configName);
		}

		/// <summary>
		/// Records the current list state into the top delta, then pushes it back so the stack
		/// depth is unchanged. An empty stack makes this a no-op that also skips the base call.
		/// </summary>
		internal override void PopConfig_Collections()
		{
			if (ConfigStack.Count == 0)
				return;

			MVC.ConfigDelta delta = ConfigStack.Pop();
			delta.EnumerateListChanges(kerningPairs, "kerningPairs");
			delta.EnumerateListChanges(ranges, "ranges");
			ConfigStack.Push(delta);

			base.PopConfig_Collections();
		}


		//
		// This function allows the called to execute a function on each MVCModel
		//	for every config (glyphs etc).
		//
		override protected void MVCConfigsFunction(MethodBase _method, object[] _params)
		{
			// Invokes the given method by reflection on every non-null glyph and kerning pair,
			// with the same arguments each time. No base call is made here.
			if (glyphs != null)
			{
				foreach (KeyValuePair<int, GMGlyph_Model> pair in glyphs)
				{
					if (pair.Value != null)
						_method.Invoke(pair.Value, _params);
				}
			}
			if (kerningPairs != null)
			{
				foreach (GMKerningPair_Model member in kerningPairs)
				{
					if (member != null)
						_method.Invoke(member, _params);
				}
			}
		}


		//
		// Adds the MVC models under this one's authority to the array
		//
		override protected void AddSubMVCDeltas(Dictionary<string, Dictionary<Guid, MVC.ConfigDelta>> _configDeltas)
		{
			// Each child merges its own deltas into the shared map, which is keyed by config name
			// and then by model id.
			if (glyphs != null)
			{
				foreach (KeyValuePair<int, GMGlyph_Model> pair in glyphs)
				{
					if (pair.Value != null)
					{
						pair.Value.AbsorbConfigDeltas(_configDeltas);
					}
				}
			}
			if (kerningPairs != null)
			{
				foreach(GMKerningPair_Model member in kerningPairs)
				{
					if (member != null)
					{
						member.AbsorbConfigDeltas(_configDeltas);
					}
				}
			}
		}

		/// <summary>
		/// Stops at the first dirty glyph or kerning pair. The base check runs only when no child
		/// is dirty.
		/// </summary>
		override protected bool CheckSubMVCDirty()
		{
			if (m_glyphs != null)
			{
				foreach(KeyValuePair<int, GMGlyph_Model> pair in m_glyphs)
				{
					if (pair.Value != null && pair.Value.CheckDirty())
						return true;
				}
			}
			if (m_kerningPairs != null)
			{
				foreach(GMKerningPair_Model pair in m_kerningPairs)
				{
					if (pair != null && pair.CheckDirty())
						return true;
				}
			}
			
			return base.CheckSubMVCDirty();
		}

		/// <summary>
		/// Pushes the flag to every child before the base, passing true as the second argument to
		/// SetDirty.
		/// </summary>
		override protected void SetSubMVCDirty(bool _dirty)
		{
			if (m_glyphs != null)
			{
				foreach(KeyValuePair<int, GMGlyph_Model> pair in m_glyphs)
				{
					if (pair.Value != null)
						pair.Value.SetDirty(_dirty, true);
				}
			}
			if (m_kerningPairs != null)
			{
				foreach(GMKerningPair_Model pair in m_kerningPairs)
				{
					if (pair != null)
						pair.SetDirty(_dirty, true);
				}
			}

			base.SetSubMVCDirty(_dirty);
		}

		/// <summary>
		/// Each child is registered with ModelManager before its own sub-models, then the base
		/// registers the rest.
		/// </summary>
		override public void RegisterSubMVCModels()
		{
			if (m_glyphs != null)
			{
				foreach(KeyValuePair<int,GMGlyph_Model> pair in m_glyphs)
				{
					if (pair.Value != null)
					{
						ModelManager.RegisterObject(pair.Value);
						pair.Value.RegisterSubMVCModels();
					}
				}
			}
			if (m_kerningPairs != null)
			{
				foreach(GMKerningPair_Model pair in m_kerningPairs)
				{
					if (pair != null)
					{
						ModelManager.RegisterObject(pair);
						pair.RegisterSubMVCModels();
					}
				}
			}
			
			base.RegisterSubMVCModels();
		}

		/// <summary>
		/// Clears the named config's delta on every child before the base clears its own.
		/// </summary>
		override protected void ClearSubMVCConfigDeltas( string _config )
		{
			if (glyphs != null)
			{
				foreach(KeyValuePair<int, GMGlyph_Model> pair in glyphs)
				{
					if (pair.Value != null)
						pair.Value.ClearConfigDelta(_config);
				}
			}
			if (kerningPairs != null)
			{
				foreach(GMKerningPair_Model pair in kerningPairs)
				{
					if (pair != null)
						pair.ClearConfigDelta(_config);
				}
			}
			base.ClearSubMVCConfigDeltas(_config);
		}
		
		/// <summary>
		/// Same walk as RegisterSubMVCModels, but re-registering each child.
		/// </summary>
		internal override void ReregisterSubMVCModels()
		{
			if (m_glyphs != null)
			{
				foreach(KeyValuePair<int,GMGlyph_Model> pair in m_glyphs)
				{
					if (pair.Value != null)
					{
						ModelManager.ReregisterObject(pair.Value);
						pair.Value.ReregisterSubMVCModels();
					}
				}
			}
			if (m_kerningPairs != null)
			{
				foreach(GMKerningPair_Model pair in m_kerningPairs)
				{
					if (pair != null)
					{
						ModelManager.ReregisterObject(pair);
						pair.ReregisterSubMVCModels();
					}
				}
			}
			
			base.ReregisterSubMVCModels();
		}

        public override void	Finalise( )
        {
				// Goes through the guarded setter, so the clear only takes effect when the model
				// is not yet loaded, is importing, or can generate its bitmap.
				regenerateBitmap		= false;
				
				if (sampleText != null)
				{
					sampleText = sampleText.Replace("\\u000d", "");
					sampleText = sampleText.Replace("\\u000a", "\n");
					sampleText = sampleText.Replace("\\n", "\n");
				}
				
				// Children are finalised after this model's own fields and before the base.
				if (m_glyphs != null)
				{
					foreach(KeyValuePair<int,GMGlyph_Model> pair in m_glyphs)
					{
						if (pair.Value != null)
						{
							pair.Value.Finalise();
						}
					}
				}
				if (m_kerningPairs != null)
				{
					foreach(GMKerningPair_Model pair in m_kerningPairs)
					{
						if (pair != null)
						{
							pair.Finalise();
						}
					}
				}

				base.Finalise();
		}
		
		public override void FixDeprecatedValues()
		{
			// Older data stored texture group indices per config. They are parsed out of the
			// extension data and turned into ids by PatchProperty when the list is not empty.
			if ( HasExtensionData("textureGroups") == true )
			{
				OriginalFormat curFormat = ParseExtensionData(typeof(OriginalFormat), this.GetType()) as OriginalFormat;
				if ( curFormat.textureGroups.Count > 0 )
                    PatchProperty("textureGroups", curFormat.textureGroups );
			}

            // When no main options resource exists the texture group setup below is skipped,
            // like the guarded lookup in PatchProperty.
            List<GMMainOptions_Controller> optionsList = MVC.ResourceManager.RetrieveResourceListByType<GMMainOptions_Controller>(null);
            // Reads the first main options resource, if any, to reach the graphics options that
            // hold the texture group list.
            GMMainOptions_Model options = (optionsList.Count > 0) ? MVC.ResourceManager.RetrieveResource(optionsList[0].id) as GMMainOptions_Model : null;
            GMGraphicsOptions_Controller graphics = (options != null) ? options.graphics_options.controller : null;

			// Setup inherited values from configs just imported
			if (HasExtensionData("textureGroup") == true && graphics != null)
            {
                // The work is deferred until the first inherited config push, because configs are
                // not usable until then, and DoOnce runs it a single time.
                MVC.ResourceManager.OnInheritedConfigPushed.DoOnce(delegate
                {
                    // We are still "importing" !!  - inherited config stuff is not setup until the first
                    // Push() has occurred causing (some) on inherited config push callbacks to fire 
                    // BUT
                    // this one is called from OnInheritedConfigPushed but may BE processed BEFORE any
                    // inherited config callbacks that belong to OTHER resources !!!  ..  Ideally we
                    // would simply make our OnInheritedConfigPushed callback execute AFTER all others
                    // (or in an ordered list when managed via ModelManager) but until then this boolean
                    // workaround.
                    bool wasImporting = isImporting;
                    // Raised so that setters gated on the loaded state still accept values while
                    // the configs are walked. The original value is restored afterwards.
                    isImporting = true;

                    // SetConfig changes the globally active config, so the current name is saved
                    // and restored once the loop ends.
                    String oldConfigName = MVC.ConfigTree.ActiveConfigName();
                    foreach (String configName in MVC.ConfigTree.GetAvailableConfigs())
                    {
                        MVC.ConfigTree.SetConfig(configName);

                        int newTextureGroupID;
                        // The default config takes its index from the parsed extension data. Every
                        // other config reads the deprecated per-resource override instead.
                        if (configName != "default")
                        {
                            // First check the deprecated "inherited config settings" for new value
                            newTextureGroupID = MVC.ResourceHelper.ReadDeprecatedTextureGroupProperty(id);
                            if (newTextureGroupID == -1)
                                continue; // Not all resources are inherited with a GUI override
                        }
                        else
                        {
                            newTextureGroupID = (ParseExtensionData(typeof(OriginalFormat), this.GetType()) as OriginalFormat).textureGroup;
                        }

                        // An index past the end of the list falls back to 0. For example, with 3
                        // groups an index of 5 selects group 0.
                        if ( graphics.textureGroups.Count <= newTextureGroupID )
                            newTextureGroupID = 0;
                        
                        GMTextureGroup_View newTextureGroup = graphics.textureGroups[newTextureGroupID].view;
                        // The id comes from the group's view, and the assignment is skipped when
                        // that view is null.
                        if (newTextureGroup != null)
                            textureGroupId = newTextureGroup.id;
                    }

                    isImporting = wasImporting;
                    MVC.ConfigTree.SetConfig(oldConfigName);
                });
            }

			// Texture group handling runs before the base fixes its own deprecated values.
			base.FixDeprecatedValues();
		}


		/// <summary>
		/// Describes the older serialised shape that ParseExtensionData reads. textureGroup is a
		/// single index for the default config, and textureGroups lists one index per config. image
		/// is not read in this class.
		/// </summary>
		[DataContract]
		internal class OriginalFormat
		{
			[DataMember]
			internal int textureGroup
			{
				get;
				set;
			}

			[DataMember]
			internal List<int> textureGroups	// deprecated .. moved from _guidOverride in config .. to Texture Resource itself
			{
				get;
				set;
			}
			[DataMember]
			internal System.Object image
			{
				get;
				set;
			}
		}


		//This function is recommended to be the only way of cloning this class, it allocates a new id for the new instance.
		//
		public GMFont_Model Clone ( )
		{
			// The base clone is cast back to the font type; as the comment above says, the copy
			// gets a new id.
			return (GMFont_Model)base.Clone();
		}

		/// <summary>
		/// Takes a property name and, if that public property carries [Regenerate], requests a
		/// bitmap rebuild. Fonts kept in the maintainGms1Font state never request one. For example,
		/// "size" sets regenerateBitmap, while "sampleText" and unknown names do nothing.
		/// </summary>
		protected void	OnFontChange(object _sender, string _property)
		{
			if (maintainGms1Font)
			{
				return;
			}

			PropertyInfo prop = GetType().GetProperty(_property);
			if (prop != null)
			{
				Regenerate fontProp = prop.GetCustomAttribute<Regenerate>();

				// only properties marked for regeneration trigger a bitmap rebuild
				if ( fontProp == null )
					return;


				// Still passes through the regenerateBitmap setter guard, so the request can be
				// ignored on a loaded model that cannot generate its bitmap.
				regenerateBitmap = true;
			}
		}


        internal void PatchProperty ( String _property, params Object[] _args )
        {
            bool wasImporting = isImporting;
            // isImporting is raised so the setters accept values on a loaded model; the early
            // return inside the loop restores it and the active config first.
            isImporting = true;

            // Only "textureGroups" is handled. Any other name only toggles isImporting and then
            // restores it.
            if ( _property == "textureGroups" )
            {
                List<String> configNames = MVC.ConfigTree.GetAvailableConfigs();
                List<int> textureGroups = _args[0] as List<int>;
                // The i-th index applies to the i-th available config, so the list must not be
                // longer than the config list. For example, [2, 0] gives the first config group
                // 2's id and the second config group 0's id.
                for (int i = 0; i < textureGroups.Count; ++i)
                {
                    String oldConfigName = MVC.ConfigTree.ActiveConfigName();
                    MVC.ConfigTree.SetConfig(configNames[i]);

                    // Options are looked up inside each config, after SetConfig has switched to
                    // it.
                    List<GMMainOptions_Controller> options = MVC.ResourceManager.RetrieveResourceListByType<GMMainOptions_Controller>(null);
					if ( options.Count == 0 ) // Can happen in release
					{
						MVC.ConfigTree.SetConfig(oldConfigName);
						isImporting = wasImporting;
						return;
					}

                    GMMainOptions_Model options_model = MVC.ResourceManager.RetrieveResource(options[0].id) as GMMainOptions_Model;
                    GMGraphicsOptions_Controller graphics = options_model.graphics_options.controller;

                    // Unlike FixDeprecatedValues, the index is used here without being clamped to
                    // the group count.
                    textureGroupId = graphics.textureGroups[textureGroups[i]].id;
                    
                    // The previous config is restored before the next iteration, so each pass
                    // starts from the same active config.
                    MVC.ConfigTree.SetConfig(oldConfigName);
                }
                
            }

            isImporting = wasImporting;
        }


        /// <summary>
        /// Asynchronously reports the UTC last-write time of this font's generated bitmap file. If
        /// the file is missing, the lookup returns a non-OK result, or either file call fails,
        /// _doesntexist is called instead. Both callbacks may be null.
        /// </summary>
        public void getRegeneratedTimestamp(Action<DateTime> _oncomplete, Action _doesntexist)
        {
            String path = MVC.ResourceManager.GetFontBitmapPath(id, null, false);

            FileAPI.FileSystem.FileExists(path, delegate (object _result, object _data)
            {
                global::Core.CoreOS.FileAPI.FileError result = (global::Core.CoreOS.FileAPI.FileError)_result;

                // Only an OK existence result goes on to fetch file information. Every other
                // result goes to the _doesntexist path.
                if (result == global::Core.CoreOS.FileAPI.FileError.OK)
                {
                    FileAPI.FileSystem.GetFileInfo(path, delegate(object _result1, object _data1)
                    {
                        // NOTE: If we move every resource to the platform dependant time system this can go
                        FileInfo gmlResource = (FileInfo)_result1;
                        // The info result is cast to FileInfo, and its UTC write time is what
                        // _oncomplete receives.
                        DateTime lastWriteTime = gmlResource.LastWriteTimeUtc;

                        if (_oncomplete != null)
                        {
                            _oncomplete(lastWriteTime);
                        }
                    }, delegate (global::Core.CoreOS.FileAPI.FileError _error, String _a1, object _a2)
                    {
                        if (_doesntexist != null)
                        {
                            _doesntexist();
                        }
                    });
                }
                else
                {
                    if (_doesntexist != null)
                    {
                        _doesntexist();
                    }
                }
            }, delegate(global::Core.CoreOS.FileAPI.FileError _error, String _a1, object _a2)
            {
                if (_doesntexist != null)
                {
                    _doesntexist();
                }
            });
        }
	}
}
#pragma warning restore 0660, 0661
