using GarlaDor.Equipment;
using GarlaDor.Resources;

namespace GarlaDor
{
    /// <summary>
    /// Version check at start: the backend's application record may ask for an update notice.
    /// </summary>
    public static class Version
    {
        public class ApplicationRecord
        {
            public bool CheckVersion { get; set; }
            public int VerMajor { get; set; }
            public int VerMinor { get; set; }
            public int VerBugfix { get; set; }
            public string MsgTitle { get; set; }
            public string MsgText { get; set; }
            public string UpdateLinkText { get; set; }
            public string UpdateLinkUrl { get; set; }
        }

        /// <summary>
        /// Shows the record's message with its update link when the running version is older than
        /// VerMajor.VerMinor.VerBugfix.
        /// </summary>
        public static async void CheckVersion()
        {
            ApplicationRecord rec = await BackendService.FetchApplicationInfo();
            if (rec.CheckVersion && IsOlder(global::Version.Plugin.CrossVersion.Current.Version, rec))
            {
                await new InputAlertDialogBase(rec.MsgTitle, rec.MsgText, rec.UpdateLinkText, rec.UpdateLinkUrl).ShowPopup();
            }
        }

        private static bool IsOlder(string running, ApplicationRecord rec)
        {
            if (!System.Version.TryParse(running, out System.Version current))
            {
                return false;
            }
            return new System.Version(current.Major, current.Minor, System.Math.Max(current.Build, 0))
                < new System.Version(rec.VerMajor, rec.VerMinor, rec.VerBugfix);
        }
    }
}
