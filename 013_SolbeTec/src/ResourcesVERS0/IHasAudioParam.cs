/*
 * Contract for objects that expose an effect type and a parameter array; default members give
 * validity (type not Invalid), the parameter count and indexed reads, while writing parameters and
 * naming are left to implementers.
 */
using SolbeTec.Resources.YYAL.Data;
using SolbeTec.Resources.YYAL.Enums;

namespace SolbeTec.Resources
{
    public interface IHasAudioParam
    {
        public bool IsValid => this.Type != eAudioEffectType.Invalid;

        eAudioEffectType Type { get; }
        AudioEffectParameter[] Parameters { get; }

        int GetParameterCount()
        {
            return this.Parameters.Length;
        }

        AudioEffectParameter GetParameter(int index)
        {
            return this.Parameters[index];
        }

        void SetParameter( int index
                         , object val );

        string GetDisplayName();
    }
}
