namespace Analytics
{
    using System;

    /// <summary>
    /// The agent's settings. The session id, the first-run time and the resume window outlive the
    /// process through SettingsCache; the rest lives in memory.
    /// </summary>
    internal static class SessionSettings
    {
        /// <summary>
        /// The most session files that SessionStore keeps.
        /// </summary>
        public const int MaxSessionNumber = 10;

        public static string ApiKey { get; set; }

        public static bool SendReportsOnEnd { get; set; } = true;

        public static int UploadDelaySeconds { get; set; } = 5;

        /// <summary>
        /// The id of the session that is running or paused; empty once it has ended.
        /// </summary>
        public static string CurrentSessionId
        {
            get { return SettingsCache.Get("sessionId", ""); }
            set { SettingsCache.Set("sessionId", value); }
        }

        /// <summary>
        /// How long, in seconds, a paused session can be resumed.
        /// </summary>
        public static int SessionResumeInterval
        {
            get { return SettingsCache.Get("SessionResumeInterval", 10); }
            set { SettingsCache.Set("SessionResumeInterval", value); }
        }

        /// <summary>
        /// The start of the first session on this phone; set once.
        /// </summary>
        public static DateTime InitialTimeStamp
        {
            get { return SettingsCache.Get("LastSessionTime", DateTime.MinValue); }
            set { SettingsCache.Set("LastSessionTime", value); }
        }
    }
}
