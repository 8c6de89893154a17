/*
 * Delivers the session's server topic codes without blocking the caller. LookupAsync clears the
 * cancel flag and queues work on the pool thread. That work reads the session's ServerInfo and
 * raises Completed once, with one of three results: the codes, a NotLoggedInException when no
 * server info is present, or a cancelled result. CancelAsync only sets the flag that this work
 * tests.
 */
using System;

namespace DorraNo.IxlaNex.API.News
{
    /// <summary>
    /// Delivers the server's topic codes, as logged in, through Completed.
    /// </summary>
    public interface ICodeListLookup
    {
        event EventHandler<CodeListEventArgs> Completed;
        void LookupAsync(object userToken);
        void CancelAsync();
    }

    internal class CodelistLookupImp : ICodeListLookup
    {
        private IxlaNexSession m_Session;
        private IEventLogger m_Logger;
        private volatile bool m_Cancelled;

        public event EventHandler<CodeListEventArgs> Completed;

        public CodelistLookupImp(IxlaNexSession session, IEventLogger logger)
        {
            m_Session = session;
            m_Logger = logger;
        }

        /// <summary>
        /// Runs on a pool thread; a lookup cancelled before it delivers completes as cancelled.
        /// </summary>
        public void LookupAsync(object userToken)
        {
            m_Cancelled = false;
            MyThreadPool.Execute(delegate(object s)
            {
                IServerInfo info = m_Session.ServerInfo;
                CodeListEventArgs e;
                // The flag is tested once, when the pool work runs, so a CancelAsync that arrives
                // after this point still delivers the codes.
                if (m_Cancelled)
                {
                    e = new CodeListEventArgs(null, null, true, userToken);
                }
                else if (info == null)
                {
                    e = new CodeListEventArgs(null, new NotLoggedInException(), false, userToken);
                }
                else
                {
                    e = new CodeListEventArgs(info.AllCodes, null, false, userToken);
                }

                // Copying the delegate means a handler removed on another thread between the check
                // and the call cannot leave a null here. An exception from a handler is logged and
                // goes no further.
                EventHandler<CodeListEventArgs> copy = Completed;
                if (copy != null)
                {
                    try
                    {
                        copy(this, e);
                    }
                    catch (Exception ex)
                    {
                        m_Logger.LogError(ModuleLogID.Error, ex.Message);
                    }
                }
            });
        }

        public void CancelAsync()
        {
            m_Cancelled = true;
        }
    }
}
