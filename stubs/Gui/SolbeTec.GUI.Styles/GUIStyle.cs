// Stands in for the GUI toolkit's gadget style (SolbeTec.GUI.Styles.GUIStyle): its name, sizes, colours and the names
// of the sub-styles a markdown panel uses; kept, never drawn. GUI art is looked up under the IDE's GUI folder.
using SolbeTec.Core.Utils;
using SolbeTec.Graphics;

namespace SolbeTec.GUI.Styles
{
    public class GUIStyle
    {
        private static long ms_nextId;

        /// <summary>Every style made in this process (a gadget is one), held weakly, by the order it was made.</summary>
        public static Dictionary<long, WeakReference<GUIStyle>> CreatedStyles { get; } = new Dictionary<long, WeakReference<GUIStyle>>();

        public GUIStyle()
        {
            lock (CreatedStyles)
                CreatedStyles[ms_nextId++] = new WeakReference<GUIStyle>(this);
            StyleManager.SetDefaults(this);
        }

        /// <summary>A style's frame image (drawn as nine slices; nothing is drawn headless).</summary>
        public sealed class StyleFrame
        {
            public void RenderFrame(float _x, float _y, float _w, float _h, Colour _colour, float _scale, object _clip = null, object _builder = null)
            {
            }

            /// <summary>The frame's image (blank headless: never loaded).</summary>
            public TextureRef FrameTexture { get; } = new TextureRef((string)null);
        }

        /// <summary>A style has nothing to let go of; a gadget (GUIBase) closes.</summary>
        public virtual void Destroy()
        {
        }

        public string ImageStyle { get; set; }
        public string StyleName { get; set; }
        public GUIMeasurement Height { get; set; } = GUIMeasurement.DpiPixels(11);
        public GUIMeasurement Width { get; set; } = GUIMeasurement.DpiPixels(11);
        public Colour ContentColour { get; set; } = Colour.White;
        public StyleFrame Frame { get; } = new StyleFrame();

        /// <summary>The border sizes of the style's frame slices (left, top, right, bottom).</summary>
        public rect FrameSizes { get; set; } = new rect();
        public TextureRef FrameTexture { get; } = new TextureRef((string)null);
        public Func<GUIBase> CodeBoxCreate { get; set; }
        public int ParagraphTopPadding { get; set; }
        public int ParagraphBottomPadding { get; set; }
        public string PanelStyle { get; set; }
        public string PanelLineStyle { get; set; }
        public string ListLineStyle { get; set; }
        public string InlineCodeStyle { get; set; }
        public string InlineCodeBgStyle { get; set; }
        public string BlockquoteStyle { get; set; }
        public string BlockquoteLineStyle { get; set; }
        public string BlockquoteLineLhsStyle { get; set; }
        public string BlockquoteLineRhsStyle { get; set; }
        public string TableStyle { get; set; }
        public string ListStyle { get; set; }
        public string ListWrapperStyle { get; set; }
        public string H1Style { get; set; }
        public string H2Style { get; set; }
        public string H3Style { get; set; }
        public string H4Style { get; set; }
        public string H5Style { get; set; }
        public string H6Style { get; set; }
        public string HRStyle { get; set; }
        public string PStyle { get; set; }
        public string BStyle { get; set; }
        public string IStyle { get; set; }
        public string SStyle { get; set; }
        public string SubStyle { get; set; }
        public string SupStyle { get; set; }
        public string CodeDefaultStyle { get; set; }
        public string CodeStyle { get; set; }
        public string CodeBgStyle { get; set; }
        public string CodeContainerStyle { get; set; }
        public string TaskListItemStyle { get; set; }
        public string LinkStyle { get; set; }
        public string TermContainerStyle { get; set; }
        public string TermDefinitionStyle { get; set; }
        public string AbbrStyle { get; set; }
        public string H1HRStyle { get; set; }
        public string H2HRStyle { get; set; }

        /// <summary>The path of a GUI art file (under the GUI folder beside the program).</summary>
        public static string ResolveGUIPath(string _path) => Path.Combine(AppContext.BaseDirectory, "GUI", _path ?? string.Empty);
    }
}
