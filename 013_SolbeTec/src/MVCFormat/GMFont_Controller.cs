/*
 * Lets the inspector edit a font resource held as a GMFont_Model in m_pObject. Each property reads
 * straight from the model. Each setter writes only while the model is not locked; a locked model
 * silently ignores the write. Glyph and kerning-pair collections are converted at this boundary:
 * reads return controller wrappers, and writes look each wrapper's id up in the model's
 * ModelManager to rebuild model collections. Ranges are copied into new lists in both directions.
 * Clone, PatchProperty and getRegeneratedTimestamp only forward to the base class or the model.
 */
using System;
using System.Collections.Generic;
using SolbeTec.Inspector;
using SolbeTec.MVC;

namespace SolbeTec.MVCFormat
{
    /// <summary>
    /// In MVC design, the controller manipulates the model and the view calls the controller and updates when
    /// the model changes.
    /// </summary>
    [Inspectable("GMFont", null, 1377, IsLocalised = false)]
    public class GMFont_Controller : GMResource_Controller
    {
        // Accessors
        private GMFont_Model objectModel
        {
            // Uses an `as` cast, so if m_pObject is not a GMFont_Model this returns null and any
            // member that reads through it throws NullReferenceException.
            get
            {
                return (m_pObject as GMFont_Model);
            }
        }

        // ModelBase overrides
        internal override Type ModelType { get { return typeof(GMFont_Model); } }

        // Object access
        public GMFont_View view { get { return m_pObject.view as GMFont_View; } }

		// Typed parent.
		new public Type parentType { get { return typeof(GMResource_Controller); } }
		/// <summary>
		/// Declared with `new`, so only callers holding a GMFont_Controller reference see this
		/// member; a call through a base-typed reference reaches the base member.
		/// </summary>
		new public GMResource_Controller parent { get { return this; } }

		// Constructor.
		public GMFont_Controller(GMFont_Model _model) : base(_model) {}

        // Inspectable property
        [Inspectable("isImporting", "Inspector_Tooltip_isImporting", 1406, IsLocalised = false)]
        public bool isImporting
        {
            get
            {
                // No conversion happens here; the value is whatever the model's getter returns.
                return objectModel.isImporting;
            }
            set
            {
                // When the model reports locked, the assignment is dropped without an exception. A
                // caller can only detect this by reading the property back. The other setters in
                // this class guard their writes the same way.
                if (objectModel.locked == false)
                {
                    objectModel.isImporting = value;
                }
            }
        }

        // Inspectable property
        [Inspectable("hinting", "Inspector_Tooltip_hinting", 1416, IsLocalised = false)]
        public eFontHinting hinting
        {
            get 
            { 
                return objectModel.hinting; 
            }
            set
            {
                if (objectModel.locked == false)
                {
                    objectModel.hinting = value;
                }
            }
        }

        // Inspectable property
        [Inspectable("glyphOperations", "Inspector_Tooltip_glyphOperations", 1426, IsLocalised = false)]
        public eGlyphOperations glyphOperations
        {
            get 
            { 
                return objectModel.glyphOperations; 
            }
            set
            {
                if (objectModel.locked == false)
                {
                    objectModel.glyphOperations = value;
                }
            }
        }

        // Inspectable property
        [Inspectable("interpreter", "Inspector_Tooltip_interpreter", 1436, IsLocalised = false)]
        public eFontInterpreter interpreter
        {
            get 
            { 
                return objectModel.interpreter; 
            }
            set
            {
                if (objectModel.locked == false)
                {
                    objectModel.interpreter = value;
                }
            }
        }

        // Inspectable property
        [Inspectable("pointRounding", "Inspector_Tooltip_pointRounding", 1446, IsLocalised = false)]
        public eFixedPointRounding pointRounding
        {
            get 
            { 
                return objectModel.pointRounding; 
            }
            set
            {
                if (objectModel.locked == false)
                {
                    objectModel.pointRounding = value;
                }
            }
        }

