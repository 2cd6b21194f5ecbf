using System;
using System.Collections.Generic;
using System.IO;
using System.IO.IsolatedStorage;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using Analytics;
using Microsoft.Phone.Shell;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ZalnoRen.Tests
{
    /// <summary>
    /// What the tests share: the phone's application service (the Api hooks the first one), and a
    /// collection server on the address of the string table that records each report.
    /// </summary>
    internal static class TestPhone
    {
        public const string Key = "test-key";
        public static readonly PhoneApplicationService Service;
        public static readonly List<byte[]> Reports = new List<byte[]>();
        public static HttpStatusCode Answer = HttpStatusCode.OK;

        static TestPhone()
        {
            Directory.SetCurrentDirectory(AppContext.BaseDirectory);
            // Each test run keeps its own isolated storage: both test hosts would share one otherwise.
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", AppContext.BaseDirectory);
            using (var store = IsolatedStorageFile.GetUserStoreForApplication())
            {
                store.Remove();
            }
            Service = new PhoneApplicationService();
            var listener = new HttpListener();
            listener.Prefixes.Add(StringTable.ReadString(1656) + "/");
            listener.Start();
            Task.Run(() =>
            {
                while (true)
                {
                    var context = listener.GetContext();
                    var body = new MemoryStream();
                    context.Request.InputStream.CopyTo(body);
                    // Another test process's app may post here too: only this test's key counts.
                    if (Storage.ConvertBytesToObject<SessionReport>(body.ToArray()).APIKey == Key)
                    {
                        lock (Reports) Reports.Add(body.ToArray());
                    }
                    context.Response.StatusCode = (int)Answer;
                    context.Response.Close();
                }
            });
        }

        /// <summary>
        /// No session running, no upload under way, nothing stored, nothing received.
        /// </summary>
        public static void Reset()
        {
            Answer = HttpStatusCode.OK;
            SessionSettings.UploadDelaySeconds = 0;
            Thread.Sleep(100);
            WaitFor(UploaderIdle);
            SessionSettings.CurrentSessionId = "";
            foreach (var name in StoredSessions())
            {
                SessionStore.DeleteSession(name);
            }
            lock (Reports) Reports.Clear();
        }

        public static string[] StoredSessions()
        {
            return SessionStore.ReadSessions().Select(session => session.SessionId).ToArray();
        }

        /// <summary>
        /// The index-th report that reached the server, once it has.
        /// </summary>
        public static SessionReport Report(int index)
        {
            WaitFor(() => { lock (Reports) return Reports.Count > index; });
            lock (Reports) return Storage.ConvertBytesToObject<SessionReport>(Reports[index]);
        }

        public static bool UploaderIdle()
        {
            var field = typeof(ReportUploader).GetField("lastUploadTime", BindingFlags.NonPublic | BindingFlags.Instance);
            return (DateTime)field.GetValue(ReportUploader.Instance) == DateTime.MinValue;
        }

        public static void WaitFor(Func<bool> condition)
        {
            var deadline = DateTime.Now.AddSeconds(10);
            while (!condition())
            {
                Assert.True(DateTime.Now < deadline, "timed out");
                Thread.Sleep(20);
            }
        }
    }
}
