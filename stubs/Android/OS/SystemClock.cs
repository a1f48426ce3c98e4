// Stand-in for Mono.Android's Android.OS.SystemClock: UptimeMillis is the uptime of this process.
using System.Diagnostics;

namespace Android.OS
{
    public static class SystemClock
    {
        static readonly long _startOffset;
        static readonly Stopwatch _clock = Stopwatch.StartNew();

        static SystemClock()
        {
            using (var process = Process.GetCurrentProcess())
                _startOffset = (long)(System.DateTime.Now - process.StartTime).TotalMilliseconds;
        }

        // Milliseconds since the process started, on a monotonic clock.
        public static long UptimeMillis()
        {
            return _startOffset + _clock.ElapsedMilliseconds;
        }
    }
}
