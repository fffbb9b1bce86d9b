// Stands in for the renderer's scene drawing (SolbeTec.Graphics.Scene) and render states: headless, nothing is drawn.
using SolbeTec.Core.Utils;

namespace SolbeTec.Graphics
{
    public enum ePrimType
    {
        Triangle,
        TriangleList,
        TRILIST,
        TRIANGLELIST,
        QUADS,
        eLINESTRIP,
        TriangleStrip,
        PT_TRILIST = TRILIST,
        PT_LINELIST,
    }

    public enum eRenderState
    {
        BlendMode,
        BlendFunc,
        BlendAlphaMode,
        BlendAlphaFunc,
        SrcBlend,
        DestBlend,
        SrcBlendAlpha,
        DestBlendAlpha,
    }

    public enum eBlendMode
    {
        Add,
    }

    public enum eBlendFunc
    {
        SrcAlpha_InvSrcAlpha,
    }

    public static class CachedTextureManager
    {
        public enum DrawImageFromFileResult
        {
            Succeeded,
            NotDrawn,
        }
    }

    public static class Scene
    {
        public enum eImageStretchAndAlignment
        {
            Middle,
            Center,
        }

        /// <summary>Draws the image file in the rectangle: headless, nothing is drawn.</summary>
        public static CachedTextureManager.DrawImageFromFileResult DrawImageFromFile(string _path, rect _area, eImageStretchAndAlignment _align,
            global::Core.CoreOS.Graphics.RendererTextureFlags _flags, global::Core.CoreOS.Graphics.RendererTextureMode _mode) => CachedTextureManager.DrawImageFromFileResult.NotDrawn;

        public static void DrawQuad(float x, float y, float width, float height, Colour colour, object builder = null)
        {
        }

        /// <summary>A quad whose corners have the colours (top left, top right, bottom right, bottom left).</summary>
        public static void DrawQuad(float _x, float _y, float _w, float _h, Colour[] _colours)
        {
        }

        public static void DrawBox(float _x, float _y, float _w, float _h, Colour _colour, object _builder = null, float _thickness = 1)
        {
        }

        public static void DrawLine(float _x1, float _y1, float _x2, float _y2, float _thickness, Colour _colour, object _builder = null)
        {
        }

        public static void DrawEllipse(float _x, float _y, float _radiusX, float _radiusY, int _smoothness, Colour _colour)
        {
        }

        public static void DrawTexturedQuad(TextureRef _texture, point _position)
        {
        }

        public static void DrawTexturedQuad(TextureRef _texture, point _position, int _w, int _h, Colour _colour)
        {
        }

        public static void DrawTexturedQuadRegion(TextureRef _texture, rect _dest, rect _source, Colour _colour = null)
        {
        }

        public static void PushMatrix(Matrix4 _matrix)
        {
        }

        public static void PopMatrix()
        {
        }

        private static readonly Stack<rect> ms_clips = new Stack<rect>();

        public static void PushClipRect(rect _clip) => ms_clips.Push(_clip);

        public static void PopClipRect() => ms_clips.Pop();

        public static void PushRenderTarget(TextureRef _target, bool _clear = false)
        {
        }

        public static void PopRenderTarget()
        {
        }

        /// <summary>Draws a curve from one point to the other (its thickness, softness, colour) into the builder (nothing headless).</summary>
        public static void DrawBezierCurve(Vector2 _from, Vector2 _to, float _scale, float _thickness, int _softness, bool _vertical, Colour _colour, object _builder)
        {
        }

        public static void DrawTexturedQuad(TextureRef _texture, point _position, Colour _colour)
        {
        }
    }

    /// <summary>The renderer's states, kept in a stack of settings (nothing is drawn).</summary>
    public static class States
    {
        public static StateManager GetCurrent() => ms_current;

        public static void Set(eRenderState _state, uint _value) => ms_current.Values[_state] = _value;

        public static void Set(StateManager _states) => ms_current = _states ?? new StateManager();

        private static StateManager ms_current = new StateManager();
    }

    /// <summary>A set of render states.</summary>
    public sealed class StateManager
    {
        public readonly Dictionary<eRenderState, uint> Values = new Dictionary<eRenderState, uint>();

        public uint GetRenderState(eRenderState _state) => Values.GetValueOrDefault(_state);
    }
}
