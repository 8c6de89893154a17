/*
 * Reads a single story through the inherited channel request. StartReadAsync checks and sets the
 * busy flag on the caller's thread, builds the STORY request from the properties as they stand at
 * that moment, and posts the send to the task queue. The reply, or a send error, comes back
 * through OnReply, which clears the busy flag and raises Completed with the text and the requested
 * story ID.
 */
using System;

namespace DorraNo.IxlaNex.API.News
{
    /// <summary>
    /// Reads one story at a time in the given style sheet (PLAIN, HTML, XMLNEWS or one the server
    /// knows), with the stories chained before it when ShowChain is set.
    /// </summary>
    public interface IStoryRead : IDisposable
    {
        event EventHandler<StoryReadCompletedEventArgs> Completed;
        bool Busy { get; }
        string ResourceID { get; set; }
        string StyleSheet { get; set; }
        bool ShowChain { get; set; }
        void StartReadAsync(object userToken);
    }

    internal class StoryReadImp : ChannelRequest, IStoryRead
    {
        private volatile bool m_Busy;
        private string m_ReadingID;
        private object m_UserToken;

        public event EventHandler<StoryReadCompletedEventArgs> Completed;

        public StoryReadImp(IAccountInfoInternal acctInfo, IEventLogger logger, MessageMgr msgMgr)
            : base(acctInfo, logger, msgMgr)
        {
            // The defaults are an empty resource ID and the PLAIN style sheet; ShowChain starts
            // false.
            ResourceID = "";
            StyleSheet = "PLAIN";
        }

        /// <summary>
        /// True from StartReadAsync until its story or error is delivered.
        /// </summary>
        public bool Busy { get { return m_Busy; } }
        public string ResourceID { get; set; }
        public string StyleSheet { get; set; }
        public bool ShowChain { get; set; }

        public void StartReadAsync(object userToken)
        {
            // A call while busy is answered at once with a BusyException and leaves the read in
            // progress untouched.
            if (m_Busy)
            {
                Raise(Completed, new StoryReadCompletedEventArgs(new BusyException("A story read is in progress."),
                    false, null, ResourceID, false, false, userToken));
                return;
            }
            // Set before posting, so a call made straight after this one already sees the read as
            // busy.
            m_Busy = true;
            // ResourceID is copied now, so changing it during the read changes neither the request
            // nor the ID reported with the story.
            string rid = ResourceID;
            string request = string.Format("STORY\nResourceID={0}\nStyleSheet={1}\nShowChain={2}", rid, StyleSheet, ShowChain ? 1 : 0);
            m_TaskQueue.Post(delegate(object s)
            {
                m_ReadingID = rid;
                m_UserToken = userToken;
                Exception error = Send(request);
                if (error != null)
                {
                    // A failed send gets no reply, so its error is reported through OnReply with
                    // no message.
                    OnReply(null, error);
                }
            });
        }

        protected override void OnReply(InboundMessage e, Exception error)
        {
            // Cleared before Completed is raised, so a handler may start the next read. With an
            // error, e is null, the text is null, and begin and end are both reported as true.
            m_Busy = false;
            Raise(Completed, new StoryReadCompletedEventArgs(error, false, error == null ? e.Data : null, m_ReadingID,
                error != null || e.Begin, error != null || e.End, m_UserToken));
        }
    }
}
