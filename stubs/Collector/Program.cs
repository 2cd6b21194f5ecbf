// Stand-in for the analytics collection server: listens on this machine at the address that the
// analytics library posts to, reads each report (big-endian, as the library's BinaryDataWriter writes
// it), prints what it read, and answers 200 for a report with an API key, 400 otherwise.
using System;
using System.IO;
using System.Net;
using System.Text;

// Report.Read takes the body field by field in one fixed order, printing some fields and skipping
// others, with each time as Unix milliseconds and each string as a two-byte length then UTF-8
// bytes; it stops at the session count, and a short read gives 400.
const string Address = "http://localhost:8765/report/";
var listener = new HttpListener();
listener.Prefixes.Add(Address);
listener.Start();
Console.WriteLine("collecting reports at " + Address);

while (true)
{
  var context = listener.GetContext();
  var body = new MemoryStream();
  context.Request.InputStream.CopyTo(body);
  body.Position = 0;
  int status;
  try
  {
    Console.WriteLine(Report.Read(new BinaryReader(body)));
    status = 200;
  }
  catch (Exception e) when (e is EndOfStreamException || e is InvalidDataException)
  {
    Console.WriteLine("refused a body of " + body.Length + " bytes: " + e.Message);
    status = 400;
  }
  context.Response.StatusCode = status;
  context.Response.Close();
}

static class Report
{
  public static string Read(BinaryReader reader)
  {
    var text = new StringBuilder("report");
    text.Append(" protocol " + UInt16(reader));
    UInt16(reader);
    Int64(reader);
    UInt16(reader);
    UInt16(reader);
    UInt16(reader);
    text.Append(", sent " + Time(reader));
    var apiKey = String(reader);
    if (string.IsNullOrEmpty(apiKey))
      throw new InvalidDataException("no API key");
    text.Append(", API key " + apiKey);
    text.Append(", app version " + String(reader));
    UInt16(reader);
    text.Append(", device " + String(reader));
    text.Append(", first run " + Time(reader));
    text.Append(", session start " + Time(reader));
    int properties = UInt16(reader);
    for (int i = 0; i < properties; i++)
      text.Append(Environment.NewLine + "  " + String(reader) + " = " + String(reader));
    text.Append(Environment.NewLine + "  sessions: " + UInt16(reader));
    return text.ToString();
  }

  static byte[] BigEndian(BinaryReader reader, int count)
  {
    var bytes = reader.ReadBytes(count);
    if (bytes.Length < count)
      throw new EndOfStreamException("the report ends early");
    if (BitConverter.IsLittleEndian)
      Array.Reverse(bytes);
    return bytes;
  }

  static ushort UInt16(BinaryReader reader) => BitConverter.ToUInt16(BigEndian(reader, 2), 0);

  static long Int64(BinaryReader reader) => BitConverter.ToInt64(BigEndian(reader, 8), 0);

  static string Time(BinaryReader reader) => DateTimeOffset.FromUnixTimeMilliseconds(Int64(reader)).ToString("u");

  static string String(BinaryReader reader)
  {
    int length = UInt16(reader);
    var bytes = reader.ReadBytes(length);
    if (bytes.Length < length)
      throw new EndOfStreamException("a string ends early");
    return Encoding.UTF8.GetString(bytes);
  }
}
