/*
 * Handles errors centrally: asserts, exception reports and plain messages get the source location
 * and app details, are filtered by the configured log level, and are written through ErrorLogger.
 * The caller-info attributes fill in file, member and line automatically, so callers pass only the
 * condition, exception or message. Assert and ReportException also stop in the debugger in debug
 * builds. GmmCanceledEvent is a separate exception type for when the user cancels an operation.
 */
using System;
using System.Runtime.CompilerServices;

namespace WelvaZo.Core
{
    /// <summary>
    /// The class to use when the user has canceled an event
    /// </summary>
    public class GmmCanceledEvent : Exception
    {
        public GmmCanceledEvent() : base() { }
        public GmmCanceledEvent(string aMsg) : base(aMsg) { }
    }

    /// <summary>
    /// Error and assert class.
    /// </summary>
    public static class exc
    {

        /// <summary>
        /// Will check if a condition is met and if not will break and log details.
        /// </summary>
        /// <param name="aCondition">Condition that will be tested.</param>
        /// <param name="aFilePath">File that will be logged if there is a problem.</param>
        /// <param name="aMember">Function that will be logged if there is a problem.</param>
        /// <param name="aLineNumber">Line that will be logged if there is a problem.</param>
        public static void Assert(bool aCondition, [CallerFilePath] string aFilePath = "", [CallerMemberName] string aMember = "", [CallerLineNumber] int aLineNumber = 0)
        {
            if (!aCondition)
            {
                // Assert messages include the version details, while LogMessage leaves them out.
                string lAssertMsg = string.Format("ASSERT - {0}", BuildSourceInfo(aFilePath, aMember, aLineNumber, true));

                if (IsLoggableLevel(Configuration.LogLevel.Error))
                {
                    ErrorLogger.WriteLine(lAssertMsg);
                }

                if (Map.IsBuildDebug())
                {
                    System.Diagnostics.Debugger.Break();
                }
            }
        }

        /// <summary>
        /// Report an exception.
        /// </summary>
        /// <param name="aExc">The exception that has been caught.</param>
        /// <param name="aMsg">Plain text message that will e included for additional details.</param>
        /// <param name="aFilePath">File that will be logged if there is a problem.</param>
        /// <param name="aMember">Function that will be logged if there is a problem.</param>
        /// <param name="aLineNumber">Line that will be logged if there is a problem.</param>
        public static void ReportException(Exception aExc, string aMsg = "", [CallerFilePath] string aFilePath = "", [CallerMemberName] string aMember = "", [CallerLineNumber] int aLineNumber = 0)
        {
            string lMsg = string.Format("EXCEPTION - {0}", BuildSourceInfo(aFilePath, aMember, aLineNumber, true));
            if (!string.IsNullOrEmpty(aMsg))
            {
                lMsg += " - " + aMsg;
            }

            // The full exception text, with stack trace, is used only when Debug level is
            // loggable; otherwise just the message.
            string lExcMsg = IsLoggableLevel(Configuration.LogLevel.Debug) ? aExc.ToString() : aExc.Message;
            if (!string.IsNullOrEmpty(lExcMsg))
            {
                lMsg += " - Detail: " + lExcMsg;
            }

            // Before the configuration is initialized, every level counts as loggable, so errors
            // are always written at startup.
            if (IsLoggableLevel(Configuration.LogLevel.Error))
            {
                ErrorLogger.WriteLine(lMsg);
            }

            if (Map.IsBuildDebug())
            {
                System.Diagnostics.Debugger.Break();
            }
        }

        /// <summary>
        /// Log a message.
        /// </summary>
        /// <param name="aMsg">Message to log.</param>
        /// <param name="aFilePath">File that will be logged if there is a problem.</param>
        /// <param name="aMember">Function that will be logged if there is a problem.</param>
        /// <param name="aLineNumber">Line that will be logged if there is a problem.</param>
        public static void LogMessage(Configuration.LogLevel aLevel, string aMsg, [CallerFilePath] string aFilePath = "", [CallerMemberName] string aMember = "", [CallerLineNumber] int aLineNumber = 0)
        {
            string lMsg = string.Format("MESSAGE - {0} - {1}", BuildSourceInfo(aFilePath, aMember, aLineNumber, false), aMsg);

            if (IsLoggableLevel(aLevel))
            {
                ErrorLogger.WriteLine(lMsg);
            }

            Map.IsBuildDebug();
        }

        /// <summary>
        /// Log a message when the error log level is changed.
        /// </summary>
        public static void LogLevelChange()
        {
            // Written regardless of the log level, so the level change itself is always recorded.
            string lMsg = "ERROR LOG LEVEL - " + Map.Configuration.ErrorLogLevel.ToString();
            ErrorLogger.WriteLine(lMsg);

            Map.IsBuildDebug();
        }

        /// <summary>
        /// Build a string of basic device/app information for logging.
        /// </summary>
        /// <param name="aFilePath">File.</param>
        /// <param name="aMember">Class member.</param>
        /// <param name="aLineNumber">Line number.</param>
        /// <returns>String to output.</returns>
        private static string BuildSourceInfo(string aFilePath, string aMember, int aLineNumber, bool aIncludeVersionDetails)
        {
            string lOS = Map.GetAppOS();
            string lMMVersion = Map.GetAppVersion(aIncludeVersionDetails);
            // Only a backslash counts as a separator, so a path without one gives an empty file
            // name.
            int lLastDirIdx = aFilePath.LastIndexOf("\\");
            string lFileName = "";
            if (-1 != lLastDirIdx)
            {
                lFileName = aFilePath.Substring(lLastDirIdx + 1);
            }

            return string.Format("OS: {0}, GMM Version: {1}, File: {2}, Member: {3}, Line: {4}", lOS, lMMVersion, lFileName, aMember, aLineNumber);
        }

        private static bool IsLoggableLevel(Configuration.LogLevel aLevel)
        {
            bool lRetVal = true;
            // Levels with a larger enum value than the configured one are dropped, so the order of
            // the LogLevel values decides which levels are more verbose.
            if (Map.Configuration.IsInitialized() && aLevel > Map.Configuration.ErrorLogLevel)
            {
                lRetVal = false;
            }
            return lRetVal;
        }
    }
}
