/*
 * Sequence playback modes Normal, Loop and PingPong, valued 0 to 2.
 */
namespace SolbeTec.MVCFormat
{
    public enum eSequencePlayback
    {
        Normal,
        Loop,
        PingPong
    }
}
