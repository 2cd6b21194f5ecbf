/*
 * Holds the binary-serializable parameter types and the session bookkeeping. Each parameter class
 * reads and writes its fields in one fixed order through the BinaryDataReader and
 * BinaryDataWriter. SessionManager is a singleton that keeps the current SessionInfo and compares
 * its id with SessionSettings.CurrentSessionId to decide whether to keep it, reopen a stored one
 * or start fresh. When the current session matches the saved id, it is handed to
 * SessionStore.SaveSession before being replaced. SessionStore keeps one file per session id and
 * trims the oldest files beyond SessionSettings.MaxSessionNumber after each save.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading;
using System.Windows;
namespace Analytics
{
    /// <summary>
    /// ReadFrom must read in the same order WriteTo writes, Name then Value, or stored data is read
    /// into the wrong fields.
    /// </summary>
    internal class StringParameter : IBinarySerializable
    {
        string name;
        public string Name
        {
            get { return name; }
            set { name = value; }
        }
        
        string value;
        public string Value
        {
            get { return value; }
            set { this.value = value; }
        }

        public StringParameter()
        {
            this.Name = null;
            this.Value = null;
        }
        #region IBinarySerializable Members

        public void ReadFrom(BinaryDataReader reader)
        {
            Name = reader.ReadString();
            Value = reader.ReadString();
        }

        public void WriteTo(BinaryDataWriter writer)
        {
            writer.Write(Name);
            writer.Write(Value);
        }

        #endregion
    }
    /// <summary>
    /// The layout is two doubles, latitude then longitude, then a single-precision float for
    /// accuracy; ReadFrom and WriteTo must keep this order in step.
    /// </summary>
    internal class LocationParameter : IBinarySerializable
    {
        double latitude;
        public double Latitude
        {
            get { return latitude; }
            set { latitude = value; }
        }
        double longitude;
        public double Longitude
        {
            get { return longitude; }
            set { longitude = value; }
        }
        float accuracy;
        public float Accuracy
        {
            get { return accuracy; }
            set { accuracy = value; }
        }
        public LocationParameter()
        {
        }
        public LocationParameter(double latitude, double longitude, float accuracy)
        {
            this.Latitude = latitude;
            this.Longitude = longitude;
            this.Accuracy = accuracy;
        }
        #region IBinarySerializable Members

        public void ReadFrom(BinaryDataReader reader)
        {
            Latitude = reader.ReadDouble();
            Longitude = reader.ReadDouble();
            Accuracy = reader.ReadSingle();
        }

        public void WriteTo(BinaryDataWriter writer)
        {
            writer.Write(Latitude);
            writer.Write(Longitude);
            writer.Write(Accuracy);
        }

        #endregion
    }
    /// <summary>
    /// Resume, checkResumeSessionInMemory and runSessionEvent each take lock(this). Resume calls
    /// checkResumeSessionInMemory and runSessionEvent while already holding the lock, which works
    /// because a C# lock can be taken again by the thread that owns it.
    /// </summary>
    internal class SessionManager
    {
        private SessionInfo currentSession;

        #region singleton 
        private SessionManager(){
            currentSession = new SessionInfo();
        }
        private static readonly SessionManager theInstance = new SessionManager();

        public static SessionManager Instance { get { return theInstance; } }
        #endregion

        public SessionInfo CurrentSession { get { return currentSession; } }

        /// <summary>
        /// If the saved id equals the current session's id, nothing changes. If a different id is
        /// saved, the stored session is tried first. Otherwise, or if that fails, a new session
        /// starts. Both early returns skip the InitialTimeStamp step below.
        /// </summary>
        public void Resume()
        {
            lock(this){
                if (!String.IsNullOrEmpty(SessionSettings.CurrentSessionId))
                {
                    if (SessionSettings.CurrentSessionId.Equals(currentSession.SessionId))
                    {
                        return;
                    }
                    else if (checkResumeSessionInMemory())
                    {
                        return;
                    }
                }
                // This is reached when no id is saved or the stored session could not be reopened.
                // The old session is saved first only if its id still matches the settings.
                runSessionEvent(SessionEvent.Start);
            }
            // Set only on the first run, when InitialTimeStamp is still MinValue. After that, later
            // sessions leave it unchanged.
            if (SessionSettings.InitialTimeStamp == DateTime.MinValue)
            {
                SessionSettings.InitialTimeStamp = currentSession.StartTime;
                DebugLogger.Log("Last Session Time" + SessionSettings.InitialTimeStamp);
            }
        }

        /// <summary>
        /// Saves the matching current session and swaps in a new SessionInfo, but leaves
        /// CurrentSessionId set. On the next Resume the ids then differ, so the saved session is
        /// offered for reopening.
        /// </summary>
        public void Pause()
        {
            runSessionEvent(SessionEvent.Pause);
        }

        /// <summary>
        /// Works like Pause, but also clears CurrentSessionId, so the next Resume skips reopening
        /// and starts a new session.
        /// </summary>
        public void End()
        {
            runSessionEvent(SessionEvent.End);
        }

        //Methods
        private bool checkResumeSessionInMemory()
        {
            lock(this){
                if (!String.IsNullOrEmpty(SessionSettings.CurrentSessionId))
                {
                    SessionInfo memSession = SessionStore.LoadLatest();
                    DebugLogger.Log("--checkResumeSessionInMemory ");
                    if (memSession != null)
                    {
                        DebugLogger.Log(StringTable.ReadString(3009) + SessionSettings.SessionResumeInterval + StringTable.ReadString(3056) + memSession.EndTime + StringTable.ReadString(3099) + DateTime.Now);
                    }
                    // Only the newest stored session can be reopened, and only if its id matches
                    // the one saved in settings. A SessionResumeInterval of 0 or less turns
                    // resuming off.
                    if (memSession != null && SessionSettings.CurrentSessionId.Equals(memSession.SessionId)
                        && SessionSettings.SessionResumeInterval > 0)
                    {
                        // Example: with SessionResumeInterval 30 (read as seconds by the
                        // TimeSpan), EndTime 10:00:00 and now 10:00:20, the 20 second gap is under
                        // 30, so the stored session becomes current.
                        DateTime now = DateTime.Now;
                        // resume previous session               
                        if ((now.Subtract(memSession.EndTime) < (new TimeSpan(0, 0, SessionSettings.SessionResumeInterval))))
                        {
                            DebugLogger.Log("--Resume Session");
                            this.currentSession = memSession;
                            // The time spent away is added to PauseTime in milliseconds; the 20
                            // second gap above adds about 20000.
                            this.currentSession.PauseTime = this.currentSession.PauseTime + (long)DateTime.Now.Subtract(this.currentSession.EndTime).TotalMilliseconds;
                            return true;
                        }
                    }
                }
                return false;
            }
        }
        private void runSessionEvent(SessionEvent sessionEvent)
        {
            lock (this)
            {
                if (!String.IsNullOrEmpty(SessionSettings.CurrentSessionId))
                {
                    if (SessionSettings.CurrentSessionId.Equals(currentSession.SessionId))
                    {
                        DebugLogger.Log("Save Session   " + currentSession.SessionId);
                        currentSession.EndTime = DateTime.Now;
                        SessionStore.SaveSession(currentSession);
                    }
                }
                // The old object is replaced for every event, including Pause and End, so
                // CurrentSession never returns the saved one afterwards.
                currentSession = new SessionInfo();
                if (SessionEvent.Start == sessionEvent)
                {
                    // Network type is looked up on a background thread so Start does not block. It
                    // writes to the session that started here, even if another is current by then.
                    Thread thread = new Thread(new ParameterizedThreadStart(theInstance.updateNetworkStatus));
                    thread.Start(currentSession);
                    // Storing the new id here is what lets a later Pause or End recognise this
                    // session and save it.
                    SessionSettings.CurrentSessionId = currentSession.SessionId;
                    DebugLogger.Log("Cookie session id:" + currentSession.SessionId);
                }
                else if (SessionEvent.End == sessionEvent)
                {
                    SessionSettings.CurrentSessionId = "";
                    DebugLogger.Log("Cookie session id:");
                }
                else
                {
                    DebugLogger.Log("Do nothing");
                }
            }
        }
        /// <summary>
        /// Runs on the thread started in runSessionEvent and sets the field without taking the
        /// manager's lock.
        /// </summary>
        private void updateNetworkStatus(object session)
        {
            ((SessionInfo)session).NetworkStatus = NetworkConnectionResolver.GetConnectionType();
        }
        private enum SessionEvent
        {
            Start, Pause, End
        }
        
    }
    /// <summary>
    /// Written as the name string followed by a 32-bit integer; ReadFrom reads them back in the
    /// same order.
    /// </summary>
    internal class CountParameter : IBinarySerializable
    {
        string name;
        public string Name
        {
            get { return name; }
            set { name = value; }
        }
        int count;
        public int Count
        {
            get { return count; }
            set { count = value; }
        }

        public CountParameter()
        {
        }
        
        #region IBinarySerializable Members

        public void ReadFrom(BinaryDataReader reader)
        {
            Name = reader.ReadString();
            Count = reader.ReadInt32();
        }

        public void WriteTo(BinaryDataWriter writer)
        {
            writer.Write(Name);
            writer.Write(Count);
        }

        #endregion
    }
    /// <summary>
    /// Keeps one store file per session, named by session id. The private constructor creates the
    /// store when the class is first used: the static constructor makes the first call of any
    /// member run the field initializer.
    /// </summary>
    internal class SessionStore
    {
        /// <summary>
        /// All session files live in this one store, each named by its session id.
        /// </summary>
        public const string StoreName = "Flurry";

        private SessionStore() 
        {
            Storage.CreateStore(StoreName);
        }

        private static readonly SessionStore theInstance = new SessionStore();

        static SessionStore() { }

        public static List<SessionInfo> ReadSessions()
        {
            return Storage.GetAllStoreFiles<SessionInfo>(StoreName, "");
        }

        /// <summary>
        /// Treats the last name in the array from Storage as the newest session and loads it. If
        /// there are no files, it returns null, which checkResumeSessionInMemory reads as nothing
        /// to resume.
        /// </summary>
        public static SessionInfo LoadLatest()
        {
            string[] sessionFiles = Storage.GetAllStoreFileNames(StoreName, "");
            if (sessionFiles.Count() > 0)
            {
                DebugLogger.Log("Session File:" + sessionFiles[sessionFiles.Count() - 1]);
                return Storage.GetFromStore<SessionInfo>(StoreName, sessionFiles[sessionFiles.Count() - 1]);
            }
            return null;
        }
        /// <summary>
        /// EndTime is set again here, replacing the value the caller set. Writing under the session
        /// id means a session saved twice overwrites its own file rather than adding a second one.
        /// </summary>
        public static void SaveSession(SessionInfo session)
        {
            session.EndTime = DateTime.Now;
            Storage.WriteToStore(StoreName, session.SessionId, session);
            removeAllExpiredSessionFiles();
        }
        public static void DeleteSession(String sessionId)
        {
            DebugLogger.Log("--Delete Session " + sessionId);
            Storage.RemoveFromStore(StoreName, sessionId);
        }
        /// <summary>
        /// Reads each file as raw bytes and converts it, one SessionInfo per file, in the order the
        /// names are returned.
        /// </summary>
        public static List<SessionInfo> LoadSessions()
        {
            List<SessionInfo> sessionObjects = new List<SessionInfo>();
            string[] sessionFiles = Storage.GetAllStoreFileNames(StoreName, "");
            foreach (string f in sessionFiles)
            {
                byte[] data = Storage.GetBytesFromStore(StoreName, f);
                sessionObjects.Add(Storage.ConvertBytesToObject<SessionInfo>(data));
            }
            return sessionObjects;
        }
        /// <summary>
        /// Locking on the type object keeps two trims in this class from running at once. Example:
        /// with MaxSessionNumber 10 and 13 files, indices 0 to 2 are removed, which are the first
        /// three names in the returned order. With 10 or fewer files, nothing is deleted.
        /// </summary>
        private static void removeAllExpiredSessionFiles()
        {
            lock (typeof(SessionStore))
            {
                 string[] sessionFiles= Storage.GetAllStoreFileNames(StoreName, "");
                if (sessionFiles.Length > SessionSettings.MaxSessionNumber)
                {
                    // delete Old Sessions
                    for (int i = 0; i < (sessionFiles.Length - SessionSettings.MaxSessionNumber); i++)
                    {
                        DebugLogger.Log("--delete Expired Session Files:" + sessionFiles[i]);
                        Storage.RemoveFromStore(StoreName, sessionFiles[i]);
                    }
                }
            }

        }
    }
}