        // Inspectable property
        [Inspectable("fontName", "Inspector_Tooltip_fontName", 1456, IsLocalised = false)]
        public string fontName
        {
            get 
            { 
                return objectModel.fontName; 
            }
            set
            {
                if (objectModel.locked == false)
                {
                    // No validation happens here, so null, empty or any other string goes to the
                    // model as given.
                    objectModel.fontName = value;
                }
            }
        }

        // Inspectable property
        [Inspectable("styleName", "Inspector_Tooltip_styleName", 1466, IsLocalised = false)]
        public string styleName
        {
            get 
            { 
                return objectModel.styleName; 
            }
            set
            {
                if (objectModel.locked == false)
                {
                    objectModel.styleName = value;
                }
            }
        }

        // Inspectable property
        [Inspectable("size", "Inspector_Tooltip_size", 1476, IsLocalised = false)]
        public float size
        {
            get 
            { 
                return objectModel.size; 
            }
            set
            {
                if (objectModel.locked == false)
                {
                    // Any float, including zero or negative values, is forwarded unchanged; range
                    // rules, if any, are left to the model.
                    objectModel.size = value;
                }
            }
        }

        // Inspectable property
        [Inspectable("bold", "Inspector_Tooltip_bold", 1486, IsLocalised = false)]
        public bool bold
        {
            get 
            { 
                return objectModel.bold; 
            }
            set
            {
                if (objectModel.locked == false)
                {
                    objectModel.bold = value;
                }
            }
        }

        // Inspectable property
        [Inspectable("italic", "Inspector_Tooltip_italic", 1496, IsLocalised = false)]
        public bool italic
        {
            get 
            { 
                return objectModel.italic; 
            }
            set
            {
                if (objectModel.locked == false)
                {
                    objectModel.italic = value;
                }
            }
        }

        // Inspectable property
        [Inspectable("charset", "Inspector_Tooltip_charset", 1506, IsLocalised = false)]
        public int charset
        {
            get 
            { 
                return objectModel.charset; 
            }
            set
            {
                if (objectModel.locked == false)
                {
                    // Passed through as a raw int, with no mapping or range check in the
                    // controller.
                    objectModel.charset = value;
                }
            }
        }

        // Inspectable property
        [Inspectable("AntiAlias", "Inspector_Tooltip_AntiAlias", 1516, IsLocalised = false)]
        public eAntiAliasMode AntiAlias
        {
            get
            {
                return objectModel.AntiAlias;
            }
            set
            {
                if (objectModel.locked == false)
                {
                    objectModel.AntiAlias = value;
                }
            }
        }

        // Inspectable property
        [Inspectable("first", "Inspector_Tooltip_first", 1526, IsLocalised = false)]
        public int first
        {
            get 
            { 
                return objectModel.first; 
            }
            set
            {
                if (objectModel.locked == false)
                {
                    // The controller does not compare first with last, so a first above last still
                    // reaches the model.
                    objectModel.first = value;
                }
            }
        }

        // Inspectable property
        [Inspectable("last", "Inspector_Tooltip_last", 1536, IsLocalised = false)]
        public int last
        {
            get 
            { 
                return objectModel.last; 
            }
            set
            {
                if (objectModel.locked == false)
                {
                    objectModel.last = value;
                }
            }
        }

        // Inspectable property
        [Inspectable("sampleText", "Inspector_Tooltip_sampleText", 1546, IsLocalised = false)]
        public string sampleText
        {
            get 
            { 
                return objectModel.sampleText; 
            }
            set
            {
                if (objectModel.locked == false)
                {
                    objectModel.sampleText = value;
                }
            }
        }

        // Inspectable property
        [Inspectable("includeTTF", "Inspector_Tooltip_includeTTF", 1556, IsLocalised = false)]
        public bool includeTTF
        {
            get 
            { 
                return objectModel.includeTTF; 
            }
            set
            {
                if (objectModel.locked == false)
                {
                    objectModel.includeTTF = value;
                }
            }
        }

