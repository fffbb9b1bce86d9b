using SolbeTec.Resources.YYAL.Interfaces;

namespace SolbeTec.Resources.YYAL.Stubs;

/// <summary>
/// Do-nothing emitter; free and set-bus report 0, the code the native versions treat as success.
/// </summary>
internal class StubAudioEmitter : IAudioEmitter
{
    public int CreateEmitter()
    {
        return -1;
    }

    public int FreeEmitter(int emitterHandle)
    {
        return 0;
    }

    public int SetBus(int emitterHandle, int busHandle)
    {
        return 0;
    }
}
