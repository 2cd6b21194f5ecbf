// Stand-in for the Windows Phone 7 SDK's IsolatedStorageSettings: the app's key/value settings, kept in
// a file of the app's isolated storage (real .NET) so that they outlive the process.
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Xml.Linq;

namespace System.IO.IsolatedStorage
{
  public sealed class IsolatedStorageSettings
  {
    private const string FileName = "__ApplicationSettings.xml";
    private static IsolatedStorageSettings applicationSettings;
    private readonly Dictionary<string, object> values = new Dictionary<string, object>();

    public static IsolatedStorageSettings ApplicationSettings
    {
      get { return applicationSettings ?? (applicationSettings = new IsolatedStorageSettings()); }
    }

    private IsolatedStorageSettings()
    {
      using (var store = IsolatedStorageFile.GetUserStoreForApplication())
      {
        if (!store.FileExists(FileName)) return;
        using (var stream = store.OpenFile(FileName, FileMode.Open, FileAccess.Read))
        {
          foreach (var entry in XElement.Load(stream).Elements("Setting"))
          {
            // On reload, this stub rebuilds only DateTime values and types that Convert.ChangeType
            // can make from invariant text, while the phone's class keeps any value its data
            // contract serializer can handle.
            var type = Type.GetType((string)entry.Attribute("Type"));
            var text = entry.Value;
            values[(string)entry.Attribute("Key")] = type == typeof(DateTime)
              ? DateTime.Parse(text, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind)
              : Convert.ChangeType(text, type, CultureInfo.InvariantCulture);
          }
        }
      }
    }

    /// <summary>
    /// A missing key throws KeyNotFoundException, as on the phone.
    /// </summary>
    public object this[string key]
    {
      get { lock (values) return values[key]; }
      set { lock (values) values[key] = value; }
    }

    public void Add(string key, object value)
    {
      lock (values) values.Add(key, value);
    }

    public void Save()
    {
      var root = new XElement("Settings");
      lock (values)
      {
        foreach (var pair in values)
        {
          var text = pair.Value is DateTime time
            ? time.ToString("o", CultureInfo.InvariantCulture)
            : Convert.ToString(pair.Value, CultureInfo.InvariantCulture);
          root.Add(new XElement("Setting", new XAttribute("Key", pair.Key),
            new XAttribute("Type", pair.Value.GetType().FullName), text));
        }
      }
      using (var store = IsolatedStorageFile.GetUserStoreForApplication())
      using (var stream = store.CreateFile(FileName))
      {
        root.Save(stream);
      }
    }
  }
}
