using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using Microsoft.Phone.Shell;
using System.IO.IsolatedStorage;
using ZalnoRen.Models;

namespace Analytics
{
    /// <summary>
    /// Session report data for the current instance of the agent
    /// </summary>
    internal class SessionReport : IBinarySerializable
    {
        /// <summary>
        /// Header constants returned by the properties below and written by WriteTo. Their order
        /// and types form the stream layout that ReadFrom consumes.
        /// </summary>
        private const int ProtocolVersionValue = 15;

        private const int ReservedFlagsValue = 0;

        private const long ReservedLongValue = 0;

        private const ushort MinimumProtocolVersion = 0;

        private const ushort RecordKindValue = 2;

        private const int ReservedFlagBValue = 0;

        private const int HeaderKindValue = 9;

        /// <summary>
        /// time when this object is created
        /// </summary>
        private DateTime timeStamp;

        /// <summary>
        /// Agent API Key
        /// </summary>
        private string apiKey;

        /// <summary>
        /// The phone app version number
        /// </summary>
        private string appVersion;

        /// <summary>
        /// the device identifier
        /// </summary>
        private string deviceId;

        /// <summary>
        /// time this data was created
        /// </summary>
        private DateTime initialTimeStamp;

        /// <summary>
        /// this session began
        /// </summary>
        private DateTime sessionTimeStamp;

        /// <summary>
        /// the properties provided by the app for this session
        /// </summary>
        private List<StringParameter> properties;

        /// <summary>
        /// the previously recorded sessions
        /// </summary>
        private List<SessionInfo> sessions;

        /// <summary>
        /// initialize with default values
        /// </summary>
        public SessionReport()
        {
            // Parameterless constructor for deserialization. The lists start empty so the instance
            // is usable before ReadFrom replaces them.
            DebugLogger.Log(StringTable.ReadString(250));
            Properties = new List<StringParameter>();
            Sessions = new List<SessionInfo>();

        }

        /// <summary>
        /// Construct a new object
        /// </summary>
        /// <param name="key">the API key</param>
        /// <param name="version">the version of this application</param>
        /// <param name="timestamp">the timestamp</param>
        /// <param name="parameters">the collection of parameters sent to us by the app</param>
        /// <param name="previousSessions">the set of previous sessions</param>
        public SessionReport(string key, 
            string version,
            DateTime timestamp, 
            List<StringParameter> parameters, 
            List<SessionInfo> previousSessions)
        {
            DebugLogger.Log(StringTable.ReadString(311));
            // TimeStamp is the local time at construction.
            TimeStamp = DateTime.Now;
            APIKey = key;
            AppVersion = version;
            // The identifier is built once per report by CreateDeviceId.
            DeviceId = CreateDeviceId();
            InitialTimeStamp = SessionSettings.InitialTimeStamp;
            // The start time of the last listed session, taken as the most recent. It is
            // DateTime.MinValue when the list is null or empty.
            SessionTimeStamp = previousSessions == null || previousSessions.Count <= 0 ?
                DateTime.MinValue : previousSessions[previousSessions.Count - 1].StartTime;
            // Both lists are stored by reference, so later changes by the caller show up in the
            // report. Properties may be null here, unlike after the parameterless constructor.
            Properties = parameters;
            Sessions = previousSessions;

            // When no initial time stamp is stored, the session time is used instead, which can
            // itself be DateTime.MinValue.
            if (InitialTimeStamp == DateTime.MinValue)
            {
                InitialTimeStamp = SessionTimeStamp;
            }
        }

        #region Header fields
        /// <summary>
        /// Gets the protocol version
        /// </summary>
        public ushort ProtocolVersion
        {
            get
            {
                return ProtocolVersionValue;
            }
        }
        public ushort ReservedFlags
        {
            get
            {
                return ReservedFlagsValue;
            }
        }
        public long ReservedLong
        {
            get
            {
                return ReservedLongValue;
            }
        }
        public ushort ReservedFlagB
        {
            get
            {
                return ReservedFlagBValue;
            }
        }
        public ushort HeaderKind
        {
            get
            {
                return HeaderKindValue;
            }
        }
        public ushort RecordKind
        {
            get
            {
                return RecordKindValue;
            }
        }
        #endregion

        /// <summary>
        /// Get the timestamp for this configuration
        /// </summary>
        public DateTime TimeStamp
        {
            get
            {
                return timeStamp;
            }

            private set
            {

                timeStamp = value;
            }
        }

        /// <summary>
        /// Get the API key
        /// </summary>
        public string APIKey
        {
            get
            {
                return apiKey;
            }

            private set
            {

                apiKey = value;
            }
        }

        /// <summary>
        /// Get the application version
        /// </summary>
        public string AppVersion
        {
            get
            {
                return appVersion;
            }

            private set
            {
                appVersion = value;
            }
        }

