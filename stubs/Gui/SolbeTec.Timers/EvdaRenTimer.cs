// Stands in for the IDE's timer (SolbeTec.Timers.EvdaRenTimer): once started, the GUI's frames call back when the
// interval has passed (again and again when it restarts itself) until it is stopped.
using SolbeTec.Core.Utils;
using SolbeTec.GUI;

namespace SolbeTec.Timers
{
    public class EvdaRenTimer
    {
        private readonly bool m_autoRestart;
        private readonly int m_intervalMs;
        private readonly Action m_elapsed;
        private DateTime m_started;

        public bool Running { get; private set; }

        public EvdaRenTimer(bool _autoRestart, int _intervalMs, Action _elapsed)
        {
            m_autoRestart = _autoRestart;
            m_intervalMs = _intervalMs;
            m_elapsed = _elapsed;
            WindowManager.OnPreProcess.DoEveryTime(Frame);
        }

        public void Start()
        {
            m_started = DateTime.UtcNow;
            Running = true;
        }

        public void Stop() => Running = false;

        private void Frame(TimeSpan _delta)
        {
            if (!Running || (DateTime.UtcNow - m_started).TotalMilliseconds < m_intervalMs)
                return;
            if (m_autoRestart)
                m_started = DateTime.UtcNow;
            else
                Running = false;
            m_elapsed?.Invoke();
        }
    }
}
