/*
 * Wraps System.Threading.Timer as a one-shot timer that re-arms itself after each Tick. Ticks
 * therefore never overlap, and each gap is Interval milliseconds counted from when the handler
 * returns. Enabled, Interval and the callback all arm or stop the timer under one lock, and
 * Dispose stops it for good.
 */
using System;
using System.Threading;

namespace GaldaRex.Gpl
{
    /// <summary>A timer that raises Tick every Interval milliseconds on a background thread while it is enabled.</summary>
    public class ThreadTimer : IDisposable
    {
        private readonly Timer _timer;
        private readonly object _lock = new object();
        private int _interval = 100;
        private bool _enabled;

        public event EventHandler Tick;

        public ThreadTimer()
        {
            // Due time and period are both Infinite, so the timer stays idle until Restart arms
            // it.
            _timer = new Timer(OnTimer, null, Timeout.Infinite, Timeout.Infinite);
        }

        public int Interval
        {
            get { return _interval; }
            // Any set re-arms at once, even with the same value; for example, while enabled,
            // setting 500 makes the next Tick come 500 ms from now.
            set { _interval = value; Restart(); }
        }

        public bool Enabled
        {
            get { return _enabled; }
            set
            {
                // Only a real change re-arms, so setting Enabled to true again does not push the
                // next tick back.
                if (_enabled != value)
                {
                    _enabled = value;
                    Restart();
                }
            }
        }

        private void Restart()
        {
            lock (_lock)
            {
                if (_enabled)
                    _timer.Change(_interval, Timeout.Infinite);
                else
                    _timer.Change(Timeout.Infinite, Timeout.Infinite);
            }
        }

        private void OnTimer(object state)
        {
            // A callback already queued when Enabled went false does nothing.
            if (!_enabled)
                return;
            try
            {
                Tick?.Invoke(this, EventArgs.Empty);
            }
            finally
            {
                // The finally block re-arms even if a Tick handler throws. The check under the
                // lock leaves the timer stopped if it was disabled or disposed in the meantime.
                lock (_lock)
                {
                    if (_enabled)
                        _timer.Change(_interval, Timeout.Infinite);
                }
            }
        }

        public void Dispose()
        {
            lock (_lock)
            {
                // Clearing _enabled under the same lock stops a running OnTimer from calling
                // Change on the disposed timer.
                _enabled = false;
                _timer.Dispose();
            }
        }
    }
}