        // Inspectable property
        [Inspectable("TTFName", "Inspector_Tooltip_TTFName", 1566, IsLocalised = false)]
        public string TTFName
        {
            get 
            { 
                return objectModel.TTFName; 
            }
            set
            {
                if (objectModel.locked == false)
                {
                    objectModel.TTFName = value;
                }
            }
        }

        // Inspectable property
        [Inspectable("textureGroupId", "Inspector_Tooltip_textureGroupId", 1576, IsLocalised = false)]
        public Guid textureGroupId
        {
            get 
            { 
                return objectModel.textureGroupId; 
            }
            set
            {
                if (objectModel.locked == false)
                {
                    // Guid.Empty is forwarded like any other id; this setter does not check it.
                    objectModel.textureGroupId = value;
                }
            }
        }

        // Inspectable property
        [Inspectable("ascenderOffset", "Inspector_Tooltip_ascenderOffset", 1586, IsLocalised = false)]
        public int ascenderOffset
        {
            get 
            { 
                return objectModel.ascenderOffset; 
            }
            set
            {
                if (objectModel.locked == false)
                {
                    objectModel.ascenderOffset = value;
                }
            }
        }

        // Inspectable property
        [Inspectable("glyphs", "Inspector_Tooltip_glyphs", 1596, IsLocalised = false)]
        public Dictionary<int, GMGlyph_Controller> glyphs
        {
            get             
            {
                // A null model dictionary is returned as null, not as an empty dictionary, so
                // callers must test for null.
                if (objectModel.glyphs == null)
                {
                    return null;
                }
                else
                {
                    // A new dictionary is built on every read. Adding or removing entries in the
                    // returned dictionary does not change the model; assign a whole dictionary
                    // through the setter instead.
                    Dictionary<int, GMGlyph_Controller> controllerdict = new Dictionary<int,GMGlyph_Controller>();
                    foreach (KeyValuePair<int, GMGlyph_Model> kvp in objectModel.glyphs)
                    {
                        // Each key is kept and its glyph model is swapped for that model's
                        // controller, which GMGlyph_Model creates on first access. For example,
                        // model entries {65: g1, 66: g2} read back as {65: g1.controller, 66:
                        // g2.controller}.
                        controllerdict.Add(kvp.Key, kvp.Value.controller);
                    }
                    return controllerdict;
                }
            }
            set
            {
                if (objectModel.locked == false)
                {
                    // Assigning null clears the model's glyphs to null rather than to an empty
                    // dictionary.
                    if (value == null)
                    {
                        objectModel.glyphs = null;
                    }
                    else
                    {
                        // The model stores models, not controllers, so the dictionary is rebuilt
                        // with the same keys. Keys cannot collide here because they come from the
                        // source dictionary.
                        Dictionary<int, GMGlyph_Model> modeldict = new Dictionary<int, GMGlyph_Model>();
                        foreach (KeyValuePair<int, GMGlyph_Controller> kvp in value)
                        {
                            // Each entry is resolved by the controller's id through the
                            // ModelManager, not by the controller object itself. The stored value
                            // is whatever FindObject returns for that id.
                            modeldict.Add(kvp.Key, m_pObject.ModelManager.FindObject<GMGlyph_Model>(kvp.Value.id));
                        }
                        // Replaces the model's whole glyph collection in a single assignment, not
                        // entry by entry.
                        objectModel.glyphs = modeldict;
                    }
                }
            }
        }

