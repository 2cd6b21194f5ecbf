using System;
using System.Linq;
using System.Reflection;
using System.Diagnostics;

namespace Analytics
{
    /// <summary>
    /// Logger for controling when debug information is displayed during session startup
    /// </summary>
    internal class DebugLogger
    {
        /// <summary>
        /// Storage area for the various logging levels
        /// </summary>
        public enum LogLevel
        {
            /// <summary>
            /// Declared order gives None = 0, Info = 1, Verbose = 2, Error = 3.
            /// </summary>
            None,

            Info,

            Verbose,

            Error
        };

        /// <summary>
        /// the default log level for this runtime
        /// </summary>
        private static readonly LogLevel defaultLevel = 
            LogLevel.Info;

        /// <summary>
        /// when we absolutely have to include debugging info.
        /// </summary>
        private static readonly bool forceDebug = false;

        /// <summary>
        /// Read during type initialization, so the first use of DebugLogger also loads the string
        /// table.
        /// </summary>
        public static readonly string LogPrefix = 
            StringTable.ReadString(412);
        
        private static readonly int logLimit = 5000;

        /// <summary>
        /// Off until SetLoggingEnabled turns it on.
        /// </summary>
        private static bool loggingEnabled = false;

        /// <summary>
        /// Log a debug message with the default log level
        /// </summary>
        /// <param name="message">the message to log</param>
        public static void Log(string message)
        {
            // Forwards at the default level, Info.
            Log(defaultLevel, message);
        }

        /// <summary>
        /// Log a debug message at the given log level
        /// </summary>
        /// <param name="level">The logging level to use</param>
        /// <param name="message">the message to write</param>
        public static void Log(LogLevel level, 
            string message)
        {
            if (!loggingEnabled && !forceDebug)
            {
                return;
            }
            // Messages longer than logLimit characters are cut to it.
            if (message != null && message.Length > logLimit)
            {
                message = message.Substring(0, logLimit);
            }
            Debug.WriteLine(LogPrefix + GetInvocationInfo() + " " + level + ": " + message);
        }
          
        /// <summary>
        /// Conditionally enable/disable debug output.  
        /// </summary>
        /// <param name="enabled">should debugging messages be written to the log</param>
        public static void SetLoggingEnabled(bool enabled)
        {
            // Supplies a default message from the string table.
            SetLoggingEnabled(enabled, StringTable.ReadString(360));
        }

        /// <summary>
        /// Conditionally enable/disable debug output with a message
        /// </summary>
        /// <param name="enabled">Should we report</param>
        /// <param name="message">what we should report</param>
        public static void SetLoggingEnabled(bool enabled, string message)
        {
            loggingEnabled = enabled;
            Log(message);
        }

        /// <summary>
        /// Helper method for creating debug invocation info.
        /// Used to echo information about where a logging line was called
        /// </summary>
        /// <returns>a string indicating currently executing method</returns>
        private static string GetInvocationInfo()
        {
            System.Diagnostics.StackTrace stackTrace = new System.Diagnostics.StackTrace();
            System.Diagnostics.StackFrame callerFrame = null;

            // Frame 0 is this method. The first frame whose declaring type name does not contain
            // this type's name is taken as the caller outside the logger.
            for (int i = 1; i < stackTrace.FrameCount; ++i)
            {
                if (!stackTrace.GetFrame(i).GetMethod().DeclaringType.FullName.Contains(
                    stackTrace.GetFrame(0).GetMethod().DeclaringType.FullName))
                {
                    callerFrame = stackTrace.GetFrame(i);
                    break;
                }
            }

            // If every frame belongs to the logger type, the outermost frame is used.
            if (callerFrame == null)
            {
                callerFrame = stackTrace.GetFrame(stackTrace.FrameCount - 1);
            }

            // The result is the caller's full type name, a separator from the string table, and
            // the method name.
            return callerFrame.GetMethod().DeclaringType.FullName +
                StringTable.ReadString(409) +
                callerFrame.GetMethod().Name;
        }
    }
}
