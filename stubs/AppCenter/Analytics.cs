// Stand-in for the Microsoft.AppCenter.Analytics package: a tracked event is written to the trace
// listeners (System.Diagnostics.Trace) instead of being sent to the service.
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

namespace Microsoft.AppCenter.Analytics
{
    public static class Analytics
    {
        public static void TrackEvent(string name, IDictionary<string, string> properties = null)
        {
            Trace.WriteLine(name + string.Concat((properties ?? new Dictionary<string, string>()).Select(p => $" {p.Key}={p.Value}")), "Analytics");
        }
    }
}
