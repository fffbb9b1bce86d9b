// Stands in for the IDE's timer (SolbeTec.Timers.DranoTor).
namespace SolbeTec.Timers
{
    public class DranoTor
    {
    }
}
