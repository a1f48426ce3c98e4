// Stand-in for Mono.Android's Android.Content.Intent: an action with string extras, handed between
// the app and the (simulated) apps it starts.
using System.Collections.Generic;

namespace Android.Content
{
    public class Intent : Java.Lang.Object
    {
        readonly Dictionary<string, string> _extras = new Dictionary<string, string>();

        public Intent() { }

        public Intent(string action)
        {
            Action = action;
        }

        public string Action { get; set; }

        public Intent PutExtra(string name, string value)
        {
            _extras[name] = value;
            return this;
        }

        public string GetStringExtra(string name)
        {
            return _extras.TryGetValue(name, out var value) ? value : null;
        }

        public override string ToString()
        {
            return $"Intent {{ act={Action} extras={string.Join(", ", _extras)} }}";
        }
    }
}
