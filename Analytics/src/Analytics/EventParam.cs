using System.Linq;
using System.IO;
using ZalnoRen.Models;

namespace Analytics
{
    /// <summary>
    /// reads / writes name value pairs
    /// </summary>
    internal class EventParam : Parameter,
        IBinarySerializable
    {
        //parameterless since we don't have reflection
        //this is for serialization
        public EventParam()
        {

        }


        /// <summary>
        /// Copies through the property setters, so the 255-character cap is applied again. It has
        /// no effect on values already capped.
        /// </summary>
        public EventParam(Parameter parameter)
        {
            this.Name = parameter.Name;
            this.Value = parameter.Value;
        }



        #region IBinarySerializable Members

        /// <summary>
        /// Populate instance values from a binary stream
        /// </summary>
        /// <param name="reader">The binary stream to read from</param>
        /// <exception cref="IOException">If something goes wrong</exception>
        public void ReadFrom(BinaryDataReader reader)
        {
            // Fields are read positionally, name then value, and must match the order in WriteTo.
            Name = reader.ReadString();
            Value = reader.ReadString();
        }


        /// <summary>
        /// Writes instance data to a binary stream (serialization)
        /// </summary>
        /// <param name="writer">the stream to write to</param>
        /// <exception cref="IOException">if something goes wrong</exception>
        public void WriteTo(BinaryDataWriter writer)
        {
            // Name is written before value; ReadFrom relies on this order.
            writer.Write(Name);
            writer.Write(Value);
        }

        #endregion
    }
}
