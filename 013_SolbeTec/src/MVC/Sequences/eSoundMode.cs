/*
 * Sound mode for a sequence: play once or loop.
 */
namespace SolbeTec.MVC.Sequences
{
    public enum eSoundMode
    {
        Single,
        Loop
    }
}
