/*
 * A pan area whose centre-fit region follows an assigned texture; with no texture it falls back to
 * the base pan area's calculation.
 */
using SolbeTec.Graphics;
using SolbeTec.GUI.Gadgets;

namespace SolbeTec.Plugins.AudioTextureGroups;

public class PreviewPanArea : PanArea
{
    public TextureRef Texture
    {
        get;
        set;
    }

    protected override void GetCentreFitArea(out float _width, out float _height, out float _centreX, out float _centreY)
    {
        if (Texture is null)
        {
            base.GetCentreFitArea(out _width, out _height, out _centreX, out _centreY);
        }
        else
        {
            _width = Texture.width;
            _height = Texture.height;
            // The centre is half the texture size, e.g. a 256x128 texture gives centre (128, 64).
            _centreX = _width * 0.5f;
            _centreY = _height * 0.5f;
        }
    }
}
