/*
 * A static front for IxlaNex.Logging.Logger that keeps logging failures from reaching callers.
 * Each call is wrapped in a try block. On failure, the exception goes to the Windows event log
 * under the "IxlaNex Music Manager" source with a fixed identifier. Messages and exceptions go to
 * the file logger only after it reports that it is initialized; before that, or if the check
 * itself throws, they go directly to the event log.
 */
using System;
using IxlaNex.Logging;

namespace MusicManager
{
    internal static class Logger
    {
        /// <summary>
        /// Starts file logging with a current and a previous log path; a failure is recorded in the
        /// event log and file logging stays off.
        /// </summary>
        public static void Initialize(string currentLogPath, string previousLogPath)
        {
            try
            {
                IxlaNex.Logging.Logger.Initialize(currentLogPath, previousLogPath);
            }
            catch (Exception ex)
            {
                WriteToEventLog("443f2e68-257a-49f1-b1ea-3c972bd105a8", ex);
            }
        }

        /// <summary>
        /// Starts file logging from a folder, file name and size limit; on failure the event log is
        /// used instead.
        /// </summary>
        public static void Initialize(string logFolder, string logFileName, long maxLogFileSize)
        {
            try
            {
                IxlaNex.Logging.Logger.Initialize(logFolder, logFileName, maxLogFileSize);
            }
            catch (Exception ex)
            {
                WriteToEventLog("f9791d3f-1168-49b7-89ee-ba60701d5f39", ex);
            }
        }

        public static void Exit()
        {
            try
            {
                IxlaNex.Logging.Logger.Exit();
            }
            catch (Exception ex)
            {
                WriteToEventLog("2d59c6b2-3e74-46e2-825d-04f2b6d03b67", ex);
            }
        }

        public static void Flush()
        {
            try
            {
                IxlaNex.Logging.Logger.Flush();
            }
            catch (Exception ex)
            {
                WriteToEventLog("eb5ade3c-9b71-4dcf-851c-55287c675499", ex);
            }
        }

        public static void LogMessage(string message)
        {
            try
            {
                // Checked on every call, so messages logged before Initialize, or after a failed
                // Initialize, still reach the event log.
                if (LoggingEnabled())
                {
                    IxlaNex.Logging.Logger.LogMessage(message);
                }
                else
                {
                    System.Diagnostics.EventLog.WriteEntry("IxlaNex Music Manager", message);
                }
            }
            catch (Exception ex)
            {
                WriteToEventLog("c8a5826e-2557-4bb1-9505-ea0dd95158cf", ex);
            }
        }

        public static void LogMessage(string message, string guid)
        {
            try
            {
                if (LoggingEnabled())
                {
                    IxlaNex.Logging.Logger.LogMessage(message, guid);
                }
                else
                {
                    // The guid goes in front of the text so the event log entry keeps the same
                    // identifier the file log would carry.
                    System.Diagnostics.EventLog.WriteEntry("IxlaNex Music Manager", guid + " " + message);
                }
            }
            catch (Exception ex)
            {
                WriteToEventLog("385327a9-c4e2-43e0-8bc3-954313d9a7d2", ex);
            }
        }

        public static void LogException(string guid, Exception ex)
        {
            try
            {
                if (LoggingEnabled())
                {
                    IxlaNex.Logging.Logger.LogException(guid, ex);
                }
                else
                {
                    // The caller's guid is used, so the entry can be traced to the place that
                    // raised it.
                    WriteToEventLog(guid, ex);
                }
            }
            catch (Exception ex2)
            {
                WriteToEventLog("a475d034-077c-405a-ab08-cb3220725839", ex2);
            }
        }

        /// <summary>
        /// Any exception from the initialized check counts as "not initialized", which sends the
        /// caller to the event log.
        /// </summary>
        private static bool LoggingEnabled()
        {
            try
            {
                return IxlaNex.Logging.Logger.Initialized();
            }
            catch {}
            return false;
        }

        /// <summary>
        /// The entry text is the string form of an Error built from the identifier and the
        /// exception.
        /// </summary>
        private static void WriteToEventLog(string guid, Exception ex)
        {
            System.Diagnostics.EventLog.WriteEntry("IxlaNex Music Manager", new Error(guid, ex).ToString());
        }
    }
}
