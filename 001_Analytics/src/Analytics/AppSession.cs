namespace Analytics
{
    using System;
    using System.Collections.Generic;

    /// <summary>
    /// Times are serialized relative to one another, so SessionStartTime must be set before
    /// ReadFrom or WriteTo is called.
    /// </summary>
    internal class AppSession : IBinarySerializable
    {
        private const int MaxSessionIdLength = 0xff;
        private const int MaxEvents = 10;
        private string sessionId;
        private List<EventParam> events;
        private DateTime sessionStartTime;
        private DateTime startTime;
        private DateTime endTime;
        private bool timed;

        public AppSession() : this("", false, new List<EventParam>())
        {
        }

        public AppSession(string sessionId, bool timed, List<EventParam> events)
        {
            this.SessionStartTime = DateTime.MinValue;
            this.StartTime = DateTime.Now;
            // An untimed session has zero duration from the start; a timed one stays open until
            // EndTime is set.
            this.EndTime = timed ? DateTime.MinValue : this.StartTime;
            this.SessionId = sessionId;
            this.Timed = timed;
            this.Events = events ?? new List<EventParam>();
        }

        public DateTime SessionStartTime
        {
            get => 
                this.sessionStartTime;
            set => 
                this.sessionStartTime = value;
        }

        public DateTime StartTime
        {
            get => 
                this.startTime;
            set => 
                this.startTime = value;
        }

        public DateTime EndTime
        {
            get => 
                this.endTime;
            set => 
                this.endTime = value;
        }

        public string SessionId
        {
            get => 
                this.sessionId;
            set
            {
                // Ids longer than 255 characters are cut to their first 255; null is stored as is.
                if ((value != null) && (value.Length > MaxSessionIdLength))
                {
                    value = value.Substring(0, MaxSessionIdLength);
                }
                this.sessionId = value;
            }
        }

        public bool Timed
        {
            get => 
                this.timed;
            set => 
                this.timed = value;
        }

        public long DurationMilliseconds
        {
            get
            {
                // An unset or earlier EndTime yields 0 rather than a negative duration.
                if (this.EndTime > this.StartTime)
                {
                    return (long) this.EndTime.Subtract(this.StartTime).TotalMilliseconds;
                }
                return 0L;
            }
        }

        public List<EventParam> Events
        {
            get => 
                this.events;
            set
            {
                // A null list becomes empty, and entries past the tenth are dropped from the given
                // list itself.
                this.events = value ?? new List<EventParam>();
                if (this.events.Count > MaxEvents)
                {
                    this.events.RemoveRange(MaxEvents, this.events.Count - MaxEvents);
                }
            }
        }

        public void ReadFrom(BinaryDataReader reader)
        {
            this.SessionId = reader.ReadString();
            this.Events = reader.ReadList<EventParam>();
            // Offsets are applied in UTC and converted back to local time, so a stored 1500 means
            // 1.5 s after SessionStartTime.
            this.StartTime = this.SessionStartTime.ToUniversalTime().Add(TimeSpan.FromMilliseconds((double) reader.ReadInt64())).ToLocalTime();
            // EndTime is read as an offset from StartTime, which must therefore be restored first.
            this.EndTime = this.StartTime.ToUniversalTime().Add(TimeSpan.FromMilliseconds((double) reader.ReadInt64())).ToLocalTime();
        }

        public void WriteTo(BinaryDataWriter writer)
        {
            writer.Write(this.SessionId);
            writer.WriteList(this.Events);
            // Field order must match ReadFrom: id, events, start offset, then duration, both in
            // whole milliseconds.
            writer.Write((long) this.StartTime.ToUniversalTime().Subtract(this.SessionStartTime.ToUniversalTime()).TotalMilliseconds);
            writer.Write((long) this.EndTime.ToUniversalTime().Subtract(this.StartTime.ToUniversalTime()).TotalMilliseconds);
        }
    }
}
