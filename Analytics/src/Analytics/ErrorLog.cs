/*
 * Holds one logged error and writes or reads its four values as binary in a fixed order (id,
 * message, class name, timestamp), so reading must take them back in that same order.
 */
namespace Analytics
{
    using System;

    /// <summary>
    /// One error that the app logged: its id, message, the class that logged it and when.
    /// </summary>
    internal class ErrorLog : IBinarySerializable
    {
        public ErrorLog()
        {
        }

        public ErrorLog(string errorId, string message, string className, DateTime timeStamp)
        {
            this.ErrorId = errorId;
            this.Message = message;
            this.ClassName = className;
            this.TimeStamp = timeStamp;
        }

        public string ErrorId { get; set; }

        public string Message { get; set; }

        public string ClassName { get; set; }

        public DateTime TimeStamp { get; set; }

        /// <summary>
        /// Reads the fields in exactly the order WriteTo writes them; changing one order without
        /// the other would misread every stored error.
        /// </summary>
        public void ReadFrom(BinaryDataReader reader)
        {
            this.ErrorId = reader.ReadString();
            this.Message = reader.ReadString();
            this.ClassName = reader.ReadString();
            this.TimeStamp = reader.ReadTimestamp();
        }

        public void WriteTo(BinaryDataWriter writer)
        {
            writer.Write(this.ErrorId);
            writer.Write(this.Message);
            writer.Write(this.ClassName);
            // The timestamp is written last, which is why the tests can find its eight bytes at
            // the very end of the encoding.
            writer.WriteTimestamp(this.TimeStamp);
        }
    }
}
