using System;
using System.IO;

namespace DorraNo.IxlaNex.API.News
{
    /// <summary>
    /// A message is logged when its level is not None and not above LogLvl.
    /// </summary>
    public enum LogLevel
    {
        None = 0,
        Critical = 1,
        Error = 2,
        Warning = 4,
        Info = 8,
        All = 255
    }

    public enum ModuleLogID
    {
        Trace,
        Error,
        AlertsMgr,
        HeadlineError,
        MessageMgr,
        NetworkConnector,
        SocketRxByte,
        SocketTxByte
    }

    internal interface IEventLogger
    {
        void LogError(ModuleLogID id, string message);
        void LogInfo(ModuleLogID id, string message);
        void LogVerbose(ModuleLogID id, string message);
    }

    public interface IEventLoggerConfig
    {
        LogLevel LogLvl { get; set; }
    }

    /// <summary>
    /// Receives every message the session's logger lets through.
    /// </summary>
    public interface IEventListener : IDisposable
    {
        void Write(int sessionID, LogLevel level, ModuleLogID id, string message);
    }

    /// <summary>
    /// Logging is off but for critical errors until LogLvl is set. Verbose messages pass only at
    /// LogLevel.All.
    /// </summary>
    internal class EventLogger : IEventLogger, IEventLoggerConfig
    {
        private int m_SessionID;

        public EventLogger(int sessionID)
        {
            m_SessionID = sessionID;
            LogLvl = LogLevel.Critical;
        }

        public LogLevel LogLvl { get; set; }

        public IEventListener Listener { get; set; }

        public void LogError(ModuleLogID id, string message)
        {
            Log(LogLevel.Error, id, message);
        }

        public void LogInfo(ModuleLogID id, string message)
        {
            Log(LogLevel.Info, id, message);
        }

        public void LogVerbose(ModuleLogID id, string message)
        {
            Log(LogLevel.All, id, message);
        }

        private void Log(LogLevel level, ModuleLogID id, string message)
        {
            IEventListener listener = Listener;
            if (listener == null || level > LogLvl)
            {
                return;
            }
            try
            {
                listener.Write(m_SessionID, level, id, message);
            }
            catch (Exception)
            {
            }
        }
    }

    /// <summary>
    /// Appends each message as a line to the session's log file in the given folder, which is
    /// made on the first message.
    /// </summary>
    internal class DefaultEventsListener : IEventListener
    {
        private string m_Folder;
        private StreamWriter m_Writer;
        private object m_SyncLock = new object();

        public DefaultEventsListener(string folder)
        {
            m_Folder = folder;
        }

        public void Write(int sessionID, LogLevel level, ModuleLogID id, string message)
        {
            lock (m_SyncLock)
            {
                if (m_Writer == null)
                {
                    Directory.CreateDirectory(m_Folder);
                    m_Writer = new StreamWriter(Path.Combine(m_Folder, string.Format("Session{0}.log", sessionID)), true);
                    m_Writer.AutoFlush = true;
                }
                m_Writer.WriteLine("{0:yyyy-MM-dd HH:mm:ss.fff}\t{1}\t{2}\t{3}", DateTime.Now, level, id, message);
            }
        }

        public void Dispose()
        {
            lock (m_SyncLock)
            {
                if (m_Writer != null)
                {
                    m_Writer.Dispose();
                    m_Writer = null;
                }
            }
        }
    }
}
