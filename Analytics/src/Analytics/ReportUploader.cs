/*
 * Uploads stored analytics sessions as one binary report through a single shared instance.
 * SendReports reads the stored sessions minus the current one, wraps them with device properties
 * in a SessionReport, serializes it to memory and hands it to DataUploader. The upload response
 * comes back to HandleResponse, which deletes the sent sessions only on HTTP 200. Both methods
 * lock the instance and share lastUploadTime, which throttles new uploads while a recent one
 * awaits its response.
 */
namespace Analytics
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Net;
    using System.Threading;

    internal class ReportUploader
    {
        private IEnumerable<string> pendingSessionIds;
        /// <summary>
        /// Three minutes: how long a started upload blocks further attempts if no response resets
        /// it.
        /// </summary>
        private readonly TimeSpan retryInterval = new TimeSpan(0, 3, 0);
        /// <summary>
        /// DateTime.MinValue means no upload is awaiting a response.
        /// </summary>
        private DateTime lastUploadTime = DateTime.MinValue;

        private ReportUploader()
        {
        }

        private static readonly ReportUploader instance = new ReportUploader();

        public static ReportUploader Instance
        {
            get
            {
                return instance;
            }
        }

        /// <summary>
        /// Blocks the calling thread for UploadDelaySeconds before sending; zero or a negative
        /// value sends at once.
        /// </summary>
        public void SendAfterDelay()
        {
            if (SessionSettings.UploadDelaySeconds > 0)
            {
                DebugLogger.Log(StringTable.ReadString(0x569) + SessionSettings.UploadDelaySeconds);
                Thread.Sleep(SessionSettings.UploadDelaySeconds * 1000);
            }
            this.SendReports();
        }

        public void SendReports()
        {
            DebugLogger.Log(StringTable.ReadString(0x596));
            // Shares the lock with HandleResponse, so a response cannot reset lastUploadTime
            // halfway through building an upload.
            lock (this)
            {
                // For example, a call two minutes after an unanswered upload is skipped, while one
                // three minutes and one second later proceeds.
                if ((this.lastUploadTime != DateTime.MinValue) && (DateTime.Now.Subtract(this.lastUploadTime) <= this.retryInterval))
                {
                    DebugLogger.Log(StringTable.ReadString(0x729));
                }
                else
                {
                    try
                    {
                        List<SessionInfo> list = this.GetSessionsToSend();
                        if ((list != null) && (list.Count > 0))
                        {
                            DebugLogger.Log(StringTable.ReadString(0x5bd) + list.Count);
                            this.pendingSessionIds = list.Select<SessionInfo, string>(session => session.SessionId);
                            // The last entry of the list supplies the app version and, as a
                            // fallback, the report's start time.
                            SessionInfo latestSession = list[list.Count - 1];
                            // The in-memory session's start time is used only when its id matches
                            // the stored current-session id.
                            DateTime startTime = (SessionManager.Instance.CurrentSession.SessionId.Equals(SessionSettings.CurrentSessionId) ? SessionManager.Instance.CurrentSession.StartTime : latestSession.StartTime);
                            List<StringParameter> properties = CollectDeviceProperties();
                            SessionReport payload = new SessionReport(SessionSettings.ApiKey, latestSession.AppVersion, startTime, properties, list);
                            DebugLogger.Log(StringTable.ReadString(0x5e0) + latestSession.SessionId);
                            DataUploader uploader = new DataUploader();
                            MemoryStream ms = new MemoryStream();
                            // The report is serialized fully into memory so its bytes can be sent
                            // in one request.
                            payload.WriteTo(new BinaryDataWriter(ms));
                            DebugLogger.Log(StringTable.ReadString(0x5f9) + ms.Length + StringTable.ReadString(0x65e) + string.Join(StringTable.ReadString(0x675), this.pendingSessionIds.ToArray<string>()));
                            // Set before Upload starts, so calls made while the request is in
                            // flight are throttled; if Upload throws, the catch below leaves this
                            // set and retries wait the full interval.
                            this.lastUploadTime = DateTime.Now;
                            // Each response deletes only the sessions that its own upload sent.
                            IEnumerable<string> sentSessionIds = this.pendingSessionIds;
                            uploader.Upload(new Uri(StringTable.ReadString(0x678), UriKind.Absolute), ms.ToArray(), response => this.HandleResponse(response, sentSessionIds));
                        }
                        DebugLogger.Log(StringTable.ReadString(0x6b3));
                    }
                    catch (Exception exception)
                    {
                        // Failures while building or starting the upload are logged and swallowed,
                        // so callers never see them.
                        DebugLogger.Log(DebugLogger.LogLevel.Error, StringTable.ReadString(0x6d6) + exception.StackTrace);
                    }
                }
            }
        }

        /// <summary>
        /// Returns the stored sessions minus the one whose id equals
        /// SessionSettings.CurrentSessionId; with no current id every stored session is returned,
        /// and a null list passes through.
        /// </summary>
        private List<SessionInfo> GetSessionsToSend()
        {
            List<SessionInfo> list = SessionStore.ReadSessions();
            if (((list != null) && (list.Count > 0)) && !string.IsNullOrEmpty(SessionSettings.CurrentSessionId))
            {
                list = (from session in list
                    where !session.SessionId.Equals(SessionSettings.CurrentSessionId)
                    select session).ToList<SessionInfo>();
            }
            return list;
        }

        /// <summary>
        /// Runs as the upload callback and always clears lastUploadTime, so the next SendReports is
        /// not throttled. On a null response or any status other than 200 the sessions stay stored
        /// and are sent again later.
        /// </summary>
        public void HandleResponse(HttpWebResponse response, IEnumerable<string> sentSessionIds)
        {
            lock (this)
            {
                this.lastUploadTime = DateTime.MinValue;
                DebugLogger.Log((response != null) ? (StringTable.ReadString(0x7a6) + response.StatusCode.ToString()) : StringTable.ReadString(0x7cf));
                if (((response != null) && (response.StatusCode == HttpStatusCode.OK)) && (sentSessionIds != null))
                {
                    DebugLogger.Log(StringTable.ReadString(0x7f2));
                    foreach (string sessionId in sentSessionIds)
                    {
                        SessionStore.DeleteSession(sessionId);
                    }
                }
            }
        }

        /// <summary>
        /// Collects up to eight properties, seven from the device store and one from the user
        /// store; any name not found is skipped, so the list may be shorter or empty.
        /// </summary>
        private static List<StringParameter> CollectDeviceProperties()
        {
            List<StringParameter> parameters = new List<StringParameter>();
            AddDeviceProperty(parameters, StringTable.ReadString(0x825));
            AddDeviceProperty(parameters, StringTable.ReadString(0x84a));
            AddDeviceProperty(parameters, StringTable.ReadString(0x85f));
            AddDeviceProperty(parameters, StringTable.ReadString(0x88a));
            AddDeviceProperty(parameters, StringTable.ReadString(0x8b5));
            AddDeviceProperty(parameters, StringTable.ReadString(0x8d8));
            AddDeviceProperty(parameters, StringTable.ReadString(0x913));
            AddUserProperty(parameters, StringTable.ReadString(0xd0));
            return parameters;
        }

        private static void AddDeviceProperty(List<StringParameter> parameters, string name)
        {
            StringParameter parameter;
            if (ExtendedPropertyReader.TryGetDeviceProperty(name, out parameter))
            {
                parameters.Add(parameter);
            }
        }

        private static void AddUserProperty(List<StringParameter> parameters, string name)
        {
            StringParameter parameter;
            if (ExtendedPropertyReader.TryGetUserProperty(name, out parameter))
            {
                parameters.Add(parameter);
            }
        }
    }
}
