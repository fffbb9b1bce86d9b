/*
 * Says whether an animation speed counts frames per second or per game frame.
 */
namespace SolbeTec.MVCFormat
{
    public enum eAnimSpeedType
    {
        FramesPerSecond,
        FramesPerGameFrame
    }
}
