/*
 * Carries channel-numbered messages over one socket: MessageMgr lends a channel ID to each
 * MessageContext, which builds a header and payload and raises Sending so the manager writes both
 * to the socket. Received bytes are read as a fixed-length header, then a payload of the length
 * that header states, and handed to the context registered under the header's channel, which
 * raises NewMessage. Closing a context raises Closing, which makes the manager unregister it and
 * return its ID. Each class posts its work to its own TaskQueue, and events are raised on
 * MyThreadPool. Start must be given a socket before anything is received.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Text;
using System.Net.Sockets;
using System.Threading;

namespace DorraNo.IxlaNex.API.News
{
    /// <summary>
    /// Hands the built header and payload from a MessageContext to MessageMgr, which sends them as
    /// two segments of one Send call.
    /// </summary>
    internal class Message2SendEventArgs : EventArgs
    {
        private byte[] m_HeaderBlock = null;
        private byte[] m_PayloadBlock = null;

        public Message2SendEventArgs(byte[] header, byte[] payload)
        {
            m_HeaderBlock = header;
            m_PayloadBlock = payload;
        }

        public byte[] HeaderBlock { get { return m_HeaderBlock; } }
        public byte[] PayloadBlock { get { return m_PayloadBlock; } }
    }

    /// <summary>
    /// One channel's endpoint: outgoing messages leave through Sending, incoming ones arrive
    /// through HandleNewMessage, and its own TaskQueue runs both.
    /// </summary>
    internal class MessageContext : IMessageContext, IDisposable
    {
        private TaskQueue m_TaskQueue = new TaskQueue();
        /// <summary>
        /// Reset to ChannelIDMgr.InvalidChannelID once closing has been reported.
        /// </summary>
        private int m_ChannelID;
        private string m_Name = "";
        private IEventLogger m_Logger = null;
        private bool m_Disposed = false;
        private object m_Tag = null;

        public MessageContext(int channelID, IEventLogger logger)
        {
            m_ChannelID = channelID;
            m_Logger = logger;
        }

        ~MessageContext()
        {
            Dispose(false);
        }

        /// <summary>
        /// Both Dispose and the finalizer end here; m_Disposed makes only the first call post
        /// OnClosing.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!m_Disposed)
            {
                OnClosing();
            }
            m_Disposed = true;
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Called by MessageMgr for routed payloads and for failure notices; the message is logged
        /// with the channel and then raised through NewMessage on this context's queue.
        /// </summary>
        internal void HandleNewMessage(InboundMessage msg)
        {
            m_TaskQueue.Post((s) =>
            {
                m_Logger.LogInfo(ModuleLogID.MessageMgr, (string.Format("{0}\t{1}", m_ChannelID, msg.Data)));

                var copy = NewMessage;
                if (copy != null)
                {
                    copy(this, msg);
                }
            });
        }

        public event EventHandler<InboundMessage> NewMessage;

        public void SendMessage(IOutboundMessage message)
        {
            m_TaskQueue.Post((s) =>
            {
                // The channel is stamped here, so a caller never sets ChannelID itself.
                message.ChannelID = m_ChannelID;
                byte[] payload = message.Payload;
                string payloadStr = Encoding.UTF8.GetString(payload);
                m_Logger.LogInfo(ModuleLogID.MessageMgr,
                    (string.Format("Channel:{0}\t{1}", m_ChannelID, payloadStr)));
                // The header's length field is the payload's byte count, not its character count,
                // since it takes payload.Length of the encoded bytes.
                byte[] header = QuipHeader.CreateQuipHeaderBuffer((ushort)m_ChannelID, message.SpecialFlag,
                        (uint)payload.Length, message.HeaderCommand, (ushort)(message.AccountNumb), message.Port);
                OnSending(header, payload);
            });
        }

        public void Close()
        {
            Dispose();
        }

        public object Tag { get { return m_Tag; } set { m_Tag = value; } }

        public string Name { get { return m_Name; } set { m_Name = value; } }

        public override string ToString()
        {
            return "chan=" + m_ChannelID.ToString();
        }

        /// <summary>
        /// When Closing has handlers they run on the pool and the ID is reset only in their
        /// finally, so the event still carries the real ID that MessageMgr needs to unregister this
        /// context and return the ID; with no handler the ID is reset at once.
        /// </summary>
        void OnClosing()
        {
            m_TaskQueue.Post((s) =>
            {
                var copy = Closing;
                if (copy != null)
                {
                    MyThreadPool.Execute((x) =>
                    {
                        try
                        {
                            copy(this, new MessageContextEventArgs(m_ChannelID));
                        }
                        finally
                        {
                            m_ChannelID = ChannelIDMgr.InvalidChannelID;
                        }
                    });
                }
                else
                {
                    m_ChannelID = ChannelIDMgr.InvalidChannelID;
                }
            });
        }

        public event EventHandler<MessageContextEventArgs> Closing;

        /// <summary>
        /// Raised on the pool with the blocks built by SendMessage; if no Sending handler is
        /// attached, the blocks are not passed anywhere.
        /// </summary>
        void OnSending(byte[] headerblock, byte[] payloadblock)
        {
            var copy = Sending;
            if (copy != null)
            {
                MyThreadPool.Execute((s) =>
                {
                    copy(this, new Message2SendEventArgs(headerblock,
                            payloadblock));
                });
            }
        }

        public event EventHandler<Message2SendEventArgs> Sending;
    }

    /// <summary>
    /// Owns the socket, the channel table and the receive state; every access to these fields
    /// happens inside work posted to m_TaskQueue.
    /// </summary>
    internal class MessageMgr
    {
        public delegate void CreateMessageContextCallback(CreateMessageContextEventArgs ctx);

        private TaskQueue m_TaskQueue = new TaskQueue();
        private IEventLogger m_Logger = null;
        /// <summary>
        /// Lends channel IDs to new contexts and takes them back when a context closes.
        /// </summary>
        private ChannelIDMgr m_ChannelIDMgr = new ChannelIDMgr();
        /// <summary>
        /// Routing table from channel ID to context, used to deliver received payloads and to
        /// notify every context of network errors.
        /// </summary>
        private Dictionary<int, MessageContext> m_MessageContexts = new Dictionary<int, MessageContext>();
        private Socket m_NetworkSocket = null;
        /// <summary>
        /// Starts at 102,400 bytes and is only ever grown, by the receive path, to fit a larger
        /// payload.
        /// </summary>
        private byte[] m_RxBuffer = new byte[100 * 1024];
        /// <summary>
        /// Bytes gathered so far for the header or payload currently being read.
        /// </summary>
        private int m_RxBufferOffSet = 0;
        /// <summary>
        /// Null while a header is being read; holds the parsed header while its payload is being
        /// read.
        /// </summary>
        private QuipHeader m_QuipHeader = null;

        /// <summary>
        /// Create a message manager instance.
        /// </summary>
        /// <param name="logger">Logger implementation.</param>
        public MessageMgr(IEventLogger logger)
        {
            m_Logger = logger;
        }

        /// <summary>
        /// Starts the message manager given a network connection associated with a
        /// socket to read messages from.  Once this has been called, received
        /// messages are delivered to their message contexts.
        /// </summary>
        /// <param name="socket">socket to use to use to read messages from</param>
        public void Start(Socket socket)
        {
            m_TaskQueue.Post((s) =>
            {
                m_Logger.LogInfo(
                    ModuleLogID.MessageMgr, 
                    "MessageMgr Start is invoked on socket:" + ((int)socket.Handle).ToString());
                // Each receive carries this socket in its AsyncContext, so completions from an
                // earlier socket are recognised and dropped in NetworkIOCompleted.
                m_NetworkSocket = socket;
                try
                {
                    m_RxBufferOffSet = 0;
                    m_QuipHeader = null;
                    // We only need minimum amount of receive to know
                    // if we need do further receive
                    m_Logger.LogVerbose(
                        ModuleLogID.MessageMgr,
                        "Async Receive on socket: " + ((int)m_NetworkSocket.Handle).ToString());
                    m_NetworkSocket.BeginReceive(m_RxBuffer, 0, QuipHeader.HeaderLength,
                                         SocketFlags.None, NetworkIOCompleted,
                                         new AsyncContext(this, m_NetworkSocket));

                    // Raised only if the first receive was posted without throwing.
                    OnStateChanged(new StateChangedEventArgs(true));
                }
                catch (Exception ex)
                {
                    m_Logger.LogError(ModuleLogID.MessageMgr, ex.Message);
                }
            });
        }

        /// <summary>
        /// Stops the message manager from reading messages, although messages may
        /// continue to be sent. Once this has been called, received messages are
        /// no longer delivered.
        /// </summary>
        public void Stop()
        {
            m_TaskQueue.Post((s) =>
            {
                m_Logger.LogInfo(ModuleLogID.MessageMgr, "MessageMgr Stop is invoked.");
                // A second Stop finds no socket and raises no second StateChanged.
                if (m_NetworkSocket == null)
                {
                    return;
                }
                // The socket is not closed here; clearing the field makes the pending receive's
                // completion return early and makes later sends report failure.
                m_NetworkSocket = null;
                m_RxBufferOffSet = 0;
                m_QuipHeader = null;
                OnStateChanged(new StateChangedEventArgs(false));
            });
        }

        /// <summary>
        /// A synchronous method to create a new message context if port available.
        /// </summary>
        public IMessageContext CreateMessageContext()
        {
            // The caller blocks until the queued work has run and then gets the result, or the
            // exception, on its own thread.
            IMessageContext newMessageContext = null;
            var ready = new ManualResetEvent(false);
            Exception exception = null;
            m_TaskQueue.Post((s) =>
            {
                try
                {
                    int chanID = m_ChannelIDMgr.BorrowID();
                    if (chanID == ChannelIDMgr.InvalidChannelID)
                    {
                        string error = "There are no more communication channels available.";
                        m_Logger.LogError(ModuleLogID.Error, error);

                        exception = new OutOfCommChannelException(error);
                        return;
                    }

                    MessageContext newChannel = new MessageContext(chanID, m_Logger);
                    // Subscribing both events wires this context's output to the socket and its
                    // teardown to the channel table.
                    newChannel.Closing += OnMessageContextClosing;
                    newChannel.Sending += OnMessageContextSending;
                    m_MessageContexts.Add(chanID, newChannel);
                    newMessageContext = newChannel;
                }
                finally
                {
                    // Set in finally, so the waiting caller is released on every path, including
                    // the early return when no ID is free.
                    ready.Set();
                }
            });
            ready.WaitOne();
            ready.Close();
            if (exception != null)
            {
                throw exception;
            }
            return newMessageContext;
        }

        /// <summary>
        /// An asynchronous method to create a new message context if port available.
        /// </summary>
        /// <param name="callback">Callback when message context is created or error occurs.</param>
        public void CreateMessageContextAsync(CreateMessageContextCallback callback)
        {
            // Same registration as CreateMessageContext, but the outcome, including running out of
            // channels, is delivered to the callback from queued work rather than thrown.
            m_TaskQueue.Post((s) =>
            {
                int chanID = m_ChannelIDMgr.BorrowID();
                if (chanID == ChannelIDMgr.InvalidChannelID)
                {
                    string error = "There are no more communication channels available.";
                    m_Logger.LogError(ModuleLogID.Error, error);

                    callback(new CreateMessageContextEventArgs(
                        null, new OutOfCommChannelException(error)));
                    return;
                }

                MessageContext newChannel = new MessageContext(chanID, m_Logger);
                newChannel.Closing += OnMessageContextClosing;
                newChannel.Sending += OnMessageContextSending;
                m_MessageContexts.Add(chanID, newChannel);
                callback(new CreateMessageContextEventArgs(
                        newChannel, null));
            });
        }

        /// <summary>
        /// Raised on the pool, so observers run outside the manager's queue.
        /// </summary>
        void OnInBoundDataAvailable(DataActivityEventArgs e)
        {
            var copy = InBoundDataAvailable;
            if (copy != null)
            {
                MyThreadPool.Execute((state) =>
                {
                    copy(this, e);
                });
            }
        }

        /// <summary>
        /// Implement this event to store/observe the sequence of message
        /// exchanges.
        /// </summary>
        public event EventHandler<DataActivityEventArgs> InBoundDataAvailable;

        /// <summary>
        /// Raised on the pool with true from Start and false from Stop.
        /// </summary>
        void OnStateChanged(StateChangedEventArgs e)
        {
            var copy = StateChanged;
            if (copy != null)
            {
                MyThreadPool.Execute((state) =>
                {
                    copy(this, e);
                });
            }
        }

        /// <summary>
        /// State change notification from Message Manager.
        /// </summary>
        public event EventHandler<StateChangedEventArgs> StateChanged;

        /// <summary>
        /// Removes the context, returns its ID and detaches both handlers; an ID not in the table
        /// is ignored, so a repeated closing does nothing.
        /// </summary>
        void OnMessageContextClosing(object sender, MessageContextEventArgs e)
        {
            m_TaskQueue.Post((s) =>
            {
                int chanID = e.ChannelID;
                if (m_MessageContexts.ContainsKey(chanID))
                {
                    MessageContext ctx = m_MessageContexts[chanID];
                    m_MessageContexts.Remove(chanID);
                    m_ChannelIDMgr.ReturnID(chanID);
                    ctx.Closing -= OnMessageContextClosing;
                    ctx.Sending -= OnMessageContextSending;
                }
            });
        }

        /// <summary>
        /// The sender is the MessageContext that raised Sending; any failure is reported back to it
        /// as an InboundMessage with Error true and empty data.
        /// </summary>
        void OnMessageContextSending(object sender, Message2SendEventArgs e)
        {
            m_TaskQueue.Post((s) =>
            {
                if ((m_NetworkSocket == null) ||
                    (m_NetworkSocket.Connected == false))
                {
                    m_Logger.LogError(ModuleLogID.MessageMgr,
                        "No socket available to send message.");
                    // Inform the sending MessageContext the fail error
                    var notsent = new InboundMessage("", true, false, false);  // Message send failed
                    var mc = sender as MessageContext;
                    mc.HandleNewMessage(notsent);
                    return;
                }
                try
                {
                    List<ArraySegment<byte>> bufferlist = new List<ArraySegment<byte>>(2);
                    bufferlist.Add(new ArraySegment<byte>(e.HeaderBlock));
                    bufferlist.Add(new ArraySegment<byte>(e.PayloadBlock));
                    Stopwatch sw = new Stopwatch();
                    sw.Start();
                    // Header and payload go out in one call as a list of two segments; the count
                    // sent and the header in hex are logged afterwards.
                    int nSent = m_NetworkSocket.Send(bufferlist, SocketFlags.None);
                    m_Logger.LogInfo(ModuleLogID.SocketTxByte, "Socket send took (ms):" + sw.ElapsedMilliseconds.ToString());
                    m_Logger.LogInfo(ModuleLogID.SocketTxByte, string.Format("{0} bytes sent Header[{1}] Payload[{2}]",
                            nSent, BitConverter.ToString(e.HeaderBlock).Replace("-", ""),
                            Encoding.UTF8.GetString(e.PayloadBlock)));
                }
                catch (Exception)
                {
                    m_Logger.LogError(ModuleLogID.Error, "Failed to send message.");
                    // Inform the sending MessageContext the fail error
                    var notsent = new InboundMessage("", true, false, false);  // Message send failed
                    var mc = sender as MessageContext;
                    mc.HandleNewMessage(notsent);
                }
            });
        }

        /// <summary>
        /// Handle Network IO errors.
        /// </summary>
        void HandleNetworkIOError()
        {
            m_TaskQueue.Post((s) =>
            {
                if (m_MessageContexts.Count == 0)
                {
                    return;
                }
                List<MessageContext> contexts = new List<MessageContext>(m_MessageContexts.Values);
                var err = new InboundMessage("", true, false, false);
                foreach (var ctx in contexts)
                {
                    ctx.HandleNewMessage(err);
                }
            });
        }

        /// <summary>
        /// Process incoming message.
        /// </summary>
        /// <param name="header">Raw header to handle.</param>
        /// <param name="payload">The raw bytes of the message payload.</param>
        void ProcessRxQuipMessage(QuipHeader header, string payload)
        {
            m_TaskQueue.Post((s) =>
            {
                int chanID = header.ChannelID;
                OnInBoundDataAvailable(new DataActivityEventArgs(chanID, payload, true));
                if (m_MessageContexts.ContainsKey(chanID))
                {
                    MessageContext ctx = m_MessageContexts[chanID];
                    var inmsg = new InboundMessage(payload, 
                        header.IsCommandError, header.IsMessageBegin, header.IsMessageEnd);
                    ctx.HandleNewMessage(inmsg);
                }
                else
                {
                    m_Logger.LogInfo(ModuleLogID.MessageMgr,
                        string.Format("ProcessRxQuipMessage - unused channel {0} has data: [{1}]", chanID, payload));
                }
            });
        }

        /// <summary>
        /// Network IO call back. Process the received buffer with message header
        /// or partial message at the head. Restart IO if partial message at
        /// the end.
        /// </summary>
        /// <param name="ar"></param>
        void NetworkIOCompleted(IAsyncResult ar)
        {
            // Posted so the buffer, offset and header are touched only from queued work.
            m_TaskQueue.Post((s) =>
            {
                AsyncContext acontext = (AsyncContext)ar.AsyncState;
                // Covers a socket replaced by Start or cleared by Stop: the stale completion is
                // dropped without EndReceive and without posting a new read.
                if (acontext.OperatingSocket != m_NetworkSocket)
                {
                    // socket is changed. This call back is no longer needed.
                    m_Logger.LogInfo(ModuleLogID.Error, "NetworkIOCompleted - socket was changed.");
                    return;
                }
                // Returning here posts no further receive, so reading stops on this socket.
                if (!m_NetworkSocket.Connected)
                {
                    // Something is wrong if socket is disconnected (no data is available)
                    m_Logger.LogInfo(ModuleLogID.Error, "NetworkIOCompleted - socket Connected is false.");
                    return;
                }
                int bytesRead = 0;
                try
                {
                    bytesRead = m_NetworkSocket.EndReceive(ar);
                }
                catch (Exception ex)
                {
                    // The {0} placeholder is filled below with the socket error code, for example
                    // "(Socket Error:ConnectionReset) ", or with an empty string for other
                    // exceptions.
                    string error = "EndReceive: {0}" + ex.Message;
                    string ioerrcode = "";
                    if (ex is SocketException)
                    {
                        SocketException sioerr = (SocketException)ex;
                        ioerrcode += string.Format("(Socket Error:{0}) ", sioerr.SocketErrorCode);
                    }
                    error = string.Format(error, ioerrcode);
                    m_Logger.LogError(ModuleLogID.Error, error);
                    HandleNetworkIOError();
                    return;
                }
                try
                {
                    m_Logger.LogInfo(ModuleLogID.SocketRxByte, string.Format("{0} bytes received", bytesRead));
                    // A zero-byte completion means the peer closed the connection, so every
                    // context is notified and reading stops.
                    if (bytesRead == 0)
                    {
                        m_Logger.LogError(ModuleLogID.Error, "Received 0 byte - remote socket closed.");
                        HandleNetworkIOError();
                        return;
                    }
                    // For a header read returning less than the specified number of bytes
                    // is valid since the header is designed not to take up the full message
                    // length.
                    int desiredSize =
                        (m_QuipHeader == null ? QuipHeader.HeaderLength :
                        (int)m_QuipHeader.PayloadLength);
                    // The offset accumulates across partial reads of the same header or payload.
                    int rBufLen = m_RxBufferOffSet + bytesRead;
                    m_RxBufferOffSet = rBufLen;
                    // Check if we have more data for this header
                    if (rBufLen < desiredSize)
                    {
                        int moreLen = desiredSize - rBufLen;
                        // Grow the receive buffer only as the payload actually arrives
                        if (m_RxBufferOffSet >= m_RxBuffer.Length)
                        {
                            // Example for a 300,000-byte payload: the first read fills 102,400
                            // bytes, the buffer grows to min(204,800, 300,000) and 102,400 more
                            // are read, then it grows to 300,000 and the last 95,200 bytes are
                            // read.
                            int newSize = (int)Math.Min((long)m_RxBuffer.Length * 2, desiredSize);
                            Array.Resize(ref m_RxBuffer, newSize);
                        }
                        // Never asks for more than the current unit still needs, so bytes
                        // belonging to the next header are not pulled into this payload.
                        int readLen = Math.Min(moreLen, m_RxBuffer.Length - m_RxBufferOffSet);
                        // still need to read at least one more byte by pass the current ar result
                        m_Logger.LogVerbose(
                            ModuleLogID.MessageMgr,
                            "Async received on socket: " + ((int)m_NetworkSocket.Handle).ToString());
                        m_Logger.LogVerbose(
                            ModuleLogID.MessageMgr, 
                            string.Format("Still need {0} more bytes.", moreLen.ToString()));
                        m_NetworkSocket.BeginReceive(m_RxBuffer, m_RxBufferOffSet, readLen,
                                SocketFlags.None, NetworkIOCompleted,
                                new AsyncContext(this, m_NetworkSocket));
                        return;
                    }

                    QuipHeader header;
                    if (m_QuipHeader == null)
                    {
                        // The header is parsed from the buffer start; a null result means the
                        // bytes are not a valid header, and reading stops after contexts are
                        // notified.
                        header = QuipHeader.Create(m_RxBuffer, QuipHeader.HeaderLength);
                        if (header == null)
                        {
                            // Invalid header received
                            m_Logger.LogError(ModuleLogID.Error,
                                string.Format("Invalid QUIP header (in hex)[{0}]",
                                BitConverter.ToString(m_RxBuffer, 0, QuipHeader.HeaderLength)));
                            HandleNetworkIOError();
                            return;
                        }
                        m_Logger.LogVerbose(ModuleLogID.MessageMgr,
                            "QUIP header arrived.");

                        m_QuipHeader = header;
                        // The payload is collected from the buffer start, over the header bytes
                        // just parsed.
                        m_RxBufferOffSet = 0;
                        int payloadLength = (int)m_QuipHeader.PayloadLength;
                        // A payload larger than the buffer starts with a buffer-sized read and
                        // continues through the growth path above.
                        int firstReadLen = Math.Min(payloadLength, m_RxBuffer.Length);
                        if (payloadLength == 0)
                        {
                            // An empty payload has no bytes to wait for: it is delivered now and
                            // the next header is read, as after any other payload.
                            ProcessRxQuipMessage(m_QuipHeader, "");
                            m_QuipHeader = null;
                            firstReadLen = QuipHeader.HeaderLength;
                        }
                        // We have read the head, now read the payload
                        m_Logger.LogVerbose(ModuleLogID.MessageMgr,
                            "Async receive on socket: " + ((int)m_NetworkSocket.Handle).ToString());
                        m_NetworkSocket.BeginReceive(
                                m_RxBuffer, 0, firstReadLen,
                                SocketFlags.None, NetworkIOCompleted,
                                new AsyncContext(this, m_NetworkSocket));
                    }
                    else
                    {
                        // Have payload now
                        string payload;
                        // A payload whose last byte is zero has that byte dropped, so a
                        // PayloadLength of 6 holding "hello" plus a zero byte yields "hello".
                        int dataSize = (int)m_QuipHeader.PayloadLength;  /* 1.4 TCP header has extra null terminator */
                        if ((dataSize > 0) && (m_RxBuffer[dataSize - 1] == 0x00))
                        {
                            dataSize--;
                        }
                        m_Logger.LogVerbose(
                            ModuleLogID.MessageMgr,
                            string.Format("QUIP payload arrived: {0} bytes.", dataSize));
                        // Decoding only once the whole payload is in keeps multibyte UTF-8
                        // characters that were split across reads intact.
                        payload = Encoding.UTF8.GetString(m_RxBuffer, 0, dataSize);
                        ProcessRxQuipMessage(m_QuipHeader, payload);
                        // Handle potentially partial next header
                        m_QuipHeader = null;
                        // The state returns to header reading, and the next read asks for exactly
                        // one header length.
                        m_RxBufferOffSet = 0;
                        m_Logger.LogVerbose(
                            ModuleLogID.MessageMgr,
                            "Async Receive on socket: " + ((int)m_NetworkSocket.Handle).ToString());
                        m_NetworkSocket.BeginReceive(
                            m_RxBuffer, 0, QuipHeader.HeaderLength,
                            SocketFlags.None, NetworkIOCompleted,
                            new AsyncContext(this, m_NetworkSocket));
                    }
                }
                catch (Exception ex)
                {
                    // Any other failure while handling the data is logged, contexts are notified,
                    // and no new receive is posted.
                    m_Logger.LogError(ModuleLogID.Error, ex.Message);
                    HandleNetworkIOError();
                }
            });
        }
    }
}
