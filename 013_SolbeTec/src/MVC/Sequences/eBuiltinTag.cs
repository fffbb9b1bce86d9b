/*
 * Built-in tag kinds numbered from 0, so Count equals 3; Reserved is set apart at 10000.
 */
namespace SolbeTec.MVC.Sequences
{
    public enum eBuiltinTag
    {
        Link = 0x00,
        Invisible,
        Disable,
        Count,

        Reserved = 10000
    }
}
