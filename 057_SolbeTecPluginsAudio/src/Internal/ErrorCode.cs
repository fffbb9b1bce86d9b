/*
 * Native status codes; Result.Check logs every one except None and Done.
 */
namespace SolbeTec.Plugins.Audio.Internal;

internal enum ErrorCode
{
    None = 0,
    Crit = 1,
    Init = 2,
    Ptr  = 3,
    Op   = 4,
    Idx  = 5,
    Inst = 6,
    Val  = 7,
    Done = 8
}
