/*
 * Encodes numbers, strings, timestamps and IBinarySerializable objects to a stream in big-endian
 * byte order, and decodes them back. A reader must call the matching methods in the same order the
 * writer used. Multi-byte numbers go through BitConverter and are byte-reversed on little-endian
 * hosts. Strings and lists carry a UInt16 length prefix, objects carry a Boolean presence flag,
 * and timestamps travel as Int64 milliseconds since the Unix epoch. Object and list methods call
 * the item's WriteTo or ReadFrom, which use these same methods for their fields.
 */
using System;
using System.IO;
using System.Text;
using System.Collections.Generic;

namespace Analytics {
    class BinaryDataWriter {

        /// <summary>
        /// Every byte the class emits goes through this one BinaryWriter.
        /// </summary>
        BinaryWriter writer;
        public BinaryDataWriter(Stream stream) {
            this.writer = new BinaryWriter(stream);
        }

        public void Close() {
            // Closing the BinaryWriter also closes the stream given to the constructor.
            writer.Close();
        }
        public void Write(sbyte value) {
            // A single byte has no byte order, so no reversal is done.
            writer.Write(value);
        }
        public void Write(Boolean value) {
            // BitConverter yields one byte for a bool, so the reversal leaves it unchanged: 1 for
            // true, 0 for false.
            writer.Write(this.ReverseIfNeeded(BitConverter.GetBytes(value), BitConverter.IsLittleEndian));
        }
        public void Write(UInt16 value) {
            // For 300 (0x012C), a little-endian host gets [0x2C, 0x01] from BitConverter, and the
            // reversal writes [0x01, 0x2C].
            writer.Write(this.ReverseIfNeeded(BitConverter.GetBytes(value), BitConverter.IsLittleEndian));
        }
        public void Write(Int32 value) {
            writer.Write(this.ReverseIfNeeded(BitConverter.GetBytes(value), BitConverter.IsLittleEndian));
        }
        public void Write(Single value) {
            writer.Write(this.ReverseIfNeeded(BitConverter.GetBytes(value), BitConverter.IsLittleEndian));
        }
        public void Write(Int64 value) {
            writer.Write(this.ReverseIfNeeded(BitConverter.GetBytes(value), BitConverter.IsLittleEndian));
        }
        public void Write(Double value) {
            writer.Write(this.ReverseIfNeeded(BitConverter.GetBytes(value), BitConverter.IsLittleEndian));
        }
        public void Write(String value) {

            UTF8Encoding encoding = new UTF8Encoding();
            // Null and empty strings both write a zero length, and ReadString turns zero back into
            // null.
            if (value == null) {
                this.Write((UInt16)0);
                return;
            }

            byte[] bytes = encoding.GetBytes(value);
            // The prefix counts UTF-8 bytes, not characters, so "é" gives a length of 2.
            this.Write((UInt16)bytes.Length);
            this.writer.Write(bytes);
        }

        public void WriteTimestamp(DateTime time) {
            // Converting to UTC first makes the stored value independent of the local offset.
            DateTime universalTime = time.ToUniversalTime();

            // The cast drops fractional milliseconds, so an instant 1.5 seconds after the epoch is
            // stored as 1500.
            long milliseconds = (Int64)((universalTime.Subtract(new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc))).TotalMilliseconds);
            this.Write(milliseconds);
        }
        public void WriteObject<T>(T item) where
          T : IBinarySerializable
        {
            // The presence flag comes before the payload so that ReadObject can tell a null item
            // from a written one.
            this.Write(item != null);
            if (item != null)
                item.WriteTo(this);
        }

        public void WriteList<T>(List<T> items) where
         T : IBinarySerializable {
            // Items follow the count back to back with no per-item flag, so ReadList builds each
            // one fresh.
            this.Write((UInt16)items.Count);
            foreach (T item in items) {
                item.WriteTo(this);
            }
        }