        /// <summary>
        /// Reserved trailing header value, always zero
        /// </summary>
        public ushort ReservedTrailer
        {
            get
            {
                return 0;
            }
        }

        /// <summary>
        /// The device identifier
        /// </summary>
        public string DeviceId
        {
            get
            {
                return deviceId;
            }

            private set
            {
                deviceId = value;
            }
        }

        /// <summary>
        /// The initial time stamp for this config
        /// </summary>
        public DateTime InitialTimeStamp
        {
            get
            {
                return initialTimeStamp;
            }

            private set
            {

                initialTimeStamp = value;
            }
        }

        /// <summary>
        /// The time stamp for the current session
        /// </summary>
        public DateTime SessionTimeStamp
        {
            get
            {
                return sessionTimeStamp;
            }

            private set
            {
                sessionTimeStamp = value;
            }
        }

        /// <summary>
        /// the parameters passed within this session by the app
        /// </summary>
        public List<StringParameter> Properties
        {
            get
            {
                return properties;
            }

            private set
            {

                properties = value;
            }
        }

        /// <summary>
        /// A collection of sessions in this configuration
        /// </summary>
        public List<SessionInfo> Sessions
        {
            get
            {
                return sessions;
            }

            private set
            {

                sessions = value;
            }
        }

        #region IBinarySerializable Members
        /// <summary>
        /// Populate instance values from a binary stream
        /// </summary>
        /// <param name="reader">The binary stream to read from</param>
        /// <exception cref="IOException">If something goes wrong</exception>
        public void ReadFrom(BinaryDataReader reader)
        {
            // Every field is read positionally, so order and types must mirror WriteTo exactly.
            DebugLogger.Log(StringTable.ReadString(1));
            // The header values are read only to advance the stream; none of them is checked or
            // kept.
            reader.ReadUInt16(); // ProtocolVersion
            reader.ReadUInt16(); // ReservedFlags
            reader.ReadInt64(); // ReservedLong
            reader.ReadUInt16(); // ReservedFlagB
            reader.ReadUInt16(); // HeaderKind
            reader.ReadUInt16(); // RecordKind

            TimeStamp = reader.ReadTimestamp();
            APIKey = reader.ReadString();
            AppVersion = reader.ReadString();

            // This value occupies the slot that WriteTo fills with ReservedTrailer, and it is
            // discarded.
            reader.ReadUInt16();

            DeviceId = reader.ReadString();
            InitialTimeStamp = reader.ReadTimestamp();
            SessionTimeStamp = reader.ReadTimestamp();
            // Both lists are replaced wholesale by what the stream holds.
            Properties = reader.ReadList<StringParameter>();
            Sessions = reader.ReadList<SessionInfo>();
            DebugLogger.Log(StringTable.ReadString(52));
        }

        /// <summary>
        /// Writes instance data to a binary stream (serialization)
        /// </summary>
        /// <param name="writer">the stream to write to</param>
        /// <exception cref="IOException">if something goes wrong</exception>
        public void WriteTo(BinaryDataWriter writer)
        {
            DebugLogger.Log(StringTable.ReadString(99));
            // Header layout by type: ushort, ushort, long, ushort, ushort, ushort. ReadFrom
            // consumes the same six values in this order.
            writer.Write(ProtocolVersion);
            writer.Write(ReservedFlags);
            writer.Write(ReservedLong);
            writer.Write(ReservedFlagB);
            writer.Write(HeaderKind);
            writer.Write(RecordKind);
            writer.WriteTimestamp(TimeStamp);
            writer.Write(APIKey);
            writer.Write(AppVersion);
            // Sits between the app version and the device identifier, matching the slot ReadFrom
            // reads and discards.
            writer.Write(ReservedTrailer);
            writer.Write(DeviceId);
            writer.WriteTimestamp(InitialTimeStamp);
            writer.WriteTimestamp(SessionTimeStamp);
            writer.WriteList<StringParameter>(Properties);
            writer.WriteList<SessionInfo>(Sessions);
            DebugLogger.Log(StringTable.ReadString(152));
        }
        #endregion

        /// <summary>
        /// Get a device identifier based on some device information
        /// It is up to the operator of back-end infrastructure to guarantee its uniqueness. 
        /// </summary>
        /// <returns>a device identifier based on device properties</returns>
        private static string CreateDeviceId()
        {
            // gather all necessary data
            string identifier = StringTable.ReadString(201);
            StringParameter property;

            // A non-empty user property value is appended to the base identifier. Without one, the
            // base identifier alone is returned and the fallback is logged.
            if (ExtendedPropertyReader.TryGetUserProperty(StringTable.ReadString(208), 
                out property)) {

                if (property != null)
                {
                    if (!string.IsNullOrEmpty(property.Value))
                    {
                        return identifier + property.Value;
                    }
                }
            }
            DebugLogger.Log(StringTable.ReadString(217) + identifier);
            return identifier;

        }
    }
}
