/*
 * Channel indices that alias: Primary, X and R are 0, Y and G are 1, B 2, A 3.
 */
namespace SolbeTec.MVCFormat
{
    public enum eAnimCurveChannels
    {
        Primary = X,

        X = 0,
        Y,

        R = X,
        G,
        B,
        A
    }
}
