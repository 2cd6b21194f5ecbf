namespace Analytics
{
    /// <summary>
    /// The kind of network the session runs on; written as an sbyte.
    /// </summary>
    internal enum ConnectionState : sbyte
    {
        WiFi,
        Mobile,
        NotConnected,
        Unknown,
        Connected
    }
}
