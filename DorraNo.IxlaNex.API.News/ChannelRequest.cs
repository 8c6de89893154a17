using System;

namespace DorraNo.IxlaNex.API.News
{
    /// <summary>
    /// A request and reply exchange on a channel of its own, opened with the first request and
    /// closed on Dispose. State is touched only on m_TaskQueue, and replies are handed to
    /// OnReply there.
    /// </summary>
    internal abstract class ChannelRequest : IDisposable
    {
        protected TaskQueue m_TaskQueue = new TaskQueue();
        protected IAccountInfoInternal m_AcctInfo;
        protected IEventLogger m_Logger;
        private MessageMgr m_MsgMgr;
        private IMessageContext m_Context;
        private bool m_Disposed;
        private bool m_Pending;

        protected ChannelRequest(IAccountInfoInternal acctInfo, IEventLogger logger, MessageMgr msgMgr)
        {
            m_AcctInfo = acctInfo;
            m_Logger = logger;
            m_MsgMgr = msgMgr;
        }

        /// <summary>
        /// Must run on the task queue. Returns the reason the request could not be sent, or null.
        /// </summary>
        protected Exception Send(string request)
        {
            if (m_Disposed)
            {
                return new ObjectDisposedException(ToString());
            }
            if (!m_AcctInfo.IsAccountNumberValid())
            {
                return new NotLoggedInException();
            }
            try
            {
                if (m_Context == null)
                {
                    m_Context = m_MsgMgr.CreateMessageContext();
                    m_Context.NewMessage += OnMessage;
                }
            }
            catch (Exception ex)
            {
                return ex;
            }
            m_Pending = true;
            m_Context.SendMessage(new AlertControlMessage(m_AcctInfo, request));
            return null;
        }

        private void OnMessage(object sender, InboundMessage e)
        {
            m_TaskQueue.Post(delegate(object s)
            {
                // An error, such as the one every channel gets when the connection drops, is
                // reported only while a request of this channel is pending.
                if (sender == m_Context && (m_Pending || !e.Error))
                {
                    m_Pending = !e.Error && !e.End;
                    OnReply(e, !e.Error ? null : string.IsNullOrEmpty(e.Data)
                        ? (Exception)new ConnectionFailureException("Network connection failed.")
                        : new QueryErrorException(e.Data));
                }
            });
        }

        /// <summary>
        /// Runs on the task queue with the reply, and the error it carries or null.
        /// </summary>
        protected abstract void OnReply(InboundMessage e, Exception error);

        /// <summary>
        /// Raises a completion event on a pool thread, so a handler may call back into this object.
        /// </summary>
        protected void Raise<T>(EventHandler<T> handler, T e) where T : EventArgs
        {
            if (handler != null)
            {
                MyThreadPool.Execute(delegate(object s)
                {
                    try
                    {
                        handler(this, e);
                    }
                    catch (Exception ex)
                    {
                        m_Logger.LogError(ModuleLogID.Error, ex.Message);
                    }
                });
            }
        }

        public void Dispose()
        {
            m_TaskQueue.Post(delegate(object s)
            {
                m_Disposed = true;
                if (m_Context != null)
                {
                    m_Context.NewMessage -= OnMessage;
                    m_Context.Close();
                    m_Context = null;
                }
            });
        }
    }
}
