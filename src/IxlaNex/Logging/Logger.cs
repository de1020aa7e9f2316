using System;
using System.IO;
using System.Text;

namespace IxlaNex.Logging
{
    /// <summary>
    /// The log writer: appends entries (Error) to the current log file; on each start the last run's log becomes the previous log.
    /// ErrorLogger.Logger is the same logger under its older name.
    /// </summary>
    internal class Logger
    {
        #region Fields

        /// <summary>
        /// Guards pWriter for every static member. Initialize calls Exit while already holding this
        /// lock, which works because a C# lock can be re-entered by the same thread.
        /// </summary>
        private static readonly object pLock = new object();
        private static StreamWriter pWriter;

        #endregion

        protected Logger()
        {
        }

        #region Initialize / Exit

        /// <summary>
        /// Starts a new log at currentLogPath, keeping the last one as previousLogPath.
        /// </summary>
        internal static void Initialize(string currentLogPath, string previousLogPath)
        {
            lock (pLock)
            {
                // Closes the previous writer first, so the current file is no longer held open
                // when it is moved, deleted or reopened below.
                Exit();
                Directory.CreateDirectory(Path.GetDirectoryName(currentLogPath));
                if (File.Exists(currentLogPath))
                {
                    // File.Move throws if the destination already exists, so the previous log is
                    // deleted first. File.Delete does nothing if that file is missing.
                    File.Delete(previousLogPath);
                    File.Move(currentLogPath, previousLogPath);
                }
                Open(currentLogPath);
            }
        }

        /// <summary>
        /// Goes on with the log logFolder\logFileName, starting it again when it has grown past maxLogFileSize bytes.
        /// </summary>
        internal static void Initialize(string logFolder, string logFileName, long maxLogFileSize)
        {
            lock (pLock)
            {
                Exit();
                Directory.CreateDirectory(logFolder);
                string path = Path.Combine(logFolder, logFileName);
                // Only a file strictly larger than maxLogFileSize is discarded. With a limit of
                // 1000, a 1000-byte file is kept and appended to, while a 1001-byte file starts
                // again empty.
                if (File.Exists(path) && new FileInfo(path).Length > maxLogFileSize)
                    File.Delete(path);
                Open(path);
            }
        }

        private static void Open(string path)
        {
            // Append creates the file if it is missing. The share flags let other processes read,
            // write or delete the file while this writer holds it.
            FileStream stream = new FileStream(path, FileMode.Append, FileAccess.Write, FileShare.ReadWrite | FileShare.Delete);
            pWriter = new StreamWriter(stream, Encoding.UTF8);
        }

        internal static bool Initialized()
        {
            return pWriter != null;
        }

        internal static void Exit()
        {
            lock (pLock)
            {
                if (pWriter == null)
                    return;
                pWriter.Close();
                pWriter = null;
            }
        }

        internal static void Flush()
        {
            lock (pLock)
            {
                if (pWriter != null)
                    pWriter.Flush();
            }
        }

        #endregion

        #region Log

        internal static void LogMessage(string message)
        {
            LogMessage(message, string.Empty);
        }

        internal static void LogMessage(string message, string guid)
        {
            Write("MSG******************" + DateTime.Now + "*********************" + Environment.NewLine
                + "Guid: " + guid + Environment.NewLine + "Message: " + message + Environment.NewLine);
        }

        internal static void LogException(string guid, Exception ex)
        {
            Write(new Error(guid, ex).ToString());
        }

        private static void Write(string entry)
        {
            lock (pLock)
            {
                try
                {
                    // Before Initialize or after Exit, entries are dropped without error.
                    if (pWriter == null)
                        return;
                    pWriter.WriteLine(entry);
                    // Flushing after each entry puts it on disk even if the process ends without
                    // Exit.
                    pWriter.Flush();
                }
                catch (IOException)
                {
                    //the log cannot be written (disk full, ...): the entry is lost, the caller goes on
                }
            }
        }

        #endregion
    }
}
