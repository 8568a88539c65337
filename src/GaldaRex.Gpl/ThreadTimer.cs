using System;
using System.Threading;

namespace GaldaRex.Gpl
{
    /// <summary>A timer that raises Tick every Interval milliseconds on its own background thread while it is enabled.</summary>
    public class ThreadTimer : IDisposable
    {
        private readonly AutoResetEvent _changed = new AutoResetEvent(false);
        private readonly object _lock = new object();
        private Thread _thread;
        private int _interval = 100;
        private bool _enabled;
        private bool _disposed;

        public event EventHandler Tick;

        public int Interval
        {
            get { return _interval; }
            set
            {
                if (_interval != value)
                {
                    _interval = value;
                    _changed.Set();
                }
            }
        }

        public bool Enabled
        {
            get { return _enabled; }
            set
            {
                lock (_lock)
                {
                    if (_enabled == value)
                        return;
                    _enabled = value;
                    if (_thread == null)
                    {
                        _thread = new Thread(Run) { IsBackground = true, Name = "ThreadTimer" };
                        _thread.Start();
                    }
                }
                _changed.Set();
            }
        }

        private void Run()
        {
            while (!_disposed)
            {
                if (!_enabled)
                    _changed.WaitOne();
                else if (!_changed.WaitOne(_interval) && _enabled && !_disposed)
                    Tick?.Invoke(this, EventArgs.Empty);
            }
        }

        public void Dispose()
        {
            _disposed = true;
            _changed.Set();
        }
    }
}
