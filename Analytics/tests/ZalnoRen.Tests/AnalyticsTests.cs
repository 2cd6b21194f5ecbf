/*
 * Tests the analytics library from the outside. The tests cover sessions stored and read back byte
 * for byte, the string table's entries, and how deactivation and closing pause, end and upload
 * sessions. They also check how the continue time decides between resuming and starting anew, and
 * how API calls reach the uploaded session. xUnit makes a new instance for each test, so the
 * constructor resets TestPhone before every one. Uploads are checked through the reports TestPhone
 * collects, and stored sessions through its listing. The tests wait wherever storing happens in
 * the background.
 */
using System;
using System.Buffers.Binary;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Threading;
using Analytics;
using Microsoft.Phone.Info;
using ZalnoRen.Models;
using Xunit;

namespace ZalnoRen.Tests
{
    public class AnalyticsTests
    {
        public AnalyticsTests()
        {
            TestPhone.Reset();
        }

        private static List<EventLog> EventLogs(SessionInfo session)
        {
            // EventLogs is not public, so it is read by reflection; the cast fails if the
            // property's type changes.
            var property = typeof(SessionInfo).GetProperty("EventLogs", BindingFlags.NonPublic | BindingFlags.Instance);
            return (List<EventLog>)property.GetValue(session);
        }

        private static byte[] Bytes(IBinarySerializable item)
        {
            // Serializes into memory so that two objects can be compared by their exact encoding.
            var stream = new MemoryStream();
            item.WriteTo(new BinaryDataWriter(stream));
            return stream.ToArray();
        }

        [Fact]
        public void StoredSessionReadsBackTheSame()
        {
            var session = new SessionInfo { UserId = "user", UserGender = Gender.Female, PageViewCount = 3 };
            session.Location = new LocationParameter(35.5, 139.25, 10f);
            session.SetBirthdateFromAge(30);
            session.AddEventLog(new EventLog("plain", false, new List<EventParam> { new EventParam(new Parameter("key", "value")) }));
            session.AddEventLog(new EventLog("timed", true, null));
            // The pause makes the timed event's duration at least 20 ms, which is checked after
            // the read.
            Thread.Sleep(20);
            session.EndTimedEvent("timed", new List<EventParam> { new EventParam(new Parameter("result", "ok")) });
            session.AddError(new ErrorLog("oops", "oops", "Caller", DateTime.Now));
            session.EndTime = session.StartTime.AddSeconds(5);

            Storage.WriteToStore(SessionStore.StoreName, session.SessionId, session);
            var read = Storage.GetFromStore<SessionInfo>(SessionStore.StoreName, session.SessionId);

            // Equal bytes mean every field, the event and error lists included, survived the trip
            // through storage.
            Assert.Equal(Bytes(session), Bytes(read));
            Assert.Equal(139.25, read.Location.Longitude);
            // The birthdate computed from an age of 30 is the first day of the current month, 30
            // years back.
            Assert.Equal(new DateTime(DateTime.Now.Year - 30, DateTime.Now.Month, 1), read.UserBirthdate);
            Assert.Equal(1, read.NumErrors);
            // Index 1 is the timed event, since events keep the order in which they were added.
            var timed = EventLogs(read)[1];
            Assert.True(timed.DurationMilliseconds >= 20);
            Assert.Equal("result", timed.Parameters.Single().Name);

            // Timestamps are milliseconds since the epoch in UTC, whatever the phone's time zone.
            Environment.SetEnvironmentVariable("TZ", "Asia/Tokyo");
            // ClearCachedData makes TimeZoneInfo.Local pick up the new TZ value.
            TimeZoneInfo.ClearCachedData();
            try
            {
                // One second after the epoch, converted to Tokyo local time, must still encode as
                // 1000 in the last eight bytes.
                var error = new ErrorLog("id", "message", "Caller", new DateTime(1970, 1, 1, 0, 0, 1, DateTimeKind.Utc).ToLocalTime());
                var bytes = Bytes(error);
                Assert.Equal(1000, BinaryPrimitives.ReadInt64BigEndian(bytes.AsSpan(bytes.Length - 8)));
                // Reading the bytes back must give the same local time, not one shifted by the
                // zone offset.
                Assert.Equal(error.TimeStamp, Storage.ConvertBytesToObject<ErrorLog>(bytes).TimeStamp);
            }
            finally
            {
                // The zone is reset even when an assert fails, so later tests run in the machine's
                // own zone.
                Environment.SetEnvironmentVariable("TZ", null);
                TimeZoneInfo.ClearCachedData();
            }
        }

        [Fact]
        public void StringTableNamesTheManifestThePrefixAndTheDeviceProperties()
        {
            // The string at this offset must be the path of a file that exists.
            Assert.True(File.Exists(StringTable.ReadString(1284)));
            Assert.Equal("1.0.0.0", ManifestReader.ReadAppVersion());
            Assert.StartsWith(SessionInfo.SessionPrefix, new SessionInfo().SessionId);
            object value;
            // Each of these entries must be a name that DeviceExtendedProperties answers.
            foreach (var offset in new[] { 2085, 2122, 2143, 2186, 2229, 2264, 2323 })
            {
                Assert.True(DeviceExtendedProperties.TryGetValue(StringTable.ReadString(offset), out value));
            }
            // The upload address must be on this machine.
            Assert.StartsWith("http://localhost:", StringTable.ReadString(1656));
        }

