using System;
using System.Threading;

namespace SOLNOTEC.Support
{
    /// <summary>
    /// Calls onTimedout every few seconds, never two at once, and waits longer after a failure.
    /// </summary>
    public class SOLNOTECPolling : IDisposable
    {
        public Action<string> onConsole;
        public Action<string, Exception> onException;
        public Action onTimedout;

        /// <summary>
        /// Seconds that a doubled wait may reach.
        /// </summary>
        public int backoffMaximum;

        private readonly object LOCK_TIMER = new object();
        private Timer timer;
        private int _seconds;
        private int _wait;

        /// <summary>
        /// The timer fires once and is set again after each onTimedout, so calls never overlap.
        /// </summary>
        public void Start(int seconds)
        {
            onConsole?.Invoke($"{nameof(SOLNOTECPolling)} - {nameof(Start)} {nameof(seconds)}: {seconds}");

            lock (LOCK_TIMER)
            {
                _seconds = seconds;
                _wait = seconds;
                timer?.Dispose();
                timer = new Timer(tick, null, seconds * 1000, Timeout.Infinite);
            }
        }
        /// <summary>
        /// Doubles the next wait, up to backoffMaximum but never below the polling seconds.
        /// </summary>
        public void Failed()
        {
            lock (LOCK_TIMER)
            {
                _wait = Math.Max(_seconds, Math.Min(backoffMaximum, _wait * 2));
                onConsole?.Invoke($"{nameof(SOLNOTECPolling)} - {nameof(Failed)} next: {_wait}");
            }
        }
        public void Succeeded()
        {
            lock (LOCK_TIMER)
            {
                _wait = _seconds;
            }
        }
        public void Dispose()
        {
            lock (LOCK_TIMER)
            {
                timer?.Dispose();
                timer = null;
            }
        }

        private void tick(object state)
        {
            try
            {
                onTimedout?.Invoke();
            }
            catch (Exception e)
            {
                onException?.Invoke($"{nameof(SOLNOTECPolling)} - {nameof(tick)}", e);
            }
            lock (LOCK_TIMER)
            {
                timer?.Change(_wait * 1000, Timeout.Infinite);
            }
        }
    }
}
