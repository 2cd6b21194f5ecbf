/*
 * Holds the data for one session: timing, environment, user details, location, page views, and
 * capped event and error logs. It round-trips that data through a binary stream. The constructor
 * fills defaults from the current machine. AddEventLog, EndTimedEvent, AddError and
 * SetBirthdateFromAge change the data while the session runs. WriteTo and ReadFrom must handle the
 * fields in the same order. WriteTo also places a list of per-name event counts before the full
 * event logs, and ReadFrom reads that list and discards it.
 */
using System;
using System.Collections.Generic;
using System.Linq;


namespace Analytics
{
    internal class SessionInfo : IBinarySerializable
    {

        #region Members

        //Session
        public const string SessionPrefix = "Session_";
        /// <summary>
        /// When this is exceeded, AddEventLog drops the oldest entry and clears EventLogComplete.
        /// </summary>
        private const int MaxEventLogs = 1000;
        /// <summary>
        /// Upper limit on the number of distinct event names that BuildEventCounts emits.
        /// </summary>
        private const int MaxEventCounts = 100;
        /// <summary>
        /// Only the newest ten error logs are kept, while NumErrors keeps counting every error.
        /// </summary>
        private const int MaxErrorLogs = 10;
        /// <summary>
        /// Written as the first ushort of the record; ReadFrom reads it and ignores the value.
        /// </summary>
        private const int FormatVersionNumber = 1;

        //-----------------------------------------------
        //  Session Vars
        //-----------------------------------------------

        private string appVersion;
        private DateTime startTime;
        private DateTime endTime;
        private long pauseTime;
        private string locale, timeZone;
        private ConnectionState networkStatus;
        private string userId;
        private LocationParameter location;
        private int pageViewCount;
        /// <summary>
        /// The constructor sets both to -1; otherwise they are only stored and serialized.
        /// </summary>
        private sbyte jailbroken, cracked;

        //UserData
        private ZalnoRen.Models.Gender userGender;
        /// <summary>
        /// DateTime.MinValue (the default) counts as unset, and in that case WriteTo writes a false
        /// flag with no timestamp.
        /// </summary>
        private DateTime userBirthdate;

        //EventLog
        private List<EventLog> eventLogs;
        /// <summary>
        /// Starts true and becomes false once AddEventLog has had to discard an entry.
        /// </summary>
        private bool eventLogComplete;

        //Errors
        private int numErrors;
        private List<ErrorLog> errorLogs;

        #endregion

        #region SessionProperties

        public string SessionId

        {
            get 
            {
                // Combines a string-table prefix with the start time's ticks converted to whole
                // milliseconds, so sessions started in the same millisecond produce the same id.
                return StringTable.ReadString(454) + (int)(StartTime.Ticks / TimeSpan.TicksPerMillisecond);
            }
        }

        public ushort FormatVersion
        { get { return FormatVersionNumber; } }


        public string AppVersion
        {
            get { return appVersion; }
            set { appVersion = value; }
        }

        public DateTime StartTime
        {
            get { return startTime; }
            // Set only by the constructor and ReadFrom; AddEventLog copies this value into every
            // event it accepts.
            private set { startTime = value; }
        }

        public DateTime EndTime
        {
            get { return endTime; }
            set { endTime = value; }
        }

        public long PauseTime
        {
            get { return pauseTime; }
            set { pauseTime = value; }
        }

        public string Locale
        {
            get { return locale; }
            set { locale = value; }
        }

        public string TimeZone
        {
            get { return timeZone; }
            set { timeZone = value; }
        }

        public ConnectionState NetworkStatus
        {
            get { return networkStatus; }
            set { networkStatus = value; }
        }

        public string UserId
        {
            get { return userId; }
            set { userId = value; }
        }

        public LocationParameter Location
        {
            get { return location; }
            set { location = value; }
        }

        public int PageViewCount
        {
            get { return pageViewCount; }
            set { pageViewCount = value; }
        }

        public sbyte Jailbroken
        {
            get { return jailbroken; }
            set { jailbroken = value; }
        }

        public sbyte Cracked
        {
            get { return cracked; }
            set { cracked = value; }
        }

        public ZalnoRen.Models.Gender UserGender
        {
            get { return userGender; }
            set { userGender = value; }
        }

        public DateTime UserBirthdate
        {
            get { return userBirthdate; }
            // Set only through SetBirthdateFromAge or ReadFrom.
            private set { userBirthdate = value; }

        }

        private List<EventLog> EventLogs
        {
            get { return eventLogs; }
            set { eventLogs = value; }
        }

        public bool EventLogComplete
        {
            get { return eventLogComplete; }
            set { eventLogComplete = value; }
        }

        public int NumErrors
        {
            get { return numErrors; }
            set { numErrors = value; }
        }

        private List<ErrorLog> ErrorLogs
        {
            get { return errorLogs; }
            set { errorLogs = value; }
        }

