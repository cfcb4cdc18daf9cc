using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using MelsaVex.Helper.Utility;

namespace MelsaVex.Helper.Logger
{
    /// <summary>
    /// Severity of a log line. Callers spell the same level in several ways; those spellings share
    /// one value.
    /// </summary>
    public enum ISBNHULogLevel
    {
        Fatal = 0,
        Critical = Fatal,

        Error = 1,
        ERROR = Error,
        ERR = Error,
        Log_ERROR = Error,
        Exception = Error,

        Warning = 2,
        Warn = Warning,
        WARN = Warning,
        Log_WARN = Warning,

        Information = 3,
        Info = Information,
        INFORM = Information,
        Normal = Information,

        Debug = 4,
        DBG = Debug,
        Debug1 = Debug,

        Verbose = 5
    }

    /// <summary>
    /// The process-wide logger. Every line is appended to ISBNHU.log beside this assembly; several
    /// processes may share the file.
    /// </summary>
    public class ISBNHULogger
    {
        private const string LogFileName = "ISBNHU.log";
        private static readonly string[] LevelNames = { "FATAL", "ERROR", "WARN", "INFO", "DEBUG", "VERBOSE" };
        private static ISBNHULogger s_logger = null;
        private static readonly object s_lock = new object();

        private readonly string m_strLogFile;
        private readonly int m_nProcessId;

        private ISBNHULogger()
        {
            m_strLogFile = Path.Combine(ISBNHUUtility.GetCurrentDirectory(), LogFileName);
            m_nProcessId = Process.GetCurrentProcess().Id;
        }

        public static ISBNHULogger GetLogger()
        {
            lock (s_lock)
            {
                if (s_logger == null)
                {
                    s_logger = new ISBNHULogger();
                }
                return s_logger;
            }
        }

        /// <summary>
        /// Appends one line. The format is used as plain text when no argument is given, and a
        /// format that does not match its arguments is written with the arguments appended. A
        /// failure to write is swallowed: logging never breaks the caller.
        /// </summary>
        public void Log(ISBNHULogLevel level, string source, string format, params object[] args)
        {
            string message = format ?? string.Empty;
            if (args != null && args.Length > 0)
            {
                try
                {
                    message = string.Format(message, args);
                }
                catch (FormatException)
                {
                    message = message + " " + string.Join(", ", Array.ConvertAll(args, a => Convert.ToString(a)));
                }
            }

            int nLevel = (int)level;
            string strLevel = (nLevel >= 0 && nLevel < LevelNames.Length) ? LevelNames[nLevel] : nLevel.ToString();
            string line = string.Format("{0:yyyy-MM-dd HH:mm:ss.fff} [{1}] [{2}:{3}] {4}: {5}{6}",
                DateTime.Now, strLevel, m_nProcessId, Thread.CurrentThread.ManagedThreadId,
                source, message, Environment.NewLine);

            lock (s_lock)
            {
                try
                {
                    using (FileStream fs = new FileStream(m_strLogFile, FileMode.Append, FileAccess.Write, FileShare.ReadWrite))
                    using (StreamWriter sw = new StreamWriter(fs))
                    {
                        sw.Write(line);
                    }
                }
                catch (Exception)
                {
                }
            }
        }
    }
}