        // Inspectable property
        [Inspectable("kerningPairs", "Inspector_Tooltip_kerningPairs", 1606, IsLocalised = false)]
        public List<GMKerningPair_Controller> kerningPairs
        {
            get 
            { 
                // As with glyphs, a null model list reads back as null.
                if (objectModel.kerningPairs == null)
                {
                    return null;
                }
                else
                {
                    List<GMKerningPair_Controller> controllerlist = new List<GMKerningPair_Controller>();
                    foreach (GMKerningPair_Model entry in objectModel.kerningPairs)
                    {
                        // Null entries in the model list are skipped, so the returned list can be
                        // shorter and its indices can differ. For example, model [p1, null, p2]
                        // reads back as [p1.controller, p2.controller].
                        if (entry != null)
                        {
                            controllerlist.Add(entry.controller);
                        }
                    }
                    // A fresh list is returned, so adding or removing items in it does not affect
                    // the model.
                    return controllerlist;
                }
            }
            set
            {
                if (objectModel.locked == false)
                {
                    if (value == null)
                    {
                        objectModel.kerningPairs = null;
                    }
                    else
                    {
                        List<GMKerningPair_Model> modellist = new List<GMKerningPair_Model>();
                        foreach (GMKerningPair_Controller pair in value)
                        {
                            // Each controller is mapped back to a model by id through the
                            // ModelManager. The list order of the value passed in is kept.
                            modellist.Add(m_pObject.ModelManager.FindObject<GMKerningPair_Model>(pair.id));
                        }
                        objectModel.kerningPairs = modellist;
                    }
                }
            }
        }

        // Inspectable property
        [Inspectable("ranges", "Inspector_Tooltip_ranges", 1616, IsLocalised = false)]
        public List<SolbeTec.Core.Utils.ipoint> ranges
        {
            get 
            { 
                if (objectModel.ranges == null)
                {
                    return null;
                }
                else
                {
                    // Copies the list so the caller cannot change the model's list through the
                    // returned reference.
                    return new List<SolbeTec.Core.Utils.ipoint>(objectModel.ranges);
                }
            }
            set
            {
                if (objectModel.locked == false)
                {
                    if (value == null)
                    {
                        objectModel.ranges = null;
                    }
                    else
                    {
                        // Copies the incoming list so later changes to the caller's list do not
                        // reach the model.
                        objectModel.ranges = new List<SolbeTec.Core.Utils.ipoint>(value);
                    }
                }
            }
        }

        // Inspectable property
        [Inspectable("regenerateBitmap", "Inspector_Tooltip_regenerateBitmap", 1626, IsLocalised = false)]
        public bool regenerateBitmap
        {
            get 
            { 
                return objectModel.regenerateBitmap; 
            }
            set
            {
                if (objectModel.locked == false)
                {
                    objectModel.regenerateBitmap = value;
                }
            }
        }

        // Inspectable property
        [Inspectable("canGenerateBitmap", "Inspector_Tooltip_canGenerateBitmap", 1636, IsLocalised = false)]
        public bool canGenerateBitmap
        {
            get
            {
                // Read-only: there is no setter, so the inspector can show this value but not
                // change it.
                return objectModel.canGenerateBitmap;
            }
        }

        // Inspectable property
        [Inspectable("maintainGms1Font", "Inspector_Tooltip_maintainGms1Font", 1645, IsLocalised = false)]
        public bool maintainGms1Font
        {
            get 
            { 
                return objectModel.maintainGms1Font; 
            }
            set
            {
                if (objectModel.locked == false)
                {
                    objectModel.maintainGms1Font = value;
                }
            }
        }

        // This has to re-cast as, otherwise, it could cause strange unknown when this Clone_Controller call through .net is casted to a .Clone_View cast.
        new public GMFont_Controller Clone()
        {
            // base.Clone returns the base type, and this cast restores the font type. An object of
            // any other type would raise InvalidCastException.
            return (GMFont_Controller)base.Clone();
        }
        
		// Function to perform some modification to a controller that wouldn't be allowed given a regular controller function.
		internal void PatchProperty(string _property, params object[] _args)
		{
			// Unlike the property setters, this does no locked check here; the property name and
			// arguments go to the model's PatchProperty unchanged.
			objectModel.PatchProperty(_property, _args);
		}

        // non-auto generated

        public void getRegeneratedTimestamp(Action<DateTime> _oncomplete, Action _doesntexist)
        {
            // Both callbacks are passed through as given. The model decides which one runs and
            // when.
            objectModel.getRegeneratedTimestamp(_oncomplete, _doesntexist);
        }
    }
}
