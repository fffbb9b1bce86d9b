using System;
using System.Collections.Generic;
using SolbeTec.MVC;
namespace SolbeTec.MVCFormat
{
    /// <summary>
    /// In MVC design, the view is accessed and should update when the model changes.
    /// </summary>
    public class GMFont_View : GMResource_View
    {
        // Accessors
        private GMFont_Model objectModel { get { return m_pObject as GMFont_Model; } }

        // ModelBase overrides
        internal override Type ModelType { get { return typeof(GMFont_Model); } }
        
		// Typed parent.
		new public Type parentType { get { return typeof(GMResource_View); } }
		/// <summary>
		/// The typed parent returns this same object, only retyped as the base view.
		/// </summary>
		new public GMResource_View parent { get { return this; } }

		// Constructor.
		public GMFont_View(GMFont_Model _model) : base(_model) {}
        
        // View property on the model
        public bool isImporting
        {
            get
            {
                // The view only reads values; it has no setters and no locked checks.
                return objectModel.isImporting;
            }
        }

        // View property on the model
        public eFontHinting hinting
        {
            get
            {
                return objectModel.hinting;
            }
        }

        // View property on the model
        public eGlyphOperations glyphOperations
        {
            get
            {
                return objectModel.glyphOperations;
            }
        }

        // View property on the model
        public eFontInterpreter interpreter
        {
            get
            {
                return objectModel.interpreter;
            }
        }

        // View property on the model
        public eFixedPointRounding pointRounding
        {
            get
            {
                return objectModel.pointRounding;
            }
        }

        // View property on the model
        public string fontName
        {
            get
            {
                return objectModel.fontName;
            }
        }

        // View property on the model
        public string styleName
        {
            get
            {
                return objectModel.styleName;
            }
        }

        // View property on the model
        public float size
        {
            get
            {
                return objectModel.size;
            }
        }

        // View property on the model
        public bool bold
        {
            get
            {
                return objectModel.bold;
            }
        }

        // View property on the model
        public bool italic
        {
            get
            {
                return objectModel.italic;
            }
        }

        // View property on the model
        public int charset
        {
            get
            {
                return objectModel.charset;
            }
        }

        // View property on the model
        public eAntiAliasMode AntiAlias
        {
            get
            {
                return objectModel.AntiAlias;
            }
        }

        // View property on the model
        public int first
        {
            get
            {
                return objectModel.first;
            }
        }

        // View property on the model
        public int last
        {
            get
            {
                return objectModel.last;
            }
        }

        // View property on the model
        public string sampleText
        {
            get
            {
                return objectModel.sampleText;
            }
        }

        // View property on the model
        public bool includeTTF
        {
            get
            {
                return objectModel.includeTTF;
            }
        }

        // View property on the model
        public string TTFName
        {
            get
            {
                return objectModel.TTFName;
            }
        }

        // View property on the model
        public Guid textureGroupId
        {
            get
            {
                return objectModel.textureGroupId;
            }
        }

        // View property on the model
        public int ascenderOffset
        {
            get
            {
                return objectModel.ascenderOffset;
            }
        }

        // View property on the model
        public Dictionary<int, GMGlyph_View> glyphs
        {
            get
            {
                // A null glyph set is passed through as null, matching the controller.
                if (objectModel.glyphs == null)
                {
                    return null;
                }
                else
                {
                    // A new dictionary of glyph views is built on each read and is not cached.
                    Dictionary<int, GMGlyph_View> viewdict = new Dictionary<int,GMGlyph_View>();
                    foreach (KeyValuePair<int, GMGlyph_Model> kvp in objectModel.glyphs)
                    {
                        // Each glyph model creates its view the first time it is asked for, so
                        // repeated reads reuse the same view objects.
                        viewdict.Add(kvp.Key, kvp.Value.view);
                    }
                    return viewdict;
                }
            }
        }

        // View property on the model
        public List<GMKerningPair_View> kerningPairs
        {
            get
            {
                if (objectModel.kerningPairs == null)
                {
                    return null;
                }
                else
                {
                    List<GMKerningPair_View> viewlist = new List<GMKerningPair_View>();
                    foreach (GMKerningPair_Model entry in objectModel.kerningPairs)
                    {
                        // Null entries are skipped here too, so the view list lines up with the
                        // controller list rather than with the raw model list.
                        if (entry != null)
                        {
                            viewlist.Add(entry.view);
                        }
                    }
                    return viewlist;
                }
            }
        }

        // View property on the model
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
                    // Returns a copy, so the view cannot change the stored ranges.
                    return new List<SolbeTec.Core.Utils.ipoint>(objectModel.ranges);
                }
            }
        }

        // View property on the model
        public bool regenerateBitmap
        {
            get
            {
                return objectModel.regenerateBitmap;
            }
        }

        // View property on the model
        public bool canGenerateBitmap
        {
            get
            {
                return objectModel.canGenerateBitmap;
            }
        }

        // View property on the model
        public bool maintainGms1Font
        {
            get
            {
                return objectModel.maintainGms1Font;
            }
        }

		// This has to re-cast as, otherwise, it could cause strange unknown when this Clone_Controller call through .net is casted to a .Clone_View cast.
		new public GMFont_View Clone() 
		{
			// The base clone is cast back to the font view type, and the cast throws if the base
			// returns another type.
			return (GMFont_View)base.Clone();
		}
    }
}
