// Stand-in for the maker's WELRODOR.Utils library, written from its callers in Veldabex.
using System;
using System.Diagnostics;
using log4net;

namespace WELRODOR.Utils
{
    /// <summary>
    /// Measures the time from its creation to <see cref="EndTick()"/>; <see cref="TimeTaken"/> gives the elapsed
    /// milliseconds (still running when EndTick was not called).
    /// </summary>
    public class StopWatch
    {
        private readonly Stopwatch _watch = Stopwatch.StartNew();

        /// <summary>Elapsed milliseconds.</summary>
        public int TimeTaken
        {
            get { return (int)Math.Min(int.MaxValue, _watch.ElapsedMilliseconds); }
        }

        /// <summary>Stops the measurement and returns the elapsed milliseconds.</summary>
        public int EndTick()
        {
            _watch.Stop();
            return TimeTaken;
        }

        /// <summary>
        /// Stops the measurement and logs "<paramref name="message"/> {n} ms": as a warning when it took longer than
        /// <paramref name="maxMilliseconds"/>, as debug otherwise. Returns the elapsed milliseconds.
        /// </summary>
        public int EndTick(ILog log, string message, long maxMilliseconds)
        {
            int elapsed = EndTick();
            if (log != null)
            {
                if (elapsed > maxMilliseconds)
                {
                    log.WarnFormat("{0} {1} ms (more than {2} ms)", message, elapsed, maxMilliseconds);
                }
                else if (log.IsDebugEnabled)
                {
                    log.DebugFormat("{0} {1} ms", message, elapsed);
                }
            }

            return elapsed;
        }
    }
}
