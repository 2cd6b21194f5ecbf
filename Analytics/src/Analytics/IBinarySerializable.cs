namespace Analytics
{
    /// <summary>
    /// An object that writes its fields to, and reads them back from, the big-endian binary form of
    /// BinaryDataWriter and BinaryDataReader, in the same order.
    /// </summary>
    internal interface IBinarySerializable
    {
        void ReadFrom(BinaryDataReader reader);

        void WriteTo(BinaryDataWriter writer);
    }
}
