/*
 * Auto-tile kinds with explicit values: None is 0, Transition 16 and Full 47.
 */
namespace SolbeTec.MVCFormat
{
    public enum eAutoTileType
    {
        None = 0,
        Transition = 16,
        Full = 47
    }
}
