// The Android host's part, for the program and the tests: it starts the backend stand-in and points the
// app's settings at it, gives the device's user its credit, puts the simulated machines in radio range,
// starts MainActivity as Android does, prints the screen whenever it changes and carries out the commands.
using System;
using System.IO;
using System.Reflection;
using System.Text;
using System.Text.Json.Nodes;
using System.Threading;
using Android.OS;
using GarlaDor.Backend;
using Xamarin.Forms.Platform.Android;

namespace GarlaDor.Host
{
    public sealed class HostRunner : IDisposable
    {
        // One backend for the process: the app reads its settings once.
        static BackendServer _backend;
        static readonly ConsoleLog _log = new ConsoleLog();

        string _screen = "";

        public BackendServer Backend => SharedBackend;
        public MainActivity Activity { get; private set; }
        public App App => (App)Xamarin.Forms.Application.Current;

        // The screen as last printed.
        public string Screen => _screen;

        // The backend stand-in of this process, started on first use with the app's settings pointed at it.
        public static BackendServer SharedBackend
        {
            get
            {
                lock (_log)
                {
                    if (_backend == null)
                    {
                        string apiKey = Convert.ToHexString(System.Security.Cryptography.RandomNumberGenerator.GetBytes(16));
                        _backend = BackendServer.Start(apiKey);
                        Environment.SetEnvironmentVariable("GARLADOR_API_KEY", apiKey);
                        Environment.SetEnvironmentVariable("GARLADOR_BACKEND", _backend.Url);
                        Environment.SetEnvironmentVariable("GARLADOR_PAYLIKE", _backend.Url + "/paylike");
                        Environment.SetEnvironmentVariable("GARLADOR_PAYPAL", _backend.Url + "/paypal");
                    }
                    return _backend;
                }
            }
        }

        public static HostRunner Start(int timeoutSeconds = 30)
        {
            _log.Install();
            var data = JsonNode.Parse(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "host.json")));
            foreach (var credit in data["credits"].AsArray())
                SharedBackend.State.SetCredit(Plugin.DeviceInfo.CrossDeviceInfo.Current.Id, (int)credit["ClusterId"], (decimal)credit["Credit"]);
            Radio.Air.Load(Path.Combine(AppContext.BaseDirectory, "machines.json"));
            // The machines restart with new keys: the app's list of them starts empty as in a new process,
            // not with the keys, states and scan sessions of the run before.
            Equipment.EquipmentManager.Inst = new Equipment.EquipmentManager();

            var host = new HostRunner();
            _log.Clear();
            host.Activity = UiThread.Invoke(() =>
            {
                var activity = new MainActivity();
                Lifecycle(activity, "OnCreate", new Bundle());
                Lifecycle(activity, "OnStart");
                Lifecycle(activity, "OnResume");
                return activity;
            });
            UiThread.Idle += host.Frame;
            host.WaitFor("==", timeoutSeconds);
            return host;
        }

        // Android calls the activity's protected lifecycle methods; so does the host.
        static void Lifecycle(Android.App.Activity activity, string method, params object[] args) =>
            typeof(Android.App.Activity).GetMethod(method, BindingFlags.Instance | BindingFlags.NonPublic)
                .Invoke(activity, args);

        // One frame: the screen is printed when it has changed.
        void Frame()
        {
            if (Activity == null || Activity.IsFinishing)
                return;
            var text = GarlaDor.Host.Screen.Read(Activity).Text;
            if (text != _screen)
            {
                _screen = text;
                Console.Write(text);
            }
        }

        // Carries out one host command on the UI thread; a command that names nothing shown throws.
        public void Send(string command)
        {
            _log.Clear();
            var parts = command.Trim().Split(' ', 3, StringSplitOptions.RemoveEmptyEntries);
            string Arg(int i) => parts.Length > i ? parts[i] : throw new ArgumentException($"{command}: a part is missing");
            UiThread.Invoke(() =>
            {
                var screen = GarlaDor.Host.Screen.Read(Activity);
                switch (parts.Length > 0 ? parts[0] : "")
                {
                    case "tap": screen.Tap(command.Trim().Substring(3).Trim()); break;
                    case "enter": screen.Enter(Arg(1), parts.Length > 2 ? parts[2] : ""); break;
                    case "pick": screen.Pick(Arg(1), int.Parse(Arg(2))); break;
                    case "row": screen.Row(int.Parse(Arg(1))); break;
                    case "back": Activity.OnBackPressed(); break;
                    case "sleep" when Activity.LifecycleState == "Resumed": Lifecycle(Activity, "OnPause"); Lifecycle(Activity, "OnStop"); break;
                    case "resume" when Activity.LifecycleState == "Stopped": Lifecycle(Activity, "OnStart"); Lifecycle(Activity, "OnResume"); break;
                    case "sleep": case "resume": throw new InvalidOperationException("the app is " + Activity.LifecycleState);
                    default: throw new ArgumentException("commands: tap NAME | enter NAME TEXT | pick NAME INDEX | row N | back | sleep | resume | quit");
                }
            });
        }

        // Waits until the text is on the screen or was printed since the last command; returns the screen.
        public string WaitFor(string text, double timeoutSeconds = 10)
        {
            var end = DateTime.UtcNow.AddSeconds(timeoutSeconds);
            while (!(_screen.Contains(text) || _log.Contains(text)))
            {
                if (DateTime.UtcNow > end)
                    throw new TimeoutException($"\"{text}\" was not shown in {timeoutSeconds} s. The screen:\n{_screen}\nPrinted:\n{_log}");
                Thread.Sleep(50);
            }
            return _screen;
        }

        // The app leaves the screen: the activity is paused, stopped and finished.
        public void Dispose()
        {
            UiThread.Idle -= Frame;
            UiThread.Invoke(() =>
            {
                if (Activity.LifecycleState == "Resumed")
                    Lifecycle(Activity, "OnPause");
                if (Activity.LifecycleState == "Paused")
                    Lifecycle(Activity, "OnStop");
                Activity.Finish();
            });
        }

        public static void StopBackend()
        {
            _backend?.Dispose();
            _backend = null;
        }

        // Everything printed to the console goes on to it and is kept from the last command on.
        sealed class ConsoleLog : TextWriter
        {
            readonly StringBuilder _text = new StringBuilder();
            TextWriter _out;

            public override Encoding Encoding => Encoding.UTF8;

            public void Install()
            {
                if (_out != null)
                    return;
                _out = Console.Out;
                Console.SetOut(this);
            }

            public override void Write(char value)
            {
                lock (_text)
                    _text.Append(value);
                _out.Write(value);
            }

            public override void Write(string value)
            {
                lock (_text)
                    _text.Append(value);
                _out.Write(value);
            }

            public override void Flush() => _out.Flush();

            public void Clear()
            {
                lock (_text)
                    _text.Clear();
            }

            public bool Contains(string text)
            {
                lock (_text)
                    return _text.ToString().Contains(text);
            }

            public override string ToString()
            {
                lock (_text)
                    return _text.ToString();
            }
        }
    }
}
