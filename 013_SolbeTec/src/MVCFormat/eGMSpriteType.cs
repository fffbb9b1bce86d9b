/*
 * Sprite kinds valued 0 to 6; the explicit 3 on Vector matches its position anyway.
 */
namespace SolbeTec.MVCFormat
{
    public enum eGMSpriteType
    {
        Bitmap,
        SWF,
        Spine,
        Vector = 3,
        Sprite3D,
        Combined,
        Sprite,
    }
}