        #endregion

        #region CalculatedProperties

        //Report Time In Ms
        public long DurationMs
        {
            get
            {
                // Truncates toward zero; for example, an end time 2.5 s after the start gives
                // 2500. The value is 0 until EndTime is moved past StartTime.
                return (long)EndTime.Subtract(StartTime).TotalMilliseconds;
            }
        }

        public bool HasLocation
        {
            get
            {
                return !(Location == null);
            }
        }

        public ushort EndMarker
        {
            // Always 0; WriteTo writes it as the final ushort of each record.
            get { return 0; }
        }

        public int ErrorLogCount
        {
            // Never more than MaxErrorLogs, because AddError trims the list.
            get { return ErrorLogs.Count; }
        }

        public int EventLogCount
        {
            get { return EventLogs.Count; }
        }

        #endregion

        #region Methods

        public SessionInfo()
        {
            //Initialize Default Values
            DebugLogger.Log(StringTable.ReadString(1230));

            // Can be null if the manifest element is missing.
            AppVersion = ManifestReader.ReadAppVersion();

            StartTime = DateTime.Now;

            // Makes DurationMs start at zero.
            EndTime = StartTime;
            PauseTime = 0L;

            Locale = System.Threading.Thread.CurrentThread.CurrentCulture.DisplayName;
            TimeZone = System.TimeZoneInfo.Local.DisplayName;

            NetworkStatus = ConnectionState.Unknown;

            Location = null;
            UserId = "";
            PageViewCount = 0;

            Jailbroken = -1;
            Cracked = -1;

            UserGender = ZalnoRen.Models.Gender.Unknown;

            EventLogs = new List<EventLog>();
            EventLogComplete = true;

            NumErrors = 0;
            ErrorLogs = new List<ErrorLog>();
        }

        public void ReadFrom(BinaryDataReader reader)
        {
            // Reads fields in exactly the order WriteTo writes them; any change on one side shifts
            // every field that follows.
            DebugLogger.Log(StringTable.ReadString(471));

            //Version
            reader.ReadUInt16();

            AppVersion = reader.ReadString();

            StartTime = reader.ReadTimestamp();
            // The end time is rebuilt from the stored duration rather than read as a timestamp.
            EndTime = StartTime.Add(TimeSpan.FromMilliseconds(reader.ReadInt64()));
            PauseTime = reader.ReadInt64();

            Locale = reader.ReadString();
            TimeZone = reader.ReadString();

            NetworkStatus = (ConnectionState)reader.ReadSByte();
            UserId = reader.ReadString();

            Location = reader.ReadObject<LocationParameter>();

            PageViewCount = reader.ReadInt32();

            Jailbroken = reader.ReadSByte();
            Cracked = reader.ReadSByte();

            UserGender = (ZalnoRen.Models.Gender)reader.ReadSByte();
            // The flag mirrors WriteTo. When it is false, UserBirthdate keeps whatever value the
            // instance already held.
            if (reader.ReadBoolean())
            {
                UserBirthdate = reader.ReadTimestamp();
            }

            // The counts are derived from the event logs that follow, so they are read only to
            // advance the stream.
            reader.ReadList<CountParameter>();

            // Receives the StartTime that was just restored.
            EventLogs = reader.ReadEventLogList<EventLog>(StartTime);

            EventLogComplete = reader.ReadBoolean();

            NumErrors = reader.ReadInt32();
            // NumErrors can be larger than this list's count, because older error logs were
            // trimmed.
            ErrorLogs = reader.ReadList<ErrorLog>();

            DebugLogger.Log(StringTable.ReadString(512));
        }

        public void WriteTo(BinaryDataWriter writer)
        {
            DebugLogger.Log(StringTable.ReadString(549));

            writer.Write(FormatVersion);

            writer.Write(AppVersion);

            writer.WriteTimestamp(StartTime);
            // The duration is taken between UTC values, so a local clock offset change between
            // start and end does not distort the elapsed time stored.
            writer.Write((long)EndTime.ToUniversalTime().Subtract(StartTime.ToUniversalTime()).TotalMilliseconds);
            writer.Write(PauseTime);

            writer.Write(Locale);
            writer.Write(TimeZone);

            writer.Write((sbyte)NetworkStatus);
            writer.Write(UserId);

            writer.WriteObject<LocationParameter>(Location);

            writer.Write(PageViewCount);

            writer.Write(Jailbroken);
            writer.Write(Cracked);

            writer.Write((sbyte)UserGender);
            // MinValue is the unset marker; any other birthdate is written behind a true flag.
            if (UserBirthdate != DateTime.MinValue)
            {
                writer.Write(true);
                writer.WriteTimestamp(UserBirthdate);
            }
            else
            {
                writer.Write(false);
            }

            // Counts are built at write time from the current EventLogs.
            writer.WriteList<CountParameter>(BuildEventCounts());

            writer.WriteList<EventLog>(EventLogs);
            writer.Write(EventLogComplete);

            // For example, after 15 AddError calls this writes 15, followed by only the last 10
            // logs.
            writer.Write(NumErrors);
            writer.WriteList<ErrorLog>(ErrorLogs);

            //End marker
            writer.Write(EndMarker);

            DebugLogger.Log(StringTable.ReadString(592));
        }

