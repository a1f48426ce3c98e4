// Stand-in for the Microsoft.AppCenter.Analytics package: tracked events are kept in memory
// instead of being sent to the service.
using System.Collections.Generic;

namespace Microsoft.AppCenter.Analytics
{
    public static class Analytics
    {
        static readonly List<KeyValuePair<string, IDictionary<string, string>>> _events = new List<KeyValuePair<string, IDictionary<string, string>>>();

        public static void TrackEvent(string name, IDictionary<string, string> properties = null)
        {
            var copy = new Dictionary<string, string>(properties ?? new Dictionary<string, string>());
            lock (_events)
                _events.Add(new KeyValuePair<string, IDictionary<string, string>>(name, copy));
        }
    }
}
