// Stands in for the renderer's scene state (SolbeTec.Graphics.Scene): the matrix and clip stacks a gadget draws with
// (headless: nothing is drawn, the stacks are kept).
using SolbeTec.Core.Utils;

namespace SolbeTec.Graphics
{
    public static class Scene
    {
        private static readonly Stack<Matrix4> ms_matrices = new Stack<Matrix4>();
        private static readonly Stack<rect> ms_clips = new Stack<rect>();

        public static void PushMatrix(Matrix4 _matrix) => ms_matrices.Push(_matrix);
        public static void PopMatrix() => ms_matrices.Pop();
        public static void PushClipRect(rect _clip) => ms_clips.Push(_clip);
        public static void PopClipRect() => ms_clips.Pop();
    }
}