        [Fact]
        public void DeactivatedPausesAndUploadsClosingEndsAndUploads()
        {
            Api.StartSession(TestPhone.Key);
            var paused = SessionSettings.CurrentSessionId;
            Thread.Sleep(100);
            var earlier = new SessionInfo();
            // A session already in storage stands in for one left from an earlier run.
            Storage.WriteToStore(SessionStore.StoreName, earlier.SessionId, earlier);

            // Deactivation uploads only the sessions already stored (here the earlier one),
            // removes them, and stores the current session as paused.
            TestPhone.Service.RaiseDeactivated();
            Assert.Equal(new[] { earlier.SessionId }, TestPhone.Report(0).Sessions.Select(s => s.SessionId));
            TestPhone.WaitFor(() => TestPhone.StoredSessions().SequenceEqual(new[] { paused }));

            // Starting again within the continue time resumes the paused session instead of making
            // a new one.
            Api.StartSession(TestPhone.Key);
            Assert.Equal(paused, SessionManager.Instance.CurrentSession.SessionId);

            // Closing ends the session and uploads it, and a successful upload removes it from
            // storage.
            TestPhone.Service.RaiseClosing();
            var report = TestPhone.Report(1);
            Assert.Equal(TestPhone.Key, report.APIKey);
            Assert.Equal("1.0.0.0", report.AppVersion);
            Assert.Contains(report.Properties, p => p.Name == StringTable.ReadString(2122) && p.Value == Environment.MachineName);
            var sent = report.Sessions.Single();
            Assert.Equal(paused, sent.SessionId);
            Assert.Equal(Thread.CurrentThread.CurrentCulture.DisplayName, sent.Locale);
            Assert.Equal(TimeZoneInfo.Local.DisplayName, sent.TimeZone);
            TestPhone.WaitFor(() => TestPhone.StoredSessions().Length == 0);

            // When the server answers with an error, the ended session stays stored for a later
            // upload.
            TestPhone.Answer = HttpStatusCode.InternalServerError;
            Api.StartSession(TestPhone.Key);
            var failed = SessionSettings.CurrentSessionId;
            TestPhone.Service.RaiseClosing();
            TestPhone.Report(2);
            // Waits for the uploader to finish, because the stored file looks the same before and
            // after a failed upload.
            TestPhone.WaitFor(TestPhone.UploaderIdle);
            Assert.Equal(new[] { failed }, TestPhone.StoredSessions());
        }

        [Fact]
        public void ContinueSecondsGovernsResumeAndEarlierSessionsUploadAfterTheDelay()
        {
            // With one second to continue, the 1.5-second pause below is long enough for the next
            // start to make a new session.
            Api.SetSessionContinueSeconds(1);
            try
            {
                Api.StartSession(TestPhone.Key);
                var first = SessionSettings.CurrentSessionId;
                TestPhone.Service.RaiseDeactivated();
                Thread.Sleep(1500);

                // With a one-second upload delay, the first session's report must arrive no sooner
                // than one second after the start.
                SessionSettings.UploadDelaySeconds = 1;
                var started = DateTime.Now;
                Api.StartSession(TestPhone.Key);
                Assert.NotEqual(first, SessionSettings.CurrentSessionId);
                Assert.Equal(first, TestPhone.Report(0).Sessions.Single().SessionId);
                Assert.True(DateTime.Now - started >= TimeSpan.FromSeconds(1));
            }
            finally
            {
                // Set back in finally, so the other tests keep a ten-second continue time.
                Api.SetSessionContinueSeconds(10);
            }
        }

        [Fact]
        public void ApiValuesEventsAndErrorsReachTheUploadedSession()
        {
            Api.StartSession(TestPhone.Key);
            Api.SetUserId("user-1");
            Api.SetAge(20);
            Api.SetGender(Gender.Male);
            Api.SetLocation(1.5, 2.5, 3f);
            Api.SetVersion("2.0");
            Api.LogPageView();
            Api.LogPageView();
            Api.LogEvent("plain");
            // Twelve parameters go in, and the uploaded event keeps ten of them.
            var many = Enumerable.Range(0, 12).Select(i => new Parameter("p" + i, "v")).ToList();
            Api.LogEvent("with-params", many);
            Api.LogEvent("timed", true);
            Api.LogEvent("timed-with-params", new List<Parameter> { new Parameter("a", "1") }, true);
            Thread.Sleep(20);
            Api.EndTimedEvent("timed");
            Api.EndTimedEvent("timed-with-params", new List<Parameter> { new Parameter("b", "2") });
            // Eleven errors make NumErrors 11, but only ten logs are kept, and the last kept log
            // carries the eleventh error's cause.
            for (int i = 0; i < 11; i++)
            {
                Api.LogError("error " + i, new InvalidOperationException("cause " + i));
            }
            // Ending the session uploads it, so it is read back from the first report.
            Api.EndSession();

            var session = TestPhone.Report(0).Sessions.Single();
            Assert.Equal("user-1", session.UserId);
            // Only the year is checked, since the birthdate comes from the age.
            Assert.Equal(DateTime.Now.Year - 20, session.UserBirthdate.Year);
            Assert.Equal(Gender.Male, session.UserGender);
            Assert.Equal(2.5, session.Location.Longitude);
            Assert.Equal("2.0", session.AppVersion);
            Assert.Equal(2, session.PageViewCount);
            var events = EventLogs(session);
            Assert.Equal(new[] { "plain", "with-params", "timed", "timed-with-params" }, events.Select(e => e.EventName));
            Assert.Equal(10, events[1].Parameters.Count);
            Assert.True(events[2].DurationMilliseconds >= 20);
            // Parameters given when ending a timed event follow those given when it began.
            Assert.Equal(new[] { "a", "b" }, events[3].Parameters.Select(e => e.Name));
            Assert.Equal(11, session.NumErrors);
            Assert.Equal(10, session.ErrorLogCount);
            var errors = (List<ErrorLog>)typeof(SessionInfo).GetProperty("ErrorLogs", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(session);
            Assert.Contains("cause 10", errors.Last().Message);
        }
    }
}