        private byte[] ReverseIfNeeded(byte[] bytes, Boolean reverse) {
            if (reverse) {
                // Reverses in place and returns the same array, which is the new array from
                // BitConverter.
                Array.Reverse(bytes);
            }
            return bytes;
        }

    }
    /// <summary>
    /// Mirrors BinaryDataWriter: each method reads the bytes its counterpart wrote and logs the
    /// decoded value before returning it.
    /// </summary>
    class BinaryDataReader {

        BinaryReader reader;
        public BinaryDataReader(Stream stream) {
            this.reader = new BinaryReader(stream);
        }

        public sbyte ReadSByte() {
            sbyte value = this.reader.ReadSByte();
            DebugLogger.Log(DebugLogger.LogLevel.Info, string.Concat(value, StringTable.ReadString(0x1af), value.GetType(), StringTable.ReadString(0x1b2)));
            return value;
        }

        public Boolean ReadBoolean() {
            Boolean value = BitConverter.ToBoolean(this.reader.ReadBytes(1), 0);
            DebugLogger.Log(DebugLogger.LogLevel.Info, string.Concat(value, StringTable.ReadString(0x1af), value.GetType(), StringTable.ReadString(0x1b2)));
            return value;
        }

        public UInt16 ReadUInt16() {
            // On a little-endian host, bytes [0x01, 0x2C] are reversed to [0x2C, 0x01], which
            // gives 300.
            UInt16 value = BitConverter.ToUInt16(this.ReverseIfNeeded(this.reader.ReadBytes(2), BitConverter.IsLittleEndian), 0);
            DebugLogger.Log(DebugLogger.LogLevel.Info, string.Concat(value, StringTable.ReadString(0x1af), value.GetType(), StringTable.ReadString(0x1b2)));
            return value;
        }

        public Int32 ReadInt32() {
            Int32 value = BitConverter.ToInt32(this.ReverseIfNeeded(this.reader.ReadBytes(4), BitConverter.IsLittleEndian), 0);
            DebugLogger.Log(DebugLogger.LogLevel.Info, string.Concat(value, StringTable.ReadString(0x1af), value.GetType(), StringTable.ReadString(0x1b2)));
            return value;
        }

        public Single ReadSingle() {
            Single value = BitConverter.ToSingle(this.ReverseIfNeeded(this.reader.ReadBytes(4), BitConverter.IsLittleEndian), 0);
            DebugLogger.Log(DebugLogger.LogLevel.Info, string.Concat(value, StringTable.ReadString(0x1af), value.GetType(), StringTable.ReadString(0x1b2)));
            return value;
        }

        public Int64 ReadInt64() {
            Int64 value = BitConverter.ToInt64(this.ReverseIfNeeded(this.reader.ReadBytes(8), BitConverter.IsLittleEndian), 0);
            DebugLogger.Log(DebugLogger.LogLevel.Info, string.Concat(value, StringTable.ReadString(0x1af), value.GetType(), StringTable.ReadString(0x1b2)));
            return value;
        }

        public Double ReadDouble() {
            Double value = BitConverter.ToDouble(this.ReverseIfNeeded(this.reader.ReadBytes(8), BitConverter.IsLittleEndian), 0);
            DebugLogger.Log(DebugLogger.LogLevel.Info, string.Concat(value, StringTable.ReadString(0x1af), value.GetType(), StringTable.ReadString(0x1b2)));
            return value;
        }

        public String ReadString() {
            String value = null;
            UTF8Encoding encoding = new UTF8Encoding();
            UInt16 length = this.ReadUInt16();
            // A zero length reads no payload and returns null.
            if (length > 0) {
                value = new String(encoding.GetChars(this.reader.ReadBytes(length)));
            }
            DebugLogger.Log(DebugLogger.LogLevel.Info, value + StringTable.ReadString(0x1b5));
            return value;
        }
        public DateTime ReadTimestamp() {
            Int64 milliseconds = this.ReadInt64();
            // The result is in local time, so a round trip keeps the instant but not the Kind
            // passed to WriteTimestamp.
            DateTime time = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc).Add(TimeSpan.FromMilliseconds(milliseconds)).ToLocalTime();
            DebugLogger.Log(DebugLogger.LogLevel.Info, string.Concat(time, StringTable.ReadString(0x1af), time.GetType(), StringTable.ReadString(0x1b2)));
            return time;

        }
        public T ReadObject<T>() where
          T : IBinarySerializable, new()
        {
            // When the flag is false, nothing more is consumed and default(T) is returned, which
            // is null for reference types.
            if (this.ReadBoolean()) {
                T item = new T();
                item.ReadFrom(this);
                return item;
            }
            return default(T);
        }

        public List<T> ReadList<T>() where
            T : IBinarySerializable, new() {
            List<T> items = new List<T>();
            // The UInt16 count widens to Int32, so it runs from 0 to 65535.
            Int32 count = this.ReadUInt16();
            for (Int32 i = 0; i < count; i++) {
                T item = new T();
                item.ReadFrom(this);
                items.Add(item);
            }
            return items;
        }

        /// <summary>
        /// Each event log's SessionStartTime is set before ReadFrom runs, so ReadFrom sees that
        /// value while it reads.
        /// </summary>
        public List<T> ReadEventLogList<T>(DateTime sessionStartTime) where
            T : EventLog, new() {
            List<T> items = new List<T>();
            // The count prefix has the same UInt16 format as the one WriteList writes.
            Int32 count = this.ReadUInt16();
            for (Int32 i = 0; i < count; i++) {
                T item = new T();
                item.SessionStartTime = sessionStartTime;
                item.ReadFrom(this);
                items.Add(item);
            }
            return items;
        }

        private byte[] ReverseIfNeeded(byte[] bytes, Boolean reverse) {
            // Same in-place reversal as the writer's, applied to the array from ReadBytes before
            // BitConverter decodes it.
            if (reverse) {
                Array.Reverse(bytes);
            }
            return bytes;
        }
    }
}
