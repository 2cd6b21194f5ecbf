using System.IO;

namespace Analytics
{
    /// <summary>
    /// Reads the contents of an embedded resource
    /// </summary>
    internal class ResourceReader
    {
        /// <summary>
        /// Read a resource whose first byte holds flags; when flag value 4 is set the
        /// remaining bytes are stored inverted
        /// </summary>
        /// <param name="stream">the resource stream</param>
        /// <returns>the resource bytes after the flag byte</returns>
        internal static byte[] ReadResource(Stream stream)
        {
            byte flags = (byte)stream.ReadByte();
            // The buffer leaves out the flag byte already consumed, and reading Length needs a
            // seekable stream.
            byte[] data = new byte[stream.Length - 1L];
            stream.Read(data, 0, data.Length);
            // When flag value 4 is set, every byte is bitwise inverted, so 0x3C becomes 0xC3.
            // Inverting again restores the stored form.
            if ((flags & 4) != 0)
            {
                for (int i = 0; i < data.Length; i++)
                {
                    data[i] = (byte)~data[i];
                }
            }
            return data;
        }
    }
}
