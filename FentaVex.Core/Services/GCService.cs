/*
 * A five-second timer turns collection requests into full garbage collections. Collect raises a
 * flag and calls Start. On each tick, if the flag is set, the tick handler collects, waits for
 * finalizers and collects again. The static constructor already enables the timer on first use, so
 * Start only records that it has started. Stop stops and disposes the timer for good.
 */
namespace FentaVex.Core.Services
{
    using System;
    using System.Timers;

    public static class GCService
    {
        private static Timer _timer;
        private static volatile bool _hasRequest;
        private static bool _isStarted;
        private static bool _isStopped;

        static GCService()
        {
            _timer = new Timer(5000);
            _timer.Elapsed += _timer_Elapsed;
            _timer.AutoReset = true;
            _timer.Enabled = true;
            _isStarted = false;
            _isStopped = false;
        }

        public static void Collect()
        {
            // The flag is set before Start so that the next tick sees the request.
            _hasRequest = true;
            Start();
        }

        public static void Start()
        {
            // After Stop, Start does nothing, because the timer has been disposed and cannot be
            // restarted.
            if (!_isStarted && !_isStopped)
            {
                _timer.Start();
                _isStarted = true;
            }
        }

        public static void Stop()
        {
            if (!_isStopped)
            {
                _timer.Stop();
                _timer.Dispose();
                _isStopped = true;
            }
        }

        private static void _timer_Elapsed(object sender, ElapsedEventArgs e)
        {
            if (_hasRequest)
            {
                // Cleared first, so a request made while collecting is served on the next tick.
                _hasRequest = false;
                GC.Collect();
                // Objects whose finalizers have now run are only reclaimed by the second Collect.
                GC.WaitForPendingFinalizers();
                GC.Collect();
            }
        }
    }
}