        /// <summary>
        /// Counts events by EventName, keeping at most MaxEventCounts distinct names; past that
        /// limit the other names are dropped. For example, 150 distinct names give 100 entries.
        /// </summary>
        private List<CountParameter> BuildEventCounts()
        {
            DebugLogger.Log(StringTable.ReadString(631));

            //Condense event logs to event counts (Save storage space)
            Dictionary<string, int> eventCountDictionary = new Dictionary<string, int>();

            foreach (var eventLog in EventLogs)
            {
                if (eventCountDictionary.ContainsKey(eventLog.EventName))
                {
                    eventCountDictionary[eventLog.EventName]++;
                }
                else
                {
                    eventCountDictionary.Add(eventLog.EventName, 1);
                }
            }

            //Cap no. of event counts
            List<CountParameter> eventCountList = new List<CountParameter>();

            // Once the cap is reached, which names are kept depends on the dictionary's
            // enumeration order.
            foreach (string eventName in eventCountDictionary.Keys)
            {
                eventCountList.Add(new CountParameter() { Name = eventName, Count = eventCountDictionary[eventName] });

                // The check runs after each Add, so the list stops at exactly MaxEventCounts
                // entries.
                if (eventCountList.Count >= MaxEventCounts)
                {
                    DebugLogger.Log(StringTable.ReadString(726) + MaxEventCounts + StringTable.ReadString(805) + eventCountDictionary.Keys.Count);
                    break;
                }
            }

            return eventCountList;
        }

        public void AddEventLog(EventLog eventLog)
        {
            // The logged position assumes the event has already been appended.
            DebugLogger.Log(StringTable.ReadString(830) + eventLog.EventName + StringTable.ReadString(867) + (EventLogs.Count + 1));

            //Reset Start Time for all late loaded events
            eventLog.SessionStartTime = StartTime;

            EventLogs.Add(eventLog);

            //Remove Old entries if limit reached
            if (EventLogs.Count > MaxEventLogs)
            {
                // Each call adds one entry, so at most one is removed. For example, the 1001st
                // event pushes out the first one and the count returns to 1000.
                DebugLogger.Log(StringTable.ReadString(890) + EventLogs[0].EventName);
                EventLogs.RemoveAt(0);
                EventLogComplete = false;
            }
        }

        public void EndTimedEvent(string eventName, List<EventParam> parameters)
        {
            DebugLogger.Log(StringTable.ReadString(967) + eventName);

            // Scans backward so the most recently added timed entry with this name is the one
            // closed. If nothing matches, nothing changes. eventName must not be null.
            for (int i = EventLogs.Count - 1; i >= 0; i--)
            {
                if (EventLogs[i].Timed && eventName.Equals(EventLogs[i].EventName))
                
                {
                    DebugLogger.Log(StringTable.ReadString(1008));

                    EventLogs[i].EndTime = DateTime.Now;
                    // The union keeps the existing parameters first, appends only new ones under
                    // EventParam's default equality, and throws if parameters is null.
                    EventLogs[i].Parameters = new List<EventParam>(EventLogs[i].Parameters.Union(parameters));

                    //Exit loop
                    return;
                }
            }
        }

        public void AddError(ErrorLog error)
        {
            // Incremented before trimming, so the total counts every error ever added.
            NumErrors++;

            DebugLogger.Log(StringTable.ReadString(1073) + error.Message + StringTable.ReadString(867) + NumErrors);

            ErrorLogs.Add(error);

            //Remove Old entries if limit reached
            if (ErrorLogs.Count > MaxErrorLogs)
            {
                // The list exceeds the cap by at most one, so removing the oldest restores ten
                // entries.
                DebugLogger.Log(StringTable.ReadString(1116) + ErrorLogs[0].Message);
                ErrorLogs.RemoveAt(0);
            }
        }

        public void SetBirthdateFromAge(int age)
        {
            // The age is subtracted in whole years from the current local time. For example, age
            // 30 in month 7 gives month 7 thirty years earlier, and a negative age gives a future
            // date.
            DateTime birthdate = DateTime.Now.AddYears(age * -1);

            // The day is forced to 1, so only the year and month are kept.
            UserBirthdate = new DateTime(birthdate.Year, birthdate.Month, 1);

            DebugLogger.Log(StringTable.ReadString(1193) + UserBirthdate.ToString());
        }

        #endregion

    }
}
