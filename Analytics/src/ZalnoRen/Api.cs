/*
 * Acts as a static front door that an app calls to run analytics sessions and record user details,
 * events, timed events, errors and page views. Every recorder writes into
 * SessionManager.Instance.CurrentSession. StartSession stores the key, resumes the session and
 * starts a thread running ReportUploader.Instance.SendAfterDelay. A private singleton built with
 * the type hooks the phone app's Deactivated and Closing events: deactivation pauses the session
 * and sends reports, while closing ends it and sends only when SessionSettings.SendReportsOnEnd is
 * set. Start, end and the deactivation path log exceptions instead of throwing; the setters and
 * loggers do not.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Reflection;
using System.Threading;
using Microsoft.Phone.Shell;
using ZalnoRen.Models;
using Analytics;

namespace ZalnoRen
{
    public sealed class Api
    {
        private Api()
        {
            DebugLogger.Log("constructing Api");
            RegisterForApplicationLifecycleEvents();
            DebugLogger.Log("construction complete");
        }

        #region Public API methods
        /// <summary>
        /// Eager static instance: the private constructor runs once on first use of Api, which
        /// hooks Deactivated and Closing. The static constructor makes the first call of any Api
        /// member initialize the type, so the hooks exist from the first call.
        /// </summary>
        static readonly Api api = new Api();

        static Api() { }

        public static void StartSession(string apiKey)
        {
            try
            {
                DebugLogger.Log("StartSession");
                // The key is stored before Resume and before the upload thread starts, so both run
                // with it already set.
                SessionSettings.ApiKey = apiKey;
                SessionManager.Instance.Resume();
                DebugLogger.Log("after Instance.StartSession");
                // Sending happens on a new thread, so StartSession returns without waiting for the
                // delay inside SendAfterDelay.
                var uploadThread = new Thread(ReportUploader.Instance.SendAfterDelay);
                uploadThread.Start();
            }
            catch (Exception exception)
            {
                DebugLogger.Log(DebugLogger.LogLevel.Error, "exception in StartSession: " + exception.StackTrace);
            }
        }

        public static void EndSession()
        {
            try
            {
                DebugLogger.Log("EndSession");
                // The session is ended first, then reports are sent on the calling thread only if
                // SendReportsOnEnd allows it.
                SessionManager.Instance.End();
                if (SessionSettings.SendReportsOnEnd)
                {
                    DebugLogger.Log("preparing to send agent session for last session");
                    ReportUploader.Instance.SendReports();
                }
            }
            catch (Exception exception)
            {
                DebugLogger.Log(DebugLogger.LogLevel.Error, "exception in StartSession: " + exception.StackTrace);
            }
        }

        public static void SetSessionContinueSeconds(int seconds)
        {
            DebugLogger.Log("SetSessionContinueSeconds, changing from" + SessionSettings.SessionResumeInterval);
            // The value is stored as given, with no range check, so zero or negative seconds are
            // accepted.
            SessionSettings.SessionResumeInterval = seconds;
        }

        /// <summary>
        /// Called from OnDeactivated; unlike EndSession it pauses rather than ends the session and
        /// sends reports unconditionally.
        /// </summary>
        static void EndSessionTimerCallback()
        {
            try
            {
                DebugLogger.Log("EndSessionTimerCallback");
                SessionManager.Instance.Pause();
                DebugLogger.Log("preparing to send agent session for last session");
                ReportUploader.Instance.SendReports();
            }
            catch (Exception exception)
            {
                DebugLogger.Log(DebugLogger.LogLevel.Error, "exception in StartSession: " + exception.StackTrace);
            }
        }
        
        public static void SetUserId(string userId)
        {
            DebugLogger.Log("SetUserId: " + userId);
            // These setters have no try block, so an exception from the session manager or the
            // session reaches the app's caller.
            SessionManager.Instance.CurrentSession.UserId = userId;
        }
        
        public static void SetAge(int age)
        {
            DebugLogger.Log("SetAge: " + age);
            // Only the age is passed on; the session turns it into a birthdate.
            SessionManager.Instance.CurrentSession.SetBirthdateFromAge(age);
        }

        public static void SetGender(Gender gender)
        {
            DebugLogger.Log("SetGender: " + gender.ToString());
            SessionManager.Instance.CurrentSession.UserGender = gender;
        }

        public static void SetLocation(double latitude, double longitude, float accuracy)
        {
            DebugLogger.Log("SetLocation, latitude: " + latitude + " longitude: " + longitude + " accuracy: " + accuracy);
            SessionManager.Instance.CurrentSession.Location = new LocationParameter(latitude, longitude, accuracy);
        }

        public static void SetVersion(string version)
        {
            DebugLogger.Log("SetVersion: " + version);
            SessionManager.Instance.CurrentSession.AppVersion = version;
        }

        public static void LogEvent(string eventName)
        {
            // Overloads without parameters pass an empty list rather than null, because
            // LogEventImpl reads Parameters.Count.
            LogEventImpl(new EventLog(eventName, false, new List<EventParam>()));
        }

        public static void LogEvent(string eventName, List<Parameter> parameters)
        {
            LogEventImpl(new EventLog(eventName, false, ProcessEventParams(parameters)));
        }

        public static void LogEvent(string eventName, bool timed)
        {
            LogEventImpl(new EventLog(eventName, timed, new List<EventParam>()));
        }

        public static void LogEvent(string eventName, List<Parameter> parameters, bool timed)
        {
            LogEventImpl(new EventLog(eventName, timed, ProcessEventParams(parameters)));
        }

        public static void EndTimedEvent(string eventName)
        {
            EndTimedEvent(eventName, new List<Parameter>());
        }

        public static void EndTimedEvent(string eventName, List<Parameter> parameters)
        {
            DebugLogger.Log("EndTimedEvent - " + eventName + "with parameter count = " + (parameters != null ? parameters.Count : 0));
            // A null parameters list is turned into an empty one by ProcessEventParams before it
            // reaches the session.
            SessionManager.Instance.CurrentSession.EndTimedEvent(eventName, ProcessEventParams(parameters));
        }

        public static void LogError(string message, Exception exception)
        {            
            DebugLogger.Log("LogError, message: " + message);

            // Frame 0 is LogError itself, so frame 1 is its caller; if a method of class Shop.Cart
            // calls LogError, className becomes Shop.Cart.
            var stackTrace = new StackTrace();
            string className = stackTrace.GetFrame(1).GetMethod().DeclaringType.FullName; // find the class that called LogError
            // The message is the error's id; the exception, when there is one, gives its details.
            SessionManager.Instance.CurrentSession.AddError(new ErrorLog(message, exception != null ? exception.ToString() : message, className, DateTime.Now));
        }

        public static void LogPageView()
        {
            DebugLogger.Log("LogPageView");
            // Each call raises the count by exactly one on the current session.
            SessionManager.Instance.CurrentSession.PageViewCount = SessionManager.Instance.CurrentSession.PageViewCount + 1;
        }
        #endregion

        #region Internal methods
        static void LogEventImpl(EventLog evt)
        {
            // Logs the name, the timed flag and the parameter count, then hands the event to the
            // session unchanged.
            DebugLogger.Log("LogEventImpl - event: " + evt.EventName + ", timed: " + evt.Timed + ", params: " + evt.Parameters.Count);
            SessionManager.Instance.CurrentSession.AddEventLog(evt);
        }

        /// <summary>
        /// Returns an empty list for null input; otherwise each Parameter becomes one EventParam,
        /// in the same order.
        /// </summary>
        static List<EventParam> ProcessEventParams(List<ZalnoRen.Models.Parameter> parameters)
        {
            var processedParams = new List<EventParam>();
            if (parameters != null)
            {
                foreach (var parameter in parameters)
                {
                    processedParams.Add(new EventParam(parameter));
                }
            }
            return processedParams;
        }
        #endregion

        #region Application lifecycle event handlers
        void RegisterForApplicationLifecycleEvents()
        {            
            // Runs from the constructor during type initialization, so
            // PhoneApplicationService.Current must already be non-null when any Api member is
            // first used.
            var service = PhoneApplicationService.Current;
            service.Deactivated += OnDeactivated;
            service.Closing += OnClosing;
        }

        /// <summary>
        /// The handlers are instance methods, but both only call the static session methods, so no
        /// instance state is involved.
        /// </summary>
        void OnDeactivated(object sender, DeactivatedEventArgs e)
        {
            EndSessionTimerCallback();
        }

        /// <summary>
        /// Closing takes the same path as an explicit EndSession call, including its exception
        /// logging.
        /// </summary>
        void OnClosing(object sender, ClosingEventArgs e)
        {            
            EndSession();
        }
        #endregion
    }
}
