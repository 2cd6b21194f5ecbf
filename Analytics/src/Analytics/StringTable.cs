using System.IO;
using System.Reflection;
using System.Text;

namespace Analytics
{
    /// <summary>
    /// Reads length-prefixed strings from the embedded string table
    /// </summary>
    internal class StringTable
    {
        /// <summary>
        /// the raw bytes of the string table, loaded on first use
        /// </summary>
        internal static byte[] stringTable;

        /// <summary>
        /// Read the string stored at the given offset of the table
        /// </summary>
        /// <param name="index">offset of the string entry</param>
        /// <returns>the stored string, or an empty string if its length is zero</returns>
        internal static string ReadString(int index)
        {
            // The table is loaded from the embedded resource on first call and kept for the life
            // of the process.
            if (stringTable == null)
            {
                string resourceName = "ZalnoRenZalnoRen";
                Stream resourceStream = Assembly.GetExecutingAssembly().GetManifestResourceStream(resourceName);
                stringTable = ResourceReader.ReadResource(resourceStream);
            }

            int length = 0;
            // Length prefix: top bit clear means one byte (0 to 127). Top bits 10 mean two bytes
            // with a 14-bit big-endian length, so 0x81 0x02 gives 258. Top bits 11 mean four bytes
            // with a 30-bit length.
            if ((stringTable[index] & 128) == 0)
            {
                length = stringTable[index];
                index++;
            }
            else if ((stringTable[index] & 64) == 0)
            {
                length = (stringTable[index] & ~128) << 8;
                length |= stringTable[index + 1];
                index += 2;
            }
            else
            {
                length = (stringTable[index] & ~192) << 24;
                length |= stringTable[index + 1] << 16;
                length |= stringTable[index + 2] << 8;
                length |= stringTable[index + 3];
                index += 4;
            }

            if (length < 1)
            {
                return string.Empty;
            }

            // The length counts bytes, not characters; UTF-16 uses two bytes per character.
            string text = Encoding.Unicode.GetString(stringTable, index, length);
            // Interning makes repeated reads of one entry share a single instance.
            return string.Intern(text);
        }
    }
}
