/*
 * Keeps alert messages in an in-memory list that is loaded at construction from an XML file beside
 * the executing assembly. Log appends an alert and then rewrites the whole list to that file.
 * GetLog returns the alerts whose timestamps fall in a time window. Both methods hold the same
 * lock on the shared list. Unhandled decides which exceptions they rethrow; they swallow all
 * others.
 */
using System;
using System.Collections;
using System.IO;
using System.Xml.Serialization;

using MelsaVex.Helper.MessageHistory;
using MelsaVex.Helper.Logger; 

namespace MelsaVex.Provider.ConfigProvider
{

    /// <summary>
    /// XmlInclude lets XmlSerializer write and read ISBNHUMessageInfo objects held in the untyped
    /// ArrayList below.
    /// </summary>
    [XmlInclude(typeof(ISBNHUMessageInfo))]
    public class SHMCacheMessage
    {
        public ArrayList msgInfoList = new ArrayList();
    }

    public class LogAlert
    {
        private string _logFileName;
        /// <summary>
        /// Guards _cacheMsgs in both Log and GetLog; the constructor fills it before the instance
        /// is shared, so it does not lock.
        /// </summary>
        private object lockTable = new object();

        private SHMCacheMessage _cacheMsgs = new SHMCacheMessage();

        public LogAlert()
        {
            try
            {
                System.Reflection.Assembly execAssembly = System.Reflection.Assembly.GetExecutingAssembly();
                string fileName = execAssembly.Location;
                // Both separators are searched, so for a location such as C:\app\Sat.dll the cut
                // leaves C:\app and the file becomes C:\app\SatLog.xml.
                int lastIndex = fileName.LastIndexOfAny(new char[] { '\\', '/' });
                if (lastIndex != -1)
                {
                    fileName = fileName.Substring(0, lastIndex);
                }
                // The history file sits beside the executing assembly; if the path has no
                // separator, the full location is used as the folder.
                _logFileName = fileName + "\\SatLog.xml";
                // Load   
                if (File.Exists(_logFileName))
                {
                    Stream stream = File.Open(_logFileName, FileMode.Open);
                    try
                    {
                        XmlSerializer formatter = new XmlSerializer(typeof(SHMCacheMessage));
                        _cacheMsgs = (SHMCacheMessage)formatter.Deserialize(stream);
                    }
                    finally
                    {
                        stream.Close();
                    }
                }
            }
            catch (Exception ex)
            {
                // An unreadable file leaves an empty history rather than stopping construction.
                // The file is then not written, so Log cannot replace the alerts it holds.
                ISBNHULogger.GetLogger().Log(ISBNHULogLevel.ERROR, "LogAlert", "Failed to load log file : {0}-{1}", ex.GetType().ToString(), ex.Message);
                _logFileName = null;
            }
        }

        private enum NotifyType
        {
            Critical, Warning, Information
        }

        /// <summary>
        /// Both bounds are inclusive: with start 10:00 and end 11:00, an alert stamped exactly
        /// 11:00 is returned, but one at 11:00:01 is not.
        /// </summary>
        public ArrayList GetLog(DateTime start, DateTime end)
        {
            ArrayList result = new ArrayList();
            try
            {
                lock (lockTable)
                {
                    // Each entry is cast to ISBNHUMessageInfo as it is read, so a different object
                    // in the list raises an exception.
                    foreach (ISBNHUMessageInfo info in _cacheMsgs.msgInfoList)
                    {
                        if ((info.datetime.CompareTo(start) >= 0) && (info.datetime.CompareTo(end) <= 0))
                        {
                            result.Add(info);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // A swallowed exception still returns the alerts matched before it occurred, not
                // an empty list.
                if (Unhandled(ex))
                    throw;
            }
            return result;
        }


        public bool Log(ISBNHUMessageInfo info)
        {
            bool result = false;
            Stream fileStream = null;
            try
            {
                lock (lockTable)
                {
                    // The alert is added before the file check, so GetLog sees it even when it is
                    // never written and false is returned.
                    _cacheMsgs.msgInfoList.Add(info);
                    if (_logFileName == null)
                    {
                        return false;
                    }
                    // FileMode.Create truncates the file, so the whole history is rewritten on every
                    // call and grows with each alert. The write stays inside the lock, so no other
                    // Log or GetLog call changes the list or opens the file meanwhile.
                    fileStream = File.Open(_logFileName, FileMode.Create);
                    XmlSerializer serializer = new XmlSerializer(typeof(SHMCacheMessage));
                    serializer.Serialize(fileStream, _cacheMsgs);
                    fileStream.Close();
                }
                result = true;
            }
            catch (Exception ex)
            {
                // The seven exception types listed in Unhandled are rethrown; any other failure is
                // logged and reported as false.
                if (Unhandled(ex))
                    throw;
                ISBNHULogger.GetLogger().Log(ISBNHULogLevel.ERROR, "LogAlert", "Failed to load log file : {0}-{1}", ex.GetType(), ex.Message);
                result = false;
            }
            finally
            {
                // This closes the stream when Serialize throws before the earlier Close; a second
                // Close after success does nothing further.
                if (fileStream != null)
                    fileStream.Close();
            }
            return result;
        }

        public static bool Unhandled(Exception exception)
        {
            // Returns true only for these seven types, which callers must not absorb; a derived
            // exception also matches because of the is tests.
            if ((exception is OutOfMemoryException || exception is AppDomainUnloadedException || exception is BadImageFormatException) || ((exception is CannotUnloadAppDomainException || exception is ExecutionEngineException) || (exception is InvalidProgramException || exception is System.Threading.ThreadAbortException)))
            {
                return true;
            }
            return false;
        }
    }
}
