using System;
using System.Collections.Generic;

namespace DorraNo.IxlaNex.API.News
{
    /// <summary>
    /// Result of an asynchronous Alert request. UID is the IxlaNex UID passed in by that request
    /// and UserToken is the caller's own object, so a handler can match the reply. Headlines is the
    /// list instance as passed in, not a copy.
    /// </summary>
    public class AlertEventArgs : EventArgs
    {
        private List<IHeadline> m_Headlines;
        private Exception m_Error;
        private string m_UID;
        private object m_UserToken;

        internal AlertEventArgs(List<IHeadline> headlines, Exception error,
            string uid, object usertoken)
        {
            m_Headlines = headlines;
            m_Error = error;
            m_UID = uid;
            m_UserToken = usertoken;
        }

        /// <summary>
        /// Null if error happened
        /// </summary>
        public List<IHeadline> Headlines { get { return m_Headlines; } }
        /// <summary>
        /// It will be null if error has not occurred
        /// </summary>
        public Exception Error { get { return m_Error; } }
        /// <summary>
        /// IxlaNex UID for the action this event is generated.
        /// It will be passed in by the Alert request.
        /// </summary>
        public string UID { get { return m_UID; } }
        /// <summary>
        /// Whatever object argument passed to the original asynchronous method.
        /// </summary>
        public object UserToken { get { return m_UserToken; } }
    }
}
