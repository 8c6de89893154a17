using System;
using System.Collections.Generic;

namespace DorraNo.IxlaNex.API.News
{
    /// <summary>
    /// Result of an asynchronous topic code list request. Only the library can construct it, and
    /// the values are stored exactly as given, so CodeList is the same list instance that was
    /// passed in.
    /// </summary>
    public class CodeListEventArgs : EventArgs
    {
        private List<ITopicCode> m_CodeList = null;
        private Exception m_Error = null;
        private bool m_Cancelled = false;
        private object m_UserToken = null;
        internal CodeListEventArgs(List<ITopicCode> codeList, Exception error, bool cancelled, object usertoken)
        {
            m_CodeList = codeList;
            m_Error = error;
            m_Cancelled = cancelled;
            m_UserToken = usertoken;
        }
        /// <summary>
        /// Null if error happened
        /// </summary>
        public List<ITopicCode> CodeList { get { return m_CodeList; } }
        /// <summary>
        /// It will be null if error has not occurred
        /// </summary>
        public Exception Error { get { return m_Error; } }
        /// <summary>
        /// Whatever object argument passed to the original asynchronous method.
        /// </summary>
        public object UserToken { get { return m_UserToken; } }
        /// <summary>
        /// If the client aborted the call by calling CancelAsync.
        /// </summary>
        public bool Cancelled { get { return m_Cancelled; } }
    }
}
