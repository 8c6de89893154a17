using System;

namespace DorraNo.IxlaNex.API.News
{
    /// <summary>
    /// Completion of an asynchronous Update. Only the library constructs it, and it stores values
    /// as given, so UID and UserToken come back unchanged for matching the result to its request.
    /// </summary>
    public class UpdateCompletedEventArgs : EventArgs
    {
        private Exception m_Error = null;
        private string m_UID = null;
        private object m_UserToken = null;

        internal UpdateCompletedEventArgs(Exception error, string uid, object usertoken)
        {
            m_Error = error;
            m_UID = uid;
            m_UserToken = usertoken;
        }

        /// <summary>
        /// Exception if update fails. Normally it is a TransactionFailureException.
        /// </summary>
        public Exception Error { get { return m_Error; } }
        /// <summary>
        /// Update operation was applied to this transaction
        /// </summary>
        public string UID { get { return m_UID; } }
        /// <summary>
        /// Whatever object argument passed to the original
        /// asynchronous Update method.
        /// </summary>
        public object UserToken { get { return m_UserToken; } }
    }
}
