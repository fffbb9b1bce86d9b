// ePSEmitterTimeUnits, which ResourcesVERS0 lacks, taken from ResourcesAUG23/GMPSEmitter.cs.
namespace SolbeTec.Resources
{

/// <summary>
/// Units for the delay and interval ranges. A value is read as seconds or frames depending on the
/// matching units property.
/// </summary>
public enum ePSEmitterTimeUnits
{
  eTimeUnits_Seconds,
  eTimeUnits_Frames
}
}
