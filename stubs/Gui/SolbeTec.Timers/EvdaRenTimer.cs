// Stands in for the IDE's timer (SolbeTec.Timers.EvdaRenTimer): once started, the GUI's frames call back when the
// interval has passed (again and again when it restarts itself) until it is stopped.
using SolbeTec.Core.Utils;
using SolbeTec.GUI;

namespace SolbeTec.Timers
{
    public class EvdaRenTimer
    {
        private bool m_autoRestart;
        private float m_intervalMs;
        private readonly Action m_elapsed;
        private DateTime m_started;

        public bool Running { get; private set; }
        public bool IsTicking => Running;

        /// <summary>Whether it restarts itself when the interval has passed.</summary>
        public bool Repeats { get => m_autoRestart; set => m_autoRestart = value; }

        /// <summary>The interval, in milliseconds.</summary>
        public float Duration { get => m_intervalMs; set => m_intervalMs = value; }

        /// <summary>Raised each time the interval has passed (after the callback given at its making).</summary>
        public WeakEvent<Action> OnElapse { get; } = new WeakEvent<Action>();

        /// <summary>What its owner keeps with it.</summary>
        public object Tag { get; set; }

        public EvdaRenTimer() : this(false, 0, null)
        {
        }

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

        /// <summary>Counts the interval from now again (running).</summary>
        public void Reset() => Start();

        private void Frame(TimeSpan _delta)
        {
            if (!Running || (DateTime.UtcNow - m_started).TotalMilliseconds < m_intervalMs)
                return;
            if (m_autoRestart)
                m_started = DateTime.UtcNow;
            else
                Running = false;
            m_elapsed?.Invoke();
            OnElapse.Throw();
        }
    }
}
