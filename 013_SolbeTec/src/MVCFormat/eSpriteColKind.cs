/*
 * Collision mask kinds with explicit values 0 to 7, NoCollision being the last.
 */
namespace SolbeTec.MVCFormat
{
    public enum eSpriteColKind
    {
        Precise = 0,
        Rectangle = 1,
        Ellipse = 2,
        Diamond = 3,
        PrecisePerFrame = 4,
        RectangleRotation = 5,
        SpineMesh = 6,
        NoCollision = 7
    }
}
