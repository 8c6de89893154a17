/*
 * Keeps a news alert profile on the client, tracks edits to its filter settings, and turns them
 * into text commands that create, change, suspend, delete, start or stop the matching profile on a
 * server. Delete, update, suspend, start and stop post their work to m_TaskQueue; that work checks
 * the alert's state, sends a command through the alert's own message context and records a
 * TransactionState. Server replies arrive in OnAlertMessageHandler, which either matches them as
 * an acknowledgement in ProcessAckMessage or parses the text as headlines for AlertReady. State
 * and completion events are dispatched through MyThreadPool.Execute, with handler exceptions
 * logged rather than passed on. Filter setters mark the alert dirty, and StartStreamingAsync sends
 * an update first when the alert is dirty or not yet on the server. Parse rebuilds an alert from a
 * profile line in the layout BuildUpdateCommand writes, and each alert borrows an ID from
 * AlertIDMgr that it hands back on delete or dispose.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace DorraNo.IxlaNex.API.News
{
    /// <summary>
    /// Represents a server side profile whose data resides on the server.
    /// </summary>
    internal class Alert : IAlert, IDisposable
    {
        /// <summary>
        /// These acknowledgement texts are compared in ProcessAckMessage with string.Equals, so a
        /// reply must match exactly, with no extra whitespace or different case, to end a
        /// transaction; any other reply falls through to headline parsing.
        /// </summary>
        private static readonly string ADDOKID = "ADD_OK";
        private static readonly string CHANGEOKID = "CHANGE_OK";
        private static readonly string INACTIVEOKID = "INACTIVE_OK";
        private static readonly string DELETEOKID = "DELETE_OK";

        /// <summary>
        /// Wires the account is entitled to; Headline.Parse receives this list for each incoming
        /// line, and BuildUpdateCommand looks up the "AM" entry in it to decide the default wire
        /// filter.
        /// </summary>
        List<IWireInfo> m_EntitledWires;
        IEventLogger m_Logger;

        MessageMgr m_MsgMgr;
        IAccountNumber m_AcctNumber;
        AlertIDMgr m_AlertIDMgr;
        /// <summary>
        /// True once the profile exists on the server: set in the constructor for an ID given by
        /// the server and after an update acknowledgement. While false, DeleteAsync and
        /// SuspendAsync finish locally and StartStreamingAsync sends an update first.
        /// </summary>
        bool m_CopyOnServer;
        IMessageContext m_MessageContext;
        /// <summary>
        /// The borrowed ID used in every command string; it becomes AlertIDMgr.InvalidProfileID
        /// once handed back, which also keeps Dispose from returning it a second time.
        /// </summary>
        int m_AlertID;
        bool m_PropertyDirty;
        bool m_Disposed;
        /// <summary>
        /// The two timestamps detect edits made while an update is in flight: UpdateAsync copies
        /// the modified time into the updated time when it sends, each PropertyDirty assignment
        /// refreshes the modified time, and ProcessAckMessage clears the dirty flag only if the two
        /// still match.
        /// </summary>
        DateTime m_LastTimePropertiesModified = DateTime.UtcNow;
        DateTime m_LastTimePropertiesUpdated = DateTime.UtcNow;

        /// <summary>
        /// The defaults describe exclude mode with an empty code list, so BuildUpdateCommand may
        /// write an "AM" exclusion in place of explicit codes.
        /// </summary>
        bool m_IsExclude = true;
        string m_WireCodes = "";
        bool m_BackFillEnabled = false;
        bool m_ShowAll = false;
        bool m_HLineTagOnly = false;
        bool m_SuppressHLineOnly = false;
        bool m_SuppressTempStories = false;


        MetaDataType m_MetaData = MetaDataType.TickersAndCodes;
        uint m_InterestLevel = 1;
        string m_FilterString = "*";
        /// <summary>
        /// Ranges from -1 to 9, where -1 leaves the R flag out of update commands.
        /// </summary>
        int m_Relevance = -1;
        /// <summary>
        /// A new GUID gives each alert a distinct UID until one is assigned; the UID travels in
        /// quotes at the end of each update command and is passed in the completion and AlertReady
        /// arguments.
        /// </summary>
        string m_UID = Guid.NewGuid().ToString();
        public event EventHandler<AlertStateChangedEventArgs> StateChanged;
        AlertState m_State = AlertState.Inactive;
        /// <summary>
        /// When true, the filter setters, the UID setter and the wire code methods throw
        /// PropertyReadOnlyException, and delete, update and suspend are refused; Parse sets it for
        /// profiles whose UID starts with the 0x01 character.
        /// </summary>
        bool m_ReadOnly;

        /// <summary>
        /// The token of the delete, update or suspend in flight, echoed in its completion;
        /// m_AlertUserToken, declared below, belongs to streaming and goes into the AlertReady
        /// arguments for headlines and server errors.
        /// </summary>
        object m_UserToken;

        /// <summary>
        /// None means no server transaction is outstanding; delete, update, suspend and start
        /// refuse while it is anything else, and ProcessAckMessage or HandleError sets it back to
        /// None when the reply arrives.
        /// </summary>
        TransactionState m_TransactState;
        public event EventHandler<TransactionStateChangedEventArgs> TransactStateChanged;
        
        public event EventHandler<DeleteCompletedEventArgs> DeleteCompleted;
        /// <summary>
        /// Internal handlers on this event run before the public DeleteCompleted handlers and
        /// before the per-call callback; see OnDeleteCompleted.
        /// </summary>
        internal event EventHandler<DeleteCompletedEventArgs> HighestPriorityDeleteCompleted;
        /// <summary>
        /// Callback passed to the delete in flight. OnDeleteCompleted reads and clears it, so each
        /// stored callback is invoked for one completion only.
        /// </summary>
        EventHandler<DeleteCompletedEventArgs> m_DeleteCompletedCallBack;

        public event EventHandler<UpdateCompletedEventArgs> UpdateCompleted;
        EventHandler<UpdateCompletedEventArgs> m_UpdateCompletedCallBack;

        public event EventHandler<SuspendCompletedEventArgs> SuspendCompleted;
        EventHandler<SuspendCompletedEventArgs> m_SuspendCompletedCallBack;
        object m_AlertUserToken;
        /// <summary>
        /// Set when StartStreamingAsync has to wait for an update; StopStreaming clears it while
        /// the alert is not yet streaming, and the update callback then skips the start.
        /// </summary>
        bool m_StartStreamingPending;

        public event EventHandler<AlertEventArgs> AlertReady;

        internal event EventHandler<AlertUidValidatingEventArgs> UidValidating;

        /// <summary>
        /// The asynchronous operations, StopStreaming, SendDrainMessage and the inbound message
        /// handler do their work inside delegates posted here rather than inline; state checks and
        /// transitions happen inside those delegates.
        /// </summary>
        TaskQueue m_TaskQueue = new TaskQueue();

        /// <summary>
        /// Set by SendDrainMessage when an update is in flight; ProcessAckMessage sends the
        /// deferred drain command after the update acknowledgement and clears it.
        /// </summary>
        bool m_NeedToSendProfilesDrainMessageASAP = false;

        /// <summary>
        /// A valid alertID means the profile already exists on the server: the manager must agree
        /// to lend that exact ID, and the alert starts with CopyOnServer true. InvalidProfileID
        /// asks the manager for any free ID and marks the alert as local only. Either failure
        /// throws OutOfAlertException before any message context exists.
        /// </summary>
        public Alert(AlertIDMgr alertIDMgr, IAccountNumber acctNumber, IEventLogger logger,
            List<IWireInfo> entitledWires, MessageMgr msgmgr, int alertID)
        {
            m_AlertIDMgr = alertIDMgr;
            m_AcctNumber = acctNumber;
            m_Logger = logger;
            m_EntitledWires = entitledWires;
            m_MsgMgr = msgmgr;

            if (AlertIDMgr.InvalidProfileID != alertID)
            {
                // this is a constructed object from the server that already has a given ID
                if (!m_AlertIDMgr.BorrowID(alertID))
                {
                    throw new OutOfAlertException("There are no more alert IDs left.");
                }

                m_AlertID = alertID;
                m_CopyOnServer = true;
            }
            else
            {
                m_CopyOnServer = false;
                m_AlertID = m_AlertIDMgr.BorrowID();
                if (AlertIDMgr.InvalidProfileID == m_AlertID)
                {
                    throw new OutOfAlertException("There are no more alert IDs left.");
                }
            }

            // Each alert gets its own context, and only messages from this context are handled;
            // its NewMessage event feeds OnAlertMessageHandler.
            m_MessageContext = m_MsgMgr.CreateMessageContext();
            m_MessageContext.NewMessage += new EventHandler<InboundMessage>(OnAlertMessageHandler);
        }

        /// <summary>
        /// The finalizer passes false, so it skips the message context but still returns the
        /// borrowed ID to AlertIDMgr.
        /// </summary>
        ~Alert()
        {
            Dispose(false);
        }

        /// <summary>
        /// Managed cleanup unhooks and disposes the message context; the ID return runs on both
        /// paths and is guarded by the InvalidProfileID check. An alert already deleted has
        /// m_Disposed set, so nothing here runs for it again.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!m_Disposed)
            {
                if (disposing)
                {
                    if (m_MessageContext != null)
                    {
                        m_MessageContext.NewMessage -= new EventHandler<InboundMessage>(OnAlertMessageHandler);
                        m_MessageContext.Dispose();
                        m_MessageContext = null;
                    }
                }

                if (m_AlertID != AlertIDMgr.InvalidProfileID)
                {
                    m_AlertIDMgr.ReturnID(m_AlertID);
                    m_AlertID = AlertIDMgr.InvalidProfileID;
                }
            }

            m_Disposed = true;
        }

        public void Dispose()
        {
            Dispose(true);
            // Suppressing finalization keeps the finalizer from running Dispose(false) after this
            // call has already released everything.
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Runs for each message from the context. The queued work drops messages once the alert is
        /// disposed or when the sender is no longer the current context, which is the case after a
        /// delete has set the context to null. Error messages go to HandleError; other text is
        /// first tried as an acknowledgement and otherwise split into lines, each parsed as a
        /// headline.
        /// </summary>
        void OnAlertMessageHandler(object sender, InboundMessage e)
        {
            m_TaskQueue.Post(new System.Threading.WaitCallback(delegate(object s)
            {
                if (m_Disposed)
                {
                    return;
                }

                if (!sender.Equals(m_MessageContext))
                {
                    return;
                }

                if (e.Error)
                {
                    HandleError(e);
                    return;
                }

                if (!ProcessAckMessage(e.Data))
                {
                    // Headlines are gathered per message and reported in one AlertReady event,
                    // even when every line failed to parse and the list is empty; the event is
                    // raised whatever the alert's State is.
                    List<IHeadline> entitledHeadlines = new List<IHeadline>();
                    System.IO.StringReader sr = new System.IO.StringReader(e.Data);
                    string toParse = sr.ReadLine();
                    while (null != toParse)
                    {
                        IHeadline hline = Headline.Parse(toParse, m_EntitledWires, m_Logger);
                        if (null == hline)
                        {
                            // this may cause data loss and the server may not be
                            // able to detect it.
                            m_Logger.LogError(ModuleLogID.HeadlineError, "Headline parsing error: " + toParse);
                        }
                        else
                        {
                            entitledHeadlines.Add(hline);
                        }
                        toParse = sr.ReadLine();
                    } // while (null != toParse)

                    OnAlertReady(new AlertEventArgs(entitledHeadlines, null, this.UID, m_AlertUserToken));
                } // if this is not the "Ack" message for an Alert transaction

                return;
            }));
        }

        /// <summary>
        /// An empty or null message text becomes ConnectionFailureException, any other text a
        /// QueryErrorException carrying it. A streaming alert reports the error through AlertReady
        /// with no headlines; then any outstanding transaction is reset to None and completed with
        /// the same exception, so a failed delete leaves the ID and context in place and the alert
        /// accepts new operations.
        /// </summary>
        void HandleError(InboundMessage e)
        {
            System.Exception ex;
            if (string.IsNullOrEmpty(e.Data))
            {
                ex = new ConnectionFailureException("Network connection failed.");
            }
            else
            {
                ex = new QueryErrorException(e.Data);
            }

            if (AlertState.Streaming == State)
            {
                OnAlertReady(new AlertEventArgs(new List<IHeadline>(), ex, this.UID, m_AlertUserToken));
            }

            // if this is a response for a delete/update/suspend, that transaction needs to be handled
            if (TransactionState.None == TransactState)
            {
                return;
            }

            if (TransactionState.Deleting == TransactState)
            {
                TransactState = TransactionState.None;
                OnDeleteCompleted(new DeleteCompletedEventArgs(ex, this.UID, m_UserToken));
            }
            else if (TransactionState.Updating == TransactState)
            {
                TransactState = TransactionState.None;
                OnUpdateCompleted(new UpdateCompletedEventArgs(ex, this.UID, m_UserToken));
            }
            else if (TransactionState.Suspending == TransactState)
            {
                TransactState = TransactionState.None;
                OnSuspendCompleted(new SuspendCompletedEventArgs(ex, this.UID, m_UserToken));
            }
        } // HandleError method

        /// <summary>
        /// Returns true only when the reply is the acknowledgement for the transaction in flight;
        /// that transaction is then finished here and its completion raised. With no transaction,
        /// or a reply that does not match, it returns false and the caller parses the text as
        /// headlines, so a delete in flight ends only on DELETE_OK or on an error message.
        /// </summary>
        bool ProcessAckMessage(string response)
        {
            if (TransactionState.None == TransactState)
            {
                return false;
            }

            if (TransactionState.Deleting == TransactState)
            {
                if (response.Equals(DELETEOKID))
                {
                    TransactState = TransactionState.None;

                    // A confirmed delete tears the alert down in place of Dispose: the handler is
                    // unhooked, the context closed and dropped, the ID handed back and m_Disposed
                    // set, so later messages are ignored and later operations refused.
                    m_MessageContext.NewMessage -= new EventHandler<InboundMessage>(OnAlertMessageHandler);
                    m_MessageContext.Close();
                    m_MessageContext = null;

                    m_AlertIDMgr.ReturnID(m_AlertID);
                    m_AlertID = AlertIDMgr.InvalidProfileID;
                    m_Disposed = true;
                    OnDeleteCompleted(new DeleteCompletedEventArgs(null, this.UID, m_UserToken));
                    return true;
                }
            }
            else if (TransactionState.Updating == TransactState)
            {
                // Either acknowledgement text ends an update; after it the alert counts as present
                // on the server, so later deletes and suspends go to the server.
                if (response.Equals(CHANGEOKID) || response.Equals(ADDOKID))
                {
                    TransactState = TransactionState.None;
                    this.CopyOnServer = true;
                    //check the case if properties are changed after the last
                    //time we sent the update message to the server.
                    if (m_LastTimePropertiesUpdated.Equals(m_LastTimePropertiesModified))
                    {
                        this.PropertyDirty = false;
                    }

                    OnUpdateCompleted(new UpdateCompletedEventArgs(null, this.UID, m_UserToken));

                    //we delay the drain message until we received the update_ok message. This is because
                    //the drain message must arrive at the server after the update message, if it arrives before
                    //the update message, then the server will stream the matching story with alert id of 0 to the client.
                    if (m_NeedToSendProfilesDrainMessageASAP)
                    {
                        m_NeedToSendProfilesDrainMessageASAP = false;
                        AlertControlMessage msg =
                            new AlertControlMessage(this.m_AcctNumber, string.Format("!{0} 80 DI", this.m_AlertID));
                        m_MessageContext.SendMessage(msg);
                    }
                    return true;
                }
            }
            else if (TransactionState.Suspending == TransactState)
            {
                if (response.Equals(INACTIVEOKID))
                {
                    TransactState = TransactionState.None;
                    // The field is assigned directly rather than through State, so no StateChanged
                    // event is raised for this change.
                    m_State = AlertState.Inactive;

                    OnSuspendCompleted(new SuspendCompletedEventArgs(null, this.UID, m_UserToken));
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Set by the constructor and by an update acknowledgement; DeleteAsync, SuspendAsync and
        /// StartStreamingAsync read it to decide whether a server round trip is needed.
        /// </summary>
        internal bool CopyOnServer
        {
            get
            {
                return m_CopyOnServer;
            }
            set
            {
                m_CopyOnServer = value;
            }
        }

        /// <summary>
        /// Every assignment, false included, stamps m_LastTimePropertiesModified with the current
        /// UTC time, which ProcessAckMessage compares against; the setters assign true only when a
        /// value actually changes.
        /// </summary>
        internal bool PropertyDirty
        {
            get
            {
                return m_PropertyDirty;
            }
            set
            {
                m_PropertyDirty = value;
                m_LastTimePropertiesModified = DateTime.UtcNow;
            }
        }

        /// <summary>
        /// Switches to include mode with the given codes. The comparison ignores case, so passing
        /// "am" while already including "AM" changes nothing and leaves the alert clean, while any
        /// call in exclude mode switches mode and marks it dirty.
        /// </summary>
        public void IncludeWireCodes(string wireCodes)
        {
            if (this.ReadOnly)
            {
                throw new PropertyReadOnlyException(ToString());
            }

            if ((m_IsExclude)
                || (!m_WireCodes.Equals(wireCodes, StringComparison.OrdinalIgnoreCase)))
            {
                m_IsExclude = false;
                m_WireCodes = wireCodes;
                PropertyDirty = true;
            }
        }

        /// <summary>
        /// Mirror of IncludeWireCodes: switches to exclude mode, again treating codes that differ
        /// only in case as unchanged when already excluding.
        /// </summary>
        public void ExcludeWireCodes(string wireCodes)
        {
            if (this.ReadOnly)
            {
                throw new PropertyReadOnlyException(ToString());
            }

            if ((!m_IsExclude)
                || (!m_WireCodes.Equals(wireCodes, StringComparison.OrdinalIgnoreCase)))
            {
                m_IsExclude = true;
                m_WireCodes = wireCodes;
                PropertyDirty = true;
            }
        }

        public bool Include
        {
            get { return !m_IsExclude; }
        }

        public string WireCodes
        {
            get
            {
                return m_WireCodes;
            }
        }

        /// <summary>
        /// Used by Parse to set codes and mode in one step. Unlike the public methods it compares
        /// codes with case, so "am" replacing "AM" counts as a change.
        /// </summary>
        void SetWireCodes(string wireCodes, bool exclude)
        {
            if (this.ReadOnly)
            {
                throw new PropertyReadOnlyException(ToString());
            }

            if ((m_IsExclude != exclude) || (!m_WireCodes.Equals(wireCodes)))
            {
                m_WireCodes = wireCodes;
                m_IsExclude = exclude;
                PropertyDirty = true;
            }
        }

        /// <summary>
        /// Each filter setter below follows the same pattern: refuse when ReadOnly, then store and
        /// mark dirty only if the value differs, so assigning the current value leaves
        /// PropertyDirty and its timestamp untouched. With backfill on, both the update and the
        /// start streaming commands write the ID after a doubled '!'.
        /// </summary>
        public bool BackFillEnabled
        {
            get
            {
                return m_BackFillEnabled;
            }
            set
            {
                if (this.ReadOnly)
                {
                    throw new PropertyReadOnlyException(ToString());
                }

                if (value != m_BackFillEnabled)
                {
                    m_BackFillEnabled = value;
                    PropertyDirty = true;
                }
            }
        }

        public bool ShowAll
        {
            get
            {
                return m_ShowAll;
            }
            set
            {
                if (this.ReadOnly)
                {
                    throw new PropertyReadOnlyException(ToString());
                }

                if (value != m_ShowAll)
                {
                    m_ShowAll = value;
                    PropertyDirty = true;
                }
            }
        }

        public bool HLineTagOnly
        {
            get
            {
                return m_HLineTagOnly;
            }
            set
            {
                if (this.ReadOnly)
                {
                    throw new PropertyReadOnlyException(ToString());
                }

                if (value != m_HLineTagOnly)
                {
                    m_HLineTagOnly = value;
                    PropertyDirty = true;
                }
            }
        }

        public bool SuppressHLineOnly
        {
            get
            {
                return m_SuppressHLineOnly;
            }
            set
            {
                if (this.ReadOnly)
                {
                    throw new PropertyReadOnlyException(ToString());
                }

                if (value != m_SuppressHLineOnly)
                {
                    m_SuppressHLineOnly = value;
                    PropertyDirty = true;
                }
            }
        }

        public bool SuppressTempStories
        {
            get
            {
                return m_SuppressTempStories;
            }
            set
            {
                if (this.ReadOnly)
                {
                    throw new PropertyReadOnlyException(ToString());
                }

                if (value != m_SuppressTempStories)
                {
                    m_SuppressTempStories = value;
                    PropertyDirty = true;
                }
            }
        }

        public MetaDataType MetaData
        {
            get
            {
                return m_MetaData;
            }
            set
            {
                if (this.ReadOnly)
                {
                    throw new PropertyReadOnlyException(ToString());
                }

                if (value != m_MetaData)
                {
                    m_MetaData = value;
                    PropertyDirty = true;
                }
            }
        }

        /// <summary>
        /// Written as decimal text right after '&amp;' at the start of the update command; Parse
        /// reads it back from that single position, e.g. "&amp;3" gives 3, and a non-digit there
        /// gives 0.
        /// </summary>
        public uint IntersetLevel
        {
            get
            {
                return m_InterestLevel;
            }
            set
            {
                if (this.ReadOnly)
                {
                    throw new PropertyReadOnlyException(ToString());
                }

                if (value != m_InterestLevel)
                {
                    m_InterestLevel = value;
                    PropertyDirty = true;
                }
            }
        }

        /// <summary>
        /// Whitespace is trimmed and a blank value becomes "*", e.g. "  " is stored as "*"; a null
        /// value throws from Trim before anything is stored. The comparison is case-sensitive, so
        /// changing only case marks the alert dirty.
        /// </summary>
        public string FilterString
        {
            get
            {
                return m_FilterString;
            }
            set
            {
                if (this.ReadOnly)
                {
                    throw new PropertyReadOnlyException(ToString());
                }

                String tmp = value.Trim();
                if (string.IsNullOrEmpty(tmp))
                {
                    tmp = "*";
                }

                if (!m_FilterString.Equals(tmp))
                {
                    m_FilterString = tmp;
                    PropertyDirty = true;
                }
            }
        }

        /// <summary>
        /// Values are clamped to -1..9 before comparison, e.g. 15 is stored as 9 and -5 as -1, so
        /// assigning 12 to an alert already at 9 changes nothing. In the update command 0 becomes
        /// "R+", 1 to 9 become "R" and the digit, and -1 writes no flag.
        /// </summary>
        public int Relevance
        {
            get
            {
                return m_Relevance;
            }
            set
            {
                if (this.ReadOnly)
                {
                    throw new PropertyReadOnlyException(ToString());
                }

                int tmp = value;
                if (tmp < -1)
                {
                    tmp = -1;
                }
                else if (tmp > 9)
                {
                    tmp = 9;
                }

                if (tmp != m_Relevance)
                {
                    m_Relevance = tmp;
                    PropertyDirty = true;
                }
            }
        }

        /// <summary>
        /// The ReadOnly check comes first, an unchanged value returns before any validation, null
        /// or empty throws ArgumentException, and only then are UidValidating handlers asked
        /// whether the value is taken. A handler that sets InUse makes the setter throw
        /// UIDAlreadyInUseException and leaves the old UID in place.
        /// </summary>
        public string UID
        {
            get
            {
                return m_UID;
            }
            set
            {
                if (this.ReadOnly)
                {
                    throw new PropertyReadOnlyException(ToString());
                }

                if (value == m_UID)
                {
                    return;
                }

                if (string.IsNullOrEmpty(value))
                {
                    throw new ArgumentException("UID cannot be empty or null.", "UID");
                }

                // Copying the event into a local means the null check and the call use the same
                // delegate even if a handler is removed in between.
                EventHandler<AlertUidValidatingEventArgs> copy = UidValidating;
                if (null != copy)
                {
                    AlertUidValidatingEventArgs e = new AlertUidValidatingEventArgs(value);
                    copy(this, e);
                    if (e.InUse)
                    {
                        throw new UIDAlreadyInUseException(value);
                    }
                }

                m_UID = value;
                PropertyDirty = true;
            }
        }

        /// <summary>
        /// A free slot for the caller: it ignores ReadOnly, does not mark the alert dirty and is
        /// never written into a command.
        /// </summary>
        public object Tag
        {
            get
            {
                return m_Tag;
            }
            set
            {
                m_Tag = value;
            }
        }

        object m_Tag;

        /// <summary>
        /// Captures the handlers and both states at call time, then runs them through
        /// MyThreadPool.Execute; a throwing handler is only logged by its message.
        /// </summary>
        void OnStateChanged(AlertState oldstate, AlertState newstate)
        {
            EventHandler<AlertStateChangedEventArgs> copy = StateChanged;

            if (null != copy)
            {
                MyThreadPool.Execute(new System.Threading.WaitCallback(delegate(object state)
                {
                    try
                    {
                        copy(this, new AlertStateChangedEventArgs(oldstate, newstate));
                    }
                    catch (System.Exception e)
                    {
                        this.m_Logger.LogError(ModuleLogID.Error, e.Message);
                    }
                }));
            }
        }

        /// <summary>
        /// The setter is internal and does nothing when the state is unchanged, so StateChanged
        /// fires only for real transitions; the suspend paths assign m_State directly and raise no
        /// event.
        /// </summary>
        public AlertState State
        {
            get
            {
                return m_State;
            }
            internal set
            {
                if (value == m_State)
                {
                    return;
                }

                AlertState oldstate = m_State;

                m_State = value;

                OnStateChanged(oldstate, value);
            }
        }

        /// <summary>
        /// The setter is internal, so code outside the assembly only reads the flag; it does not
        /// touch PropertyDirty.
        /// </summary>
        public bool ReadOnly
        {
            get
            {
                return m_ReadOnly;
            }
            internal set
            {
                m_ReadOnly = value;
            }
        }

        /// <summary>
        /// Same dispatch as OnStateChanged, for transaction transitions.
        /// </summary>
        void OnTransactStateChanged(TransactionState oldstate, TransactionState newstate)
        {
            EventHandler<TransactionStateChangedEventArgs> copy = TransactStateChanged;

            if (null != copy)
            {
                MyThreadPool.Execute(new System.Threading.WaitCallback(delegate(object state)
                {
                    try
                    {
                        copy(this, new TransactionStateChangedEventArgs(oldstate, newstate));
                    }
                    catch (System.Exception e)
                    {
                        this.m_Logger.LogError(ModuleLogID.Error, e.Message);
                    }
                }));
            }
        }

        /// <summary>
        /// Assigning the current value raises nothing; a local suspend passes through Suspending
        /// back to None and so raises two events.
        /// </summary>
        public TransactionState TransactState
        {
            get
            {
                return m_TransactState;
            }
            internal set
            {
                if (value == m_TransactState)
                {
                    return;
                }

                TransactionState oldstate = m_TransactState;

                m_TransactState = value;

                OnTransactStateChanged(oldstate, value);
            }
        }

        public void DeleteAsync(object userToken)
        {
            DeleteAsync(userToken, null);
        }

        /// <summary>
        /// Checks run in order and the first that fails is reported: disposed, read-only, another
        /// transaction in flight, streaming, then not logged in. Refusals and successes both arrive
        /// through OnDeleteCompleted rather than as exceptions from this call. An alert never
        /// stored on the server is deleted locally at once; otherwise a delete command is sent and
        /// the alert waits in Deleting for DELETE_OK.
        /// </summary>
        public void DeleteAsync(object userToken, EventHandler<DeleteCompletedEventArgs> callback)
        {
            m_TaskQueue.Post(new System.Threading.WaitCallback(delegate(object s)
            {
                Exception e = null;
                if (this.m_Disposed)
                {
                    e = new ObjectDisposedException(this.ToString());
                }
                else if (this.ReadOnly)
                {
                    e = new PropertyReadOnlyException(this.ToString());
                }
                else if (TransactionState.None != this.TransactState)
                {
                    e = new BusyException(this.TransactState.ToString() + " operation in progress.");
                }
                else if (this.m_State == AlertState.Streaming)
                {
                    e = new InvalidOperationException("Cannot delete while streaming.");
                }
                else if (!m_AcctNumber.IsAccountNumberValid())
                {
                    e = new NotLoggedInException();
                }

                // The new callback is stored before a refusal is reported so that
                // OnDeleteCompleted, which takes and clears the stored callback, hands the refusal
                // to this caller.
                EventHandler<DeleteCompletedEventArgs> pending = m_DeleteCompletedCallBack;
                m_DeleteCompletedCallBack = callback;

                if (null != e)
                {
                    OnDeleteCompleted(new DeleteCompletedEventArgs(e, this.UID, userToken));
                    // A refused call leaves the pending delete's callback in place.
                    m_DeleteCompletedCallBack = pending;
                    return;
                }

                // at this point, this method isn't going to throw
                if (!this.CopyOnServer)
                {
                    // Nothing exists on the server, so the ID and context are released here with
                    // the same steps ProcessAckMessage takes after DELETE_OK, and completion
                    // carries no error.
                    m_AlertIDMgr.ReturnID(this.m_AlertID);
                    this.m_AlertID = AlertIDMgr.InvalidProfileID;

                    m_MessageContext.NewMessage -= new EventHandler<InboundMessage>(OnAlertMessageHandler);
                    m_MessageContext.Close();
                    m_MessageContext = null;

                    this.m_Disposed = true;
                    OnDeleteCompleted(new DeleteCompletedEventArgs(null, this.UID, userToken));
                    return;
                }

                // m_UserToken is kept for ProcessAckMessage or HandleError, which finish this
                // transaction later. Example: for alert ID 5 the command sent is "K 5|".
                this.TransactState = TransactionState.Deleting;
                m_UserToken = userToken;
                string deleteCommand = BuildDeleteCommand();
                AlertControlMessage alertDelete = new AlertControlMessage(m_AcctNumber, deleteCommand);
                m_MessageContext.SendMessage(alertDelete);
            }));
        }

        /// <summary>
        /// Snapshots the three handler sources and clears the stored callback before dispatch, so
        /// an operation started meanwhile can store its own callback without it being called for
        /// this result. Internal handlers run first, then public ones, then the callback, each in
        /// its own try so one failure does not stop the rest.
        /// </summary>
        void OnDeleteCompleted(DeleteCompletedEventArgs e)
        {
            EventHandler<DeleteCompletedEventArgs> copy = DeleteCompleted;
            EventHandler<DeleteCompletedEventArgs> copyHighPriority = HighestPriorityDeleteCompleted;
            EventHandler<DeleteCompletedEventArgs> callbackCopy = m_DeleteCompletedCallBack;

            m_DeleteCompletedCallBack = null;

            MyThreadPool.Execute(new System.Threading.WaitCallback(delegate(object state)
            {
                if (null != copyHighPriority)
                {
                    try
                    {
                        copyHighPriority(this, e);
                    }
                    catch (System.Exception ex)
                    {
                        this.m_Logger.LogError(ModuleLogID.Error, ex.Message);
                    }
                }

                if (null != copy)
                {
                    try
                    {
                        copy(this, e);
                    }
                    catch (System.Exception ex)
                    {
                        this.m_Logger.LogError(ModuleLogID.Error, ex.Message);
                    }
                }

                if (null != callbackCopy)
                {
                    try
                    {
                        callbackCopy(this, e);
                    }
                    catch (System.Exception ex)
                    {
                        this.m_Logger.LogError(ModuleLogID.Error, ex.Message);
                    }
                }
            }));
        }

        public void UpdateAsync(object userToken)
        {
            UpdateAsync(userToken, null);
        }

        /// <summary>
        /// Same refusal checks and callback handling as DeleteAsync, except that a streaming alert
        /// may be updated. The command asks for an acknowledgement and marks the profile inactive
        /// only when State is Inactive; when State is Streaming, BuildUpdateCommand writes the " 80
        /// DI" pair used to start streaming in place of " 0 0".
        /// </summary>
        public void UpdateAsync(object userToken, EventHandler<UpdateCompletedEventArgs> callback)
        {
            m_TaskQueue.Post(new System.Threading.WaitCallback(delegate(object s)
            {
                Exception e = null;
                if (this.m_Disposed)
                {
                    e = new ObjectDisposedException(this.ToString());
                }
                else if (this.ReadOnly)
                {
                    e = new PropertyReadOnlyException(this.ToString());
                }
                else if (TransactionState.None != this.TransactState)
                {
                    e = new BusyException(this.TransactState.ToString() + " operation in progress.");
                }
                else if (!m_AcctNumber.IsAccountNumberValid())
                {
                    e = new NotLoggedInException();
                }

                EventHandler<UpdateCompletedEventArgs> pending = m_UpdateCompletedCallBack;
                m_UpdateCompletedCallBack = callback;

                if (null != e)
                {
                    OnUpdateCompleted(new UpdateCompletedEventArgs(e, this.UID, userToken));
                    // A refused call leaves the pending update's callback in place.
                    m_UpdateCompletedCallBack = pending;
                    return;
                }

                this.TransactState = TransactionState.Updating;
                m_UserToken = userToken;
                string updateCommand = BuildUpdateCommand(true, State != AlertState.Inactive);
                AlertControlMessage alertUpdate = new AlertControlMessage(m_AcctNumber, updateCommand);
                m_MessageContext.SendMessage(alertUpdate);
                // Recording the modified time only after sending lets ProcessAckMessage tell
                // whether anything changed while the update was on its way.
                m_LastTimePropertiesUpdated = m_LastTimePropertiesModified;

            }));
        }

        /// <summary>
        /// Dispatch like OnDeleteCompleted but without an internal priority event: public handlers
        /// first, then the stored callback.
        /// </summary>
        void OnUpdateCompleted(UpdateCompletedEventArgs e)
        {
            EventHandler<UpdateCompletedEventArgs> copy = UpdateCompleted;
            EventHandler<UpdateCompletedEventArgs> callback = m_UpdateCompletedCallBack;

            m_UpdateCompletedCallBack = null;

            MyThreadPool.Execute(new System.Threading.WaitCallback(delegate(object state)
            {
                if (null != copy)
                {
                    try
                    {
                        copy(this, e);
                    }
                    catch (System.Exception ex)
                    {
                        this.m_Logger.LogError(ModuleLogID.Error, ex.Message);
                    }
                }

                if (null != callback)
                {
                    try
                    {
                        callback(this, e);
                    }
                    catch (System.Exception ex)
                    {
                        this.m_Logger.LogError(ModuleLogID.Error, ex.Message);
                    }
                }
            }));
        }

        public void SuspendAsync(object userToken)
        {
            SuspendAsync(userToken, null);
        }

        /// <summary>
        /// Refuses for the same reasons as DeleteAsync. An alert that exists only locally is
        /// suspended without a server round trip: the transaction passes through Suspending to
        /// None, m_State is set to Inactive without a StateChanged event, and completion is raised
        /// at once. Otherwise the command for ID 5 reads "!5| i" and completion waits for
        /// INACTIVE_OK.
        /// </summary>
        public void SuspendAsync(object userToken, EventHandler<SuspendCompletedEventArgs> callback)
        {
            m_TaskQueue.Post(new System.Threading.WaitCallback(delegate(object s)
            {
                Exception e = null;
                if (this.m_Disposed)
                {
                    e = new ObjectDisposedException(this.ToString());
                }
                else if (this.ReadOnly)
                {
                    e = new PropertyReadOnlyException(this.ToString());
                }
                else if (TransactionState.None != this.TransactState)
                {
                    e = new BusyException(this.TransactState.ToString() + " operation in progress.");
                }
                else if (this.m_State == AlertState.Streaming)
                {
                    e = new InvalidOperationException("Cannot delete while streaming.");
                }
                else if (!m_AcctNumber.IsAccountNumberValid())
                {
                    e = new NotLoggedInException();
                }

                EventHandler<SuspendCompletedEventArgs> pending = m_SuspendCompletedCallBack;
                m_SuspendCompletedCallBack = callback;

                if (null != e)
                {
                    OnSuspendCompleted(new SuspendCompletedEventArgs(e, this.UID, userToken));
                    // A refused call leaves the pending suspend's callback in place.
                    m_SuspendCompletedCallBack = pending;
                    return;
                }

                this.TransactState = TransactionState.Suspending;
                m_UserToken = userToken;

                if (!this.CopyOnServer)
                {
                    this.TransactState = TransactionState.None;
                    m_State = AlertState.Inactive;
                    OnSuspendCompleted(new SuspendCompletedEventArgs(null, this.UID, m_UserToken));
                    return;
                }

                string suspendCommand = BuildSuspendCommand();
                AlertControlMessage alertSuspend = new AlertControlMessage(m_AcctNumber, suspendCommand);

                m_MessageContext.SendMessage(alertSuspend);
            }));
        }

        /// <summary>
        /// Public handlers first, then the stored callback, each guarded and logged.
        /// </summary>
        void OnSuspendCompleted(SuspendCompletedEventArgs e)
        {
            EventHandler<SuspendCompletedEventArgs> copy = SuspendCompleted;
            EventHandler<SuspendCompletedEventArgs> callbackCopy = m_SuspendCompletedCallBack;

            m_SuspendCompletedCallBack = null;

            MyThreadPool.Execute(new System.Threading.WaitCallback(delegate(object state)
            {
                if (null != copy)
                {
                    try
                    {
                        copy(this, e);
                    }
                    catch (System.Exception ex)
                    {
                        this.m_Logger.LogError(ModuleLogID.Error, ex.Message);
                    }
                }

                if (null != callbackCopy)
                {
                    try
                    {
                        callbackCopy(this, e);
                    }
                    catch (System.Exception ex)
                    {
                        this.m_Logger.LogError(ModuleLogID.Error, ex.Message);
                    }
                }
            }));
        }

        /// <summary>
        /// Has no ReadOnly check and reports refusals and errors through AlertReady with an empty
        /// headline list. When the alert is clean and already on the server it switches to
        /// Streaming and sends the start command directly; otherwise it runs UpdateAsync first and
        /// starts only from that update's callback.
        /// </summary>
        public void StartStreamingAsync(object userToken)
        {
            m_TaskQueue.Post(new System.Threading.WaitCallback(delegate(object s)
            {
                Exception refusal = null;
                if (this.m_Disposed)
                {
                    refusal = new ObjectDisposedException(this.ToString());
                }
                else if (TransactionState.None != this.TransactState)
                {
                    refusal = new BusyException(this.TransactState.ToString() + " operation in progress.");
                }
                else if (!m_AcctNumber.IsAccountNumberValid())
                {
                    refusal = new NotLoggedInException();
                }

                // A refused start reaches listeners through AlertReady, as an update error does.
                if (null != refusal)
                {
                    OnAlertReady(new AlertEventArgs(new List<IHeadline>(), refusal, this.UID, userToken));
                    return;
                }

                // Stored before either branch so that AlertReady events from this stream,
                // including an update error, carry this token.
                m_AlertUserToken = userToken;

                // Example: a new alert, or one whose ShowAll was just changed, takes the update
                // path, while a parsed alert with a server ID and no edits since Parse goes
                // straight to streaming. A read-only alert that needs an update gets
                // PropertyReadOnlyException from UpdateAsync, which arrives in the callback as
                // e.Error and is passed to AlertReady.
                if ((!this.CopyOnServer) || (this.PropertyDirty))
                {
                    m_StartStreamingPending = true;
                    EventHandler<UpdateCompletedEventArgs> updateCompletedCallBackInStartStreamAsync =
                    delegate(object sender, UpdateCompletedEventArgs e)
                    {
                        // The callback is invoked from MyThreadPool.Execute rather than from
                        // m_TaskQueue, so it posts its work back onto the queue before touching
                        // state.
                        m_TaskQueue.Post(new System.Threading.WaitCallback(delegate(object x)
                        {
                            if (!m_StartStreamingPending)
                            {
                                //the transaction state is altered by the user and we should ignore the message from the server.
                                return;
                            }

                            if (null == e.Error)
                            {
                                State = AlertState.Streaming;

                                string streamingCommand = this.BuildStartStreamingCommand();
                                AlertControlMessage startStreaming = new AlertControlMessage(m_AcctNumber, streamingCommand);
                                m_MessageContext.SendMessage(startStreaming);
                            }
                            else
                            {
                                OnAlertReady(new AlertEventArgs(new List<IHeadline>(), e.Error, this.UID, m_AlertUserToken));
                            }
                        }));
                    };

                    UpdateAsync(null, updateCompletedCallBackInStartStreamAsync);
                    return;
                }

                State = AlertState.Streaming;

                string command = BuildStartStreamingCommand();
                AlertControlMessage alert = new AlertControlMessage(m_AcctNumber, command);
                m_MessageContext.SendMessage(alert);
            }));
        }

        /// <summary>
        /// The update's callback ignores e.Error and calls StartStreamingAsync with the caller's
        /// token from the completion arguments; StartStreamingAsync then makes its own checks and,
        /// if the alert is still dirty or not on the server, updates again.
        /// </summary>
        public void UpdateAndStartStreamingAsync(object userToken)
        {
            UpdateAsync(userToken, delegate(object s, UpdateCompletedEventArgs e)
                {
                    StartStreamingAsync(e.UserToken);
                });
        }

        /// <summary>
        /// Does nothing on a disposed alert. If not yet streaming, it only cancels a start waiting
        /// on its update. A streaming alert moves to Active, not Inactive, and the stop command for
        /// ID 5 reads "!5 0 0".
        /// </summary>
        public void StopStreaming()
        {
            m_TaskQueue.Post(new System.Threading.WaitCallback(delegate(object s)
            {
                if (this.m_Disposed)
                {
                    return;
                }

                if (this.m_State != AlertState.Streaming)
                {
                    m_StartStreamingPending = false;
                    return;
                }

                State = AlertState.Active;

                string stopStreamingCommand = BuildStopStreamingCommand();
                AlertControlMessage stopStreaming = new AlertControlMessage(m_AcctNumber, stopStreamingCommand);

                m_MessageContext.SendMessage(stopStreaming);
            }));
        }

        /// <summary>
        /// The delegate is scheduled even when no handler is attached; the handler list is captured
        /// at call time, so handlers added later miss this event.
        /// </summary>
        void OnAlertReady(AlertEventArgs e)
        {
            EventHandler<AlertEventArgs> copy = AlertReady;

            MyThreadPool.Execute(new System.Threading.WaitCallback(delegate(object state)
            {
                if (null != copy)
                {
                    try
                    {
                        copy(this, e);
                    }
                    catch (System.Exception ex)
                    {
                        this.m_Logger.LogError(ModuleLogID.Error, ex.Message);
                    }
                }
            }));
        }

        /// <summary>
        /// Like an update built with wantAck, the command ends the ID with '|'; the reply that
        /// completes the delete is DELETE_OK.
        /// </summary>
        string BuildDeleteCommand()
        {
            return string.Format("K {0}|", m_AlertID);
        }

        /// <summary>
        /// Writes the profile in the layout Parse reads back: '&amp;' and interest level, the
        /// filter, '!' (doubled for backfill) and the ID, optional '|' for an acknowledgement and
        /// 'I' for inactive, the streaming pair, an optional flag group, wire codes and the quoted
        /// UID. Example: level 1, filter "(x)", ID 5, ack wanted, active, not streaming, nothing in
        /// the flag group, no wire codes and no AM entitlement gives &amp;1 |x| !5| 0 0 "uid".
        /// </summary>
        string BuildUpdateCommand(bool wantAck, bool active)
        {
            StringBuilder cmd = new StringBuilder(12040);
            cmd.Append("&"); // local_flags
            cmd.Append(this.IntersetLevel.ToString());
            cmd.Append(" ");
            // Parse turns '|' characters back into alternating '(' and ')', so "(a OR b)" goes out
            // as "|a OR b|" and comes back unchanged; a '|' already in the filter is also turned
            // into a parenthesis on the way back.
            cmd.Append(FilterString.Replace('(', '|').Replace(')', '|'));
            cmd.Append(" !");
            if (this.BackFillEnabled)
            {
                cmd.Append("!");
            }
            cmd.Append(m_AlertID.ToString());
            if (wantAck)
            {
                cmd.Append("|");
            }

            if (!active)
            {
                cmd.Append("I");
            }

            if (State == AlertState.Streaming)
            {
                cmd.Append(" 80 DI"); // is_interactive = True,normal_streamin_alert.
            }
            else
            {
                cmd.Append(" 0 0");
            }

            StringBuilder filterString = new StringBuilder(64);

            if (this.ShowAll)
            {
                filterString.Append(" A1");
            }

            if (this.SuppressHLineOnly)
            {
                filterString.Append(" H1");
            }

            if (this.SuppressTempStories)
            {
                filterString.Append(" T1");
            }

            if (this.HLineTagOnly)
            {
                filterString.Append(" P1");
            }

            int mdValue = (int)MetaData;
            // TickerOnly is sent as 7, and a value that converts to 0 adds no B flag. Parse
            // reads only a single digit after B.
            if (MetaData == MetaDataType.TickerOnly)
            {
                mdValue = 7;
            }
            if (0 != mdValue)
            {
                filterString.Append(" B");
                filterString.Append(mdValue.ToString());
            }

            if (Relevance >= 0)
            {
                if (0 == Relevance)
                {
                    filterString.Append(" R+");
                }
                else
                {
                    filterString.Append(" R" + Relevance.ToString());
                }
            }

            // The flag group is opened with '(' and trimmed of its leading space, e.g. ShowAll
            // with Relevance 0 adds " (A1 R+"; nothing is written when no flag applies.
            if (filterString.Length > 0)
            {
                cmd.Append(" ");
                cmd.Append("(");
                cmd.Append(filterString.ToString().Trim());
            }

            // Explicit codes win; with none, an "AM" exclusion is written only when the entitled
            // wires contain AM. Exclusion is written as "]" and inclusion as "[", each followed by
            // a space and the codes, which Parse splits at the last bracket.
            if (!(string.IsNullOrEmpty(m_WireCodes)))
            {
                cmd.Append(" ");
                cmd.Append(m_IsExclude ? "] " : "[ ");
                cmd.Append(m_WireCodes);
            }
            else if (WireSources.FindWireInfo(m_EntitledWires, "AM", out IWireInfo wireInfo))
            {
                cmd.Append(" ");
                cmd.Append("] AM");
            }

            cmd.Append(" ");
            // Double quotes inside the UID become commas so Parse, which finds the last two
            // quotes, still sees one quoted field; e.g. a"b is sent as "a,b".
            cmd.Append(string.Format("\"{0}\"", this.UID.Replace('"', ',')));

            return cmd.ToString();
        }

        /// <summary>
        /// Example: ID 5 gives "!5| i"; the reply that completes it is INACTIVE_OK.
        /// </summary>
        string BuildSuspendCommand()
        {
            return string.Format("!{0}| i", this.m_AlertID);
        }

        /// <summary>
        /// Example: ID 5 gives "!5 80 DI", or "!!5 80 DI" with backfill, the same prefix the update
        /// command writes.
        /// </summary>
        string BuildStartStreamingCommand()
        {
            StringBuilder command = new StringBuilder(24);
            command.AppendFormat("!{0} 80 DI", this.m_AlertID);

            if (BackFillEnabled)
            {
                command.Insert(0, "!");
            }
            return command.ToString();
        }

        /// <summary>
        /// Example: ID 5 gives "!5 0 0", the pair the update command writes when the alert is not
        /// streaming.
        /// </summary>
        string BuildStopStreamingCommand()
        {
            return string.Format("!{0} 0 0", this.m_AlertID);
        }

        /// <summary>
        /// Resends the start streaming pair for this ID, without the backfill '!', only for an
        /// alert that is not disposed, is streaming and has a valid account number. With no
        /// transaction it is sent at once; during an update it is deferred to ProcessAckMessage;
        /// during a delete or suspend it is dropped.
        /// </summary>
        internal void SendDrainMessage()
        {
            m_TaskQueue.Post(new System.Threading.WaitCallback(delegate(object s)
            {
                if (m_Disposed)
                {
                    return;
                }

                if (m_State != AlertState.Streaming)
                {
                    return;
                }

                if (!m_AcctNumber.IsAccountNumberValid())
                {
                    return;
                }

                if (TransactionState.None == this.TransactState)
                {
                    AlertControlMessage alert = new AlertControlMessage(m_AcctNumber,
                        string.Format("!{0} 80 DI", this.m_AlertID));

                    m_MessageContext.SendMessage(alert);
                }
                else if (TransactionState.Updating == this.TransactState)
                {
                    m_NeedToSendProfilesDrainMessageASAP = true;
                }
            }));
        }

        /// <summary>
        /// Skips to the first digit and reads the run of digits that follows, e.g. "!!12| 80" gives
        /// 12 and "abc" gives InvalidProfileID. A run too long for int makes int.Parse throw, which
        /// Parse catches.
        /// </summary>
        internal static int ExtractAlertID(string control)
        {
            int alertID = AlertIDMgr.InvalidProfileID;
            // find the first X consecutive digital chars in control. X >= 1;
            StringBuilder sb = new StringBuilder(10);

            int i = 0;
            while (i < control.Length)
            {
                if (Char.IsDigit(control[i]))
                {
                    break;
                }
                i++;
            }

            while (i < control.Length)
            {
                if (Char.IsDigit(control[i]))
                {
                    sb.Append(control[i++]);
                }
                else
                {
                    break;
                }
            }

            if (0 != sb.Length)
            {
                alertID = int.Parse(sb.ToString());
            }

            return alertID;
        }

        /// <summary>
        /// Reads a profile line from the end inward: the UID between the last two quotes, the state
        /// text after them, then the part from the '!' before the UID, which holds the ID, flags
        /// and wire codes, and the part before that, which holds interest level and filter. Any
        /// exception, including from positions that do not fit the layout, disposes a half-built
        /// alert and returns null.
        /// </summary>
        internal static Alert Parse(string definition, AlertIDMgr alertIDMgr, IAccountNumber acctNumber,
            IEventLogger logger, List<IWireInfo> entitledWires, MessageMgr msgmgr)
        {
            //[01]&1 (H1) [IL][DA][STXX] (P"])APD UID"
            // This string is comprised of a series of 2-character commands and arguments separated by space.

            Alert rval = null;

            try
            {
                // Example: &1 |x| !!5| 0 0 (A1 R3 ] AM "abc" A gives uid abc, state text A, first
                // part &1 |x| and second part !!5| 0 0 (A1 R3 ] AM.
                int quoteEndIndex = definition.LastIndexOf('"');
                int quoteStartIndex = definition.LastIndexOf('"', quoteEndIndex - 1) + 1;
                // get the UID first: find the two '"'s
                string uid = definition.Substring(quoteStartIndex, quoteEndIndex - quoteStartIndex).Trim();
                string state_ackID = definition.Substring(quoteEndIndex + 1).Trim();

                // start profiles dumping point
                int dumpingPointPos = definition.LastIndexOf('!', quoteStartIndex - 1);
                // Stepping back over a second '!' keeps the backfill marker inside the second
                // part, where StartsWith("!!") reads it.
                if ('!' == definition[dumpingPointPos - 1])
                {
                    // double '!'
                    dumpingPointPos--;
                }

                string firstPart = definition.Substring(0, dumpingPointPos - 1).Trim();
                string secondPart = definition.Substring(dumpingPointPos, quoteStartIndex - dumpingPointPos - 1).Trim();

                bool readOnly = false;
                if (uid.Length > 0)
                {
                    // A UID starting with the 0x01 character marks a read-only profile; the first
                    // six characters are stripped, or the whole UID when it is shorter than six.
                    if (uid[0] == 0x01)
                    {
                        readOnly = true;
                        if (uid.Length >= 6)
                        {
                            uid = uid.Remove(0, 6);
                        }
                        else
                        {
                            uid = string.Empty;
                        }
                    }
                }

                string wireCodes = string.Empty;
                bool isExclude = true;
                // The last '[' or ']' starts the wire code section, e.g. "] AM" gives codes AM in
                // exclude mode; without one, signpos moves to the end so the flag group runs to
                // the end of the second part.
                int signpos = secondPart.LastIndexOfAny(new char[] { '[', ']' });
                if (-1 != signpos)
                {
                    // if this condition fails, the alert contains no wire code filters.
                    string wirecodeinfo = secondPart.Substring(signpos).Trim();
                    wireCodes = wirecodeinfo.Replace("]", "").Replace("[", "").Trim();
                    isExclude = wirecodeinfo.StartsWith("]");
                }
                else
                {
                    signpos = secondPart.Length;
                    // no wire codes. ok
                }

                // Only state text ending in A, in either case, makes the alert Active; anything
                // else, an empty tail included, gives Inactive.
                bool active = state_ackID.EndsWith("A", StringComparison.OrdinalIgnoreCase);

                // The ID is between '!' and '(' or between '!' and '[' or till the end.
                int alertID = ExtractAlertID(secondPart);

                bool backfill = secondPart.StartsWith("!!");

                int paraPos = secondPart.IndexOf('(');
                bool showAll = false;
                bool suppressHLineOnly = false;
                bool suppressTempStories = false;
                bool hLineTagOnly = false;

                MetaDataType md = MetaDataType.None;
                int relevance = -1;
                if (-1 != paraPos)
                {
                    // The flag group runs from '(' to the wire code bracket, e.g. "(A1 R3 " from
                    // the example sets ShowAll and relevance 3. Each flag is found by a
                    // case-insensitive search anywhere in that text.
                    string fs = secondPart.Substring(paraPos, signpos - paraPos);

                    showAll = !(-1 == fs.IndexOf("A1", StringComparison.OrdinalIgnoreCase));

                    suppressHLineOnly = !(-1 == fs.IndexOf("H1", StringComparison.OrdinalIgnoreCase));

                    suppressTempStories = !(-1 == fs.IndexOf("T1", StringComparison.OrdinalIgnoreCase));

                    hLineTagOnly = !(-1 == fs.IndexOf("P1", StringComparison.OrdinalIgnoreCase));

                    // get the meta data type and relevance
                    int metaDataPos = fs.IndexOf("B", StringComparison.OrdinalIgnoreCase);
                    if (-1 != metaDataPos)
                    {
                        char metadata = fs[metaDataPos + 1];
                        if (char.IsDigit(metadata))
                        {
                            // Only one digit after B is read. 7 is read back as TickerOnly, which
                            // BuildUpdateCommand writes as 7. With no B flag, or a
                            // non-digit after it, the type stays None rather than the field's
                            // default.
                            int tmp = int.Parse(new string(metadata, 1));
                            if (7 == tmp)
                            {
                                tmp = (int)MetaDataType.TickerOnly;
                            }

                            md = (MetaDataType)tmp;
                        }
                    }

                    // R followed by '+' means 0, a digit gives that value, anything else -1; e.g.
                    // "R+" gives 0, matching what BuildUpdateCommand writes for 0.
                    int relevancePos = fs.IndexOf("R", StringComparison.OrdinalIgnoreCase);
                    if (-1 != relevancePos)
                    {
                        char ch = fs[relevancePos + 1];
                        if ('+' == ch)
                        {
                            relevance = 0;
                        }
                        else if (char.IsDigit(ch))
                        {
                            relevance = int.Parse(new string(ch, 1));
                        }
                        else
                        {
                            relevance = -1;
                        }
                    }
                }

                // [01]&1 (H1) [IL][DA][STXX] (P"])APD UID

                char[] parenthesis = new char[] { '(', ')' };
                // Alternate '|' characters in the first part become '(' then ')', undoing the
                // replacement in BuildUpdateCommand; e.g. &1 |x| becomes &1 (x).
                StringBuilder filter = new StringBuilder(firstPart);
                int pos = firstPart.IndexOf('|');
                int offset = 0;
                while (-1 != pos)
                {
                    filter.Replace('|', parenthesis[offset % 2], pos, 1);
                    if (pos != firstPart.Length - 1)
                    {
                        pos = firstPart.IndexOf('|', pos + 1);
                    }
                    else
                    {
                        pos = -1;
                    }

                    offset++;
                }

                uint interestLevel = 0;
                // The interest level is the single character after '&'; a non-digit leaves 0.
                // Removing the first two characters then leaves the filter, e.g. " (x)", trimmed
                // to "(x)" below.
                if (Char.IsDigit(firstPart[1]))
                {
                    interestLevel = uint.Parse(new string(firstPart[1], 1));
                }

                filter.Remove(0, 2);

                // Passing the parsed ID makes the constructor borrow that exact ID and mark the
                // alert as on the server; if no digits were found, the ID is InvalidProfileID and
                // a fresh local ID is borrowed instead.
                rval = new Alert(alertIDMgr, acctNumber, logger, entitledWires, msgmgr, alertID);
                // The setters run on a fresh alert, so ReadOnly is still false and UidValidating
                // has no handlers yet; ReadOnly is applied after them because they would throw
                // once it is set.
                rval.SetWireCodes(wireCodes, isExclude);
                rval.BackFillEnabled = backfill;
                rval.ShowAll = showAll;
                rval.HLineTagOnly = hLineTagOnly;
                rval.SuppressHLineOnly = suppressHLineOnly;
                rval.SuppressTempStories = suppressTempStories;
                rval.MetaData = md;
                rval.IntersetLevel = interestLevel;
                rval.FilterString = filter.ToString().Trim();
                rval.Relevance = relevance;
                rval.UID = uid;
                rval.ReadOnly = readOnly;
                rval.State = active ? AlertState.Active : AlertState.Inactive;
                // The setters above each marked the alert dirty, so the flag is cleared last,
                // leaving a parsed alert with a server ID that StartStreamingAsync can start
                // without an update.
                rval.PropertyDirty = false;
            }
            catch (Exception)
            {
                // A constructor that succeeded has borrowed an ID, so disposing here gives it back
                // before null is returned.
                if (null != rval)
                {
                    rval.Dispose();
                }
                rval = null;
            }
            return rval;
        }

        /// <summary>
        /// Passed to the read-only and disposed exceptions, e.g. "Alert:abc".
        /// </summary>
        public override string ToString()
        {
            return "Alert:" + UID;
        }
    }
}
