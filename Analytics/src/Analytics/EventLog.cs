namespace Analytics
{
    using System;
    using System.Collections.Generic;

    /// <summary>
    /// One event that the app logged: its name, its parameters, and when it started and ended.
    /// Times are serialized relative to one another, so SessionStartTime must be set before
    /// ReadFrom or WriteTo is called.
    /// </summary>
    internal class EventLog : IBinarySerializable
    {
        private const int MaxEventNameLength = 0xff;
        private const int MaxParameters = 10;
        private string eventName;
        private List<EventParam> parameters;
        private DateTime sessionStartTime;
        private DateTime startTime;
        private DateTime endTime;
        private bool timed;

        public EventLog() : this("", false, new List<EventParam>())
        {
        }

        public EventLog(string eventName, bool timed, List<EventParam> parameters)
        {
            this.SessionStartTime = DateTime.MinValue;
            this.StartTime = DateTime.Now;
            // An untimed event has zero duration from the start; a timed one stays open until
            // EndTime is set.
            this.EndTime = timed ? DateTime.MinValue : this.StartTime;
            this.EventName = eventName;
            this.Timed = timed;
            this.Parameters = parameters ?? new List<EventParam>();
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

        public string EventName
        {
            get => 
                this.eventName;
            set
            {
                // Names longer than 255 characters are cut to their first 255; null is stored as is.
                if ((value != null) && (value.Length > MaxEventNameLength))
                {
                    value = value.Substring(0, MaxEventNameLength);
                }
                this.eventName = value;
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

        public List<EventParam> Parameters
        {
            get => 
                this.parameters;
            set
            {
                // A null list becomes empty, and entries past the tenth are dropped from the given
                // list itself.
                this.parameters = value ?? new List<EventParam>();
                if (this.parameters.Count > MaxParameters)
                {
                    this.parameters.RemoveRange(MaxParameters, this.parameters.Count - MaxParameters);
                }
            }
        }

        public void ReadFrom(BinaryDataReader reader)
        {
            this.EventName = reader.ReadString();
            this.Parameters = reader.ReadList<EventParam>();
            // Offsets are applied in UTC and converted back to local time, so a stored 1500 means
            // 1.5 s after SessionStartTime.
            this.StartTime = this.SessionStartTime.ToUniversalTime().Add(TimeSpan.FromMilliseconds((double) reader.ReadInt64())).ToLocalTime();
            // EndTime is read as an offset from StartTime, which must therefore be restored first.
            this.EndTime = this.StartTime.ToUniversalTime().Add(TimeSpan.FromMilliseconds((double) reader.ReadInt64())).ToLocalTime();
        }

        public void WriteTo(BinaryDataWriter writer)
        {
            writer.Write(this.EventName);
            writer.WriteList(this.Parameters);
            // Field order must match ReadFrom: name, parameters, start offset, then duration, both in
            // whole milliseconds.
            writer.Write((long) this.StartTime.ToUniversalTime().Subtract(this.SessionStartTime.ToUniversalTime()).TotalMilliseconds);
            writer.Write((long) this.EndTime.ToUniversalTime().Subtract(this.StartTime.ToUniversalTime()).TotalMilliseconds);
        }
    }
}
