// Stand-in for Mono.Android's Android.App.Activity: the lifecycle the host drives, and the start of
// other (simulated) apps. StartActivity/StartActivityForResult record the intent and raise
// ActivityStarted; a simulated app answers a request through DeliverActivityResult, which calls
// OnActivityResult as Android does when the started activity finishes.
using System;
using System.Collections.Generic;
using Android.Content;
using Android.OS;

namespace Android.App
{
    public enum Result
    {
        Canceled = 0,
        FirstUser = 1,
        Ok = -1,
    }

    public class Activity : Context
    {
        // Raised for every started intent: (activity, intent, requestCode; -1 for StartActivity).
        public static event Action<Activity, Intent, int> ActivityStarted;

        // Every intent this activity started, in order, with its request code (-1 without result).
        public List<KeyValuePair<Intent, int>> StartedIntents { get; } = new List<KeyValuePair<Intent, int>>();

        // Where the activity is in its lifecycle: Created, Started, Resumed, Paused, Stopped, Finished.
        public string LifecycleState { get; private set; } = "New";

        public bool IsFinishing => LifecycleState == "Finished";

        public virtual void StartActivity(Intent intent)
        {
            Start(intent, -1);
        }

        public virtual void StartActivityForResult(Intent intent, int requestCode)
        {
            Start(intent, requestCode);
        }

        void Start(Intent intent, int requestCode)
        {
            lock (StartedIntents)
                StartedIntents.Add(new KeyValuePair<Intent, int>(intent, requestCode));
            Console.WriteLine($"[activity] start {intent} request {requestCode}");
            ActivityStarted?.Invoke(this, intent, requestCode);
        }

        // The started activity finished: its result comes back to this activity.
        public void DeliverActivityResult(int requestCode, Result resultCode, Intent data)
        {
            OnActivityResult(requestCode, resultCode, data);
        }

        public virtual void Finish()
        {
            LifecycleState = "Finished";
        }

        protected virtual void OnCreate(Bundle savedInstanceState)
        {
            LifecycleState = "Created";
        }

        protected virtual void OnStart()
        {
            LifecycleState = "Started";
        }

        protected virtual void OnResume()
        {
            LifecycleState = "Resumed";
        }

        protected virtual void OnPause()
        {
            LifecycleState = "Paused";
        }

        protected virtual void OnStop()
        {
            LifecycleState = "Stopped";
        }

        protected virtual void OnActivityResult(int requestCode, Result resultCode, Intent data)
        {
            Console.WriteLine($"[activity] result {resultCode} for request {requestCode}");
        }

        // Back on the first screen leaves the app, as on a phone.
        public virtual void OnBackPressed()
        {
            Finish();
        }
    }
}
