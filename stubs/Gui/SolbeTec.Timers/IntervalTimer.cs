// Stands in for the IDE's timer (SolbeTec.Timers.IntervalTimer): runs its callback when the interval has passed, checked once a
// frame (WindowManager.OnProcess); a repeating one starts again.
using System.Diagnostics;
using SolbeTec.Core.Utils;
using SolbeTec.GUI;

namespace SolbeTec.Timers
{
    public class IntervalTimer
    {
        private readonly bool m_repeat;
        private readonly Stopwatch m_watch = new Stopwatch();

        public double IntervalMs { get; set; }
        public bool IsTicking { get; private set; }
        public WeakEvent<EmptyCallback> OnElapse { get; } = new WeakEvent<EmptyCallback>();

        public IntervalTimer(bool _repeat, double _intervalMs, EmptyCallback _onElapse)
        {
            m_repeat = _repeat;
            IntervalMs = _intervalMs;
            if (_onElapse != null)
                OnElapse.DoEveryTime(_onElapse);
        }

        public void Start()
        {
            if (IsTicking)
                return;
            IsTicking = true;
            m_watch.Restart();
            WindowManager.OnProcess.DoEveryTime(Tick);
        }

        public void Stop()
        {
            IsTicking = false;
            m_watch.Stop();
            WindowManager.OnProcess.Remove(Tick);
        }

        public void Reset() => m_watch.Restart();

        private void Tick(TimeSpan _deltaTime)
        {
            if (!IsTicking || m_watch.Elapsed.TotalMilliseconds < IntervalMs)
                return;
            if (m_repeat)
                m_watch.Restart();
            else
                Stop();
            OnElapse.Throw();
        }
    }
}
