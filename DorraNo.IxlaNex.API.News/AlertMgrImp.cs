namespace DorraNo.IxlaNex.API.News
{
    using System;
    using System.Collections.Generic;


    /// <summary>
    /// Every field is read and written only inside work posted to m_TaskQueue, so the queue
    /// serializes all state changes. Public members post a task and block on a ManualResetEvent
    /// until it runs, which means calling them from inside a queued task would wait forever.
    /// </summary>
    internal class AlertMgrImp : IAlertMgr
    {

        /// <summary>
        /// This list is changed only from the task queue. The _Internal helpers rely on that and
        /// take no lock of their own.
        /// </summary>
        private List<Alert> m_AlertObjects = new List<Alert>();
        private List<IWireInfo> m_EntitledWires;

        private IEventLogger m_Logger;
        private MessageMgr m_MsgMgr;

        /// <summary>
        /// This is a long-lived context that sends the global drain message. It is created in
        /// Startup and closed in Shutdown.
        /// </summary>
        private IMessageContext m_ProfilesDrainTask;
        private System.Threading.Timer m_ProfilesDrainTimer;

        private IAccountNumber m_AcctNumber;

        /// <summary>
        /// This stays null until the first successful retrieval. Until then the quota properties
        /// report zero or no availability, and CreateAlertObject always fails with
        /// OutOfAlertException.
        /// </summary>
        private AlertIDMgr m_AlertIDMgr;
        private TaskQueue m_TaskQueue = new TaskQueue();

        private IMessageContext m_RetrieveTask;
        /// <summary>
        /// Set from the moment a retrieval asks for its context until its reply or error, so a
        /// second call in that time is refused as busy.
        /// </summary>
        private bool m_Retrieving;
        /// <summary>
        /// This is set once the server list has been parsed. Later RetrieveAsync calls answer from
        /// the local list without going to the server.
        /// </summary>
        private bool m_Retrieved;
        private object m_UserToken;
        private EventHandler<AlertMgrRetrievalCompletedEventArgs> m_CompletedCallBack;

        public AlertMgrImp()
        {
            BackFillOnResubmit = false;
            AutoResubmitOnReconnect = false;
        }

        internal void Startup(IAccountNumber acctNumber, IEventLogger logger, List<IWireInfo> entitledWires, MessageMgr msgmgr)
        {
            // Assignments happen on the queue, so members that are called later see them in order.
            // The timer is started last because its first tick fires immediately (due time 0) and
            // needs m_ProfilesDrainTask to already exist.
            m_TaskQueue.Post((object s) =>
            {
                m_AcctNumber = acctNumber;
                m_Logger = logger;
                m_EntitledWires = entitledWires;
                m_MsgMgr = msgmgr;
                m_Logger.LogVerbose(ModuleLogID.AlertsMgr, "Startup()");

                m_ProfilesDrainTask = m_MsgMgr.CreateMessageContext();
                // A handler is attached only so the context has a consumer. The responses
                // themselves are ignored.
                m_ProfilesDrainTask.NewMessage += this.OnHeartBeatResponse;

                m_MsgMgr.StateChanged += this.OnMsgMgrStateChanged;
                m_ProfilesDrainTimer = new System.Threading.Timer(this.OnProfilesDrainTimer, null, 0, 60000);   // Every 1 minute

            });
        }

        internal void Shutdown()
        {
            m_TaskQueue.Post((object s) =>
            {
                m_Logger.LogVerbose(ModuleLogID.AlertsMgr, "Shutdown()");

                // Cleanup the profiles drain timer and async operation context
                if (m_ProfilesDrainTimer != null)
                {
                    m_ProfilesDrainTimer.Dispose();
                    m_ProfilesDrainTimer = null;
                }
                // Startup must have run before this, because m_ProfilesDrainTask and m_MsgMgr are
                // dereferenced without a null check.
                m_ProfilesDrainTask.NewMessage -= this.OnHeartBeatResponse;
                m_ProfilesDrainTask.Close();
                m_ProfilesDrainTask = null;

                m_MsgMgr.StateChanged -= this.OnMsgMgrStateChanged;

                // Send the StopAllDrainsMessage only when at least one alert object is streaming, and we do have an valid account number
                if (AnyStreaming() && m_AcctNumber.IsAccountNumberValid())
                {
                    StopAllDrainsMessage stopDrainsMessage = new StopAllDrainsMessage(m_AcctNumber);
                    // StopAllDrains goes out on a fresh context because m_ProfilesDrainTask has
                    // just been closed. If context creation fails, the send is skipped without any
                    // report.
                    m_MsgMgr.CreateMessageContextAsync((CreateMessageContextEventArgs x) =>
                    {
                        m_TaskQueue.Post((object y) =>
                        {
                            if (x.Error == null)
                            {
                                x.MessageCxt.SendMessage(stopDrainsMessage);
                                x.MessageCxt.Close();
                            }
                        });
                    });
                }
            });
        }

        /// <summary>
        /// The timer follows the message manager state. It is recreated when the manager starts and
        /// disposed otherwise, so no drain requests are sent while disconnected.
        /// </summary>
        private void OnMsgMgrStateChanged(object sender, StateChangedEventArgs e)
        {
            m_TaskQueue.Post((object s) =>
            {
                if (e.Started)
                {
                    // A timer still running, such as Startup's, is replaced rather than doubled.
                    if (m_ProfilesDrainTimer != null)
                    {
                        m_ProfilesDrainTimer.Dispose();
                    }
                    m_ProfilesDrainTimer = new System.Threading.Timer(this.OnProfilesDrainTimer, null, 0, 60000);   // Every 1 minute
                    return;
                }

                if (m_ProfilesDrainTimer != null)
                {
                    m_ProfilesDrainTimer.Dispose();
                    m_ProfilesDrainTimer = null;
                }
            });
        }

        /* Drops each heartbeat response, only used for drain message's async context */
        private void OnHeartBeatResponse(object sender, InboundMessage e)
        {
        }

        private void OnProfilesDrainTimer(object state)
        {
            m_TaskQueue.Post((object s) =>
            {
                // A tick may already be queued when the timer is disposed. The null check makes
                // that late tick do nothing.
                if (m_ProfilesDrainTimer == null)
                {
                    return;
                }
                ProcessDrainRequest();
            });
        }

        /// <summary>
        /// The request is skipped when the account number is invalid or when no alerts exist.
        /// </summary>
        private void ProcessDrainRequest()
        {
            if (!m_AcctNumber.IsAccountNumberValid())
                return;

            if (m_AlertObjects.Count == 0)
                return;

            // While any alert is still Active, each streaming alert drains itself separately.
            // Otherwise a single global drain covers all profiles.
            if (AnyActiveNotStreaming())
            {
                foreach (Alert a in m_AlertObjects)
                {
                    if (a.State == AlertState.Streaming)
                        a.SendDrainMessage();
                }
            }
            else
            {   /* Drain all profiles at once if no alert object is in Active state */
                bool singledrain = false;
                GlobalProfilesDrainMessage drainMessage = new GlobalProfilesDrainMessage(m_AcctNumber, singledrain);
                m_ProfilesDrainTask.SendMessage(drainMessage);
            }

            return;
        }

        private bool AnyActiveNotStreaming()
        {
            foreach (Alert a in m_AlertObjects)
            {
                if (AlertState.Active == a.State)
                {
                    return true;
                }
            }
            return false;
        }

        private bool AnyStreaming()
        {
            foreach (Alert a in m_AlertObjects)
            {
                if (AlertState.Streaming == a.State)
                {
                    return true;
                }
            }
            return false;
        }

         /* <summary>
             Test whether a UID had been used for creating an alert object. 
          </summary> */
        public bool UIDInUse(string uid)
        {
            // The result and the exception are captured by the lambda and read only after WaitOne,
            // so the Set in the finally block orders the write before the read.
            bool operationResult = false;
            System.Threading.ManualResetEvent completed = new System.Threading.ManualResetEvent(false);
            m_TaskQueue.Post((object s) =>
            {
                try
                {
                    foreach (Alert a in m_AlertObjects)
                    {
                        if (a.UID.Equals(uid))
                        {
                            operationResult = true;
                            return;
                        }
                    }
                }
                finally
                {
                    // The Set sits in a finally block so that an early return, or an exception
                    // thrown while comparing, cannot leave the caller blocked forever.
                    completed.Set();
                }
            });
            completed.WaitOne();
            return operationResult;
        }

        /* thread-safety is managed by AlertMgrImp */
        public bool UIDInUse_Internal(string uid)
        {
            foreach (Alert a in m_AlertObjects)
            {
                if (a.UID.Equals(uid))
                {
                    return true;
                }
            }
            return false;
        }

        /* <summary>
            Return a UID that had no conflict with existing UIDs. 
          </summary> */
        public string NewAlertObjectUID()
        {
            // A new Guid is returned without checking it against existing UIDs.
            return Guid.NewGuid().ToString();
        }

        /* <summary>
            Get all the alert objects created.
          </summary> */
        public List<IAlert> GetAlertObjects()
        {
            List<IAlert> operationResult = new List<IAlert>();
            System.Threading.ManualResetEvent completed = new System.Threading.ManualResetEvent(false);
            m_TaskQueue.Post((object s) =>
            {
                operationResult = m_AlertObjects.ConvertAll(delegate(Alert a) { return a as IAlert; });
                completed.Set();
            });
            completed.WaitOne();
            return operationResult;
        }

        /* <summary>
            Get an alert object by its UID.
          </summary> */
        public IAlert GetAlertObjectByUID(string uid)
        {
            IAlert operationResult = null;
            System.Threading.ManualResetEvent completed = new System.Threading.ManualResetEvent(false);
            m_TaskQueue.Post((object s) =>
            {
                try
                {
                    foreach (Alert a in m_AlertObjects)
                    {
                        if (a.UID.Equals(uid))
                        {
                            operationResult = a;
                            return;
                        }
                    }
                }
                finally
                {
                    completed.Set();
                }
            });
            completed.WaitOne();
            return operationResult;
        }

        /* 
         * Return null if no match. 
         * Thread-safety is managed by AlertMgrImp. 
         */
        private IAlert GetAlertObjectByUID_Internal(string uid)
        {
            foreach (Alert a in m_AlertObjects)
            {
                if (a.UID.Equals(uid))
                {
                    return a;
                }
            }
            return null;
        }

        /* <summary>
            Create an alert object with the specified UID.
            Raises an UIDAlreadyInUseException if the UID is inuse.
          </summary> */
        public IAlert CreateAlertObject(string uid)
        {
            Alert newAlert = null;
            Exception exception = null;
            System.Threading.ManualResetEvent completed = new System.Threading.ManualResetEvent(false);
            m_TaskQueue.Post((object s) =>
            {
                try
                {
                    // The duplicate check and the quota check run in the same queued task as the
                    // Add, so two concurrent creates cannot both take the same UID.
                    if (null != GetAlertObjectByUID_Internal(uid))
                    {
                        exception = new UIDAlreadyInUseException(uid);
                        return;
                    }
                    if (!AnyAvailable_Internal)
                    {
                        exception = new OutOfAlertException("There are no more alert objects allowed.");
                        return;
                    }
                    // The alert is created with the invalid profile ID. A real ID comes later
                    // through m_AlertIDMgr.
                    newAlert = new Alert(m_AlertIDMgr, m_AcctNumber, m_Logger, m_EntitledWires, m_MsgMgr, AlertIDMgr.InvalidProfileID);
                    newAlert.HighestPriorityDeleteCompleted += this.OnAlertDeleteCompleted;
                    newAlert.UidValidating += this.OnAlertUidValidating;
                    newAlert.UID = uid;
                    m_AlertObjects.Add(newAlert);
                }
                finally
                {
                    completed.Set();
                }
            });
            completed.WaitOne();
            if (null != exception)
            {
                // The exception is rethrown on the caller's thread, which is where the caller can
                // catch it.
                throw exception;
            }
            return newAlert;
        }

        /* <summary>
             Create an alert object with the UID generated by NewAlertObjectUID().
            Raises an UIDAlreadyInUseException if the UID is inuse.
          </summary> */
        public IAlert CreateAlertObject()
        {
            return this.CreateAlertObject(NewAlertObjectUID());
        }

        /* <summary>
            Maximum allowed alerts.
          </summary> */
        public int TotalAllowed
        {
            get
            {
                int operationResult = 0;
                System.Threading.ManualResetEvent completed = new System.Threading.ManualResetEvent(false);
                m_TaskQueue.Post((object s) =>
                {
                    try
                    {
                        if (null == m_AlertIDMgr)
                        {
                            operationResult = 0;
                            return;
                        }
                        operationResult = m_AlertIDMgr.TotalAllowed;
                    }
                    finally
                    {
                        completed.Set();
                    }
                });
                completed.WaitOne();
                return operationResult;
            }
        }

        /* <summary>
             Total number of alerts available for use.
          </summary> */
        public int TotalAvailable
        {
            get
            {
                int operationResult = 0;
                System.Threading.ManualResetEvent completed = new System.Threading.ManualResetEvent(false);
                m_TaskQueue.Post((object s) =>
                {
                    try
                    {
                        if (null == m_AlertIDMgr)
                        {
                            operationResult = 0;
                            return;
                        }
                        operationResult = m_AlertIDMgr.StillAvailableCount;
                    }
                    finally
                    {
                        completed.Set();
                    }
                });
                completed.WaitOne();
                return operationResult;
            }
        }

        /* <summary>
             Total number of alerts that are in use.
          </summary> */
        public int TotalInUse
        {
            get
            {
                int operationResult = 0;
                System.Threading.ManualResetEvent completed = new System.Threading.ManualResetEvent(false);
                m_TaskQueue.Post((object s) =>
                {
                    try
                    {
                        if (null == m_AlertIDMgr)
                        {
                            operationResult = 0;
                            return;
                        }
                        operationResult = m_AlertIDMgr.InUseCount;
                    }
                    finally
                    {
                        completed.Set();
                    }
                });
                completed.WaitOne();
                return operationResult;
            }
        }

        /* <summary>
             Test if the quota has been reached.
          </summary> */
        public bool AllAllowedAvailable
        {
            get
            {
                bool operationResult = false;
                System.Threading.ManualResetEvent completed = new System.Threading.ManualResetEvent(false);
                m_TaskQueue.Post((object s) =>
                {
                    try
                    {
                        if (null == m_AlertIDMgr)
                        {
                            operationResult = true;
                            return;
                        }
                        // This is true when no IDs are in use. It is also true before retrieval,
                        // when there is no ID manager yet.
                        operationResult = ( 0 == m_AlertIDMgr.InUseCount );
                    }
                    finally
                    {
                        completed.Set();
                    }
                });
                completed.WaitOne();
                return operationResult;
            }
        }

        public bool AnyAvailable
        {
            get
            {
                bool operationResult = false;
                System.Threading.ManualResetEvent completed = new System.Threading.ManualResetEvent(false);
                m_TaskQueue.Post((object s) =>
                {
                    try
                    {
                        if (null == m_AlertIDMgr)
                        {
                            operationResult = false;
                            return;
                        }
                        operationResult = ( 0 != m_AlertIDMgr.StillAvailableCount );
                    }
                    finally
                    {
                        completed.Set();
                    }
                });
                completed.WaitOne();
                return operationResult;
            }
        }


        /// <summary>
        /// This reads the ID manager directly without posting to the queue, so only code already
        /// running on the queue may use it.
        /// </summary>
        public bool AnyAvailable_Internal
        {
            get
            {
                if (null == m_AlertIDMgr)
                    return false;

                return ( 0 != m_AlertIDMgr.StillAvailableCount ); 
            }
        }

        /* <summary>
                Retrieve all alert objects from AMC and start streaming all. 
                userToken will be passed to the event handler attached to the Completed event. 
          </summary> */
        public void RetrieveAsync(object userToken)
        {
            this.RetrieveAsync(userToken, null);
        }

        /* <summary>
                Retrieve all alert objects from AMC and start streaming all. 
                userToken will be passed to the event handler attached to the Completed event, and the callback shall be attached to the Completed event.
                          Both the event handler and the callback will be called.
          </summary> */
        public void RetrieveAsync(object userToken, EventHandler<AlertMgrRetrievalCompletedEventArgs> callback)
        {
            m_TaskQueue.Post(delegate(object s)
            {
                this.m_Logger.LogVerbose(ModuleLogID.AlertsMgr, "Alerts retrieving.");

                // This call's callback is kept for its completion. A call refused as busy puts the
                // pending retrieval's callback back.
                EventHandler<AlertMgrRetrievalCompletedEventArgs> pending = this.m_CompletedCallBack;
                this.m_CompletedCallBack = callback;
                /* call the callback as long as we already retrieved. 
                 * This check is put in the Task queue in order to ensure the atomicity of m_Retrieved and m_AlertObjects.
                 * Since m_AlertObjects could only be added through this path, once we enter here, m_AlertObjects would 
                 * NOT be touched by other threads. */
                if (m_Retrieved)
                {
                    List<IAlert> AlertList = m_AlertObjects.ConvertAll(delegate(Alert a) { return a as IAlert; });
                    this.OnRetrieveCompleted(new AlertMgrRetrievalCompletedEventArgs(null, AlertList, this.m_AlertIDMgr.TotalAllowed, userToken));
                    return;
                }
                // A retrieval that is still in progress is rejected with BusyException, reported
                // through the completion path rather than thrown.
                if (m_Retrieving)
                {   /*  Another retrieve operation is in progress, throw an error */
                    Exception ex = new BusyException("Retrieval is already in progress.");
                    this.OnRetrieveCompleted(new AlertMgrRetrievalCompletedEventArgs(ex, null, 0, userToken));
                    this.m_CompletedCallBack = pending;
                    return;
                }
                if (!m_AcctNumber.IsAccountNumberValid())
                {
                    Exception ex = new NotLoggedInException();
                    OnRetrieveCompleted(new AlertMgrRetrievalCompletedEventArgs(ex, null, 0, userToken));
                    return;
                }
                m_Retrieving = true;
                m_MsgMgr.CreateMessageContextAsync((CreateMessageContextEventArgs x) =>
                {
                    // The context callback arrives off the queue, so its handling is posted back
                    // to the queue before any fields are touched.
                    this.m_TaskQueue.Post((object y) =>
                    {
                        if (x.Error == null)
                        {
                            this.m_RetrieveTask = x.MessageCxt;
                            this.m_RetrieveTask.NewMessage += this.OnAlertObjectsRetrieval;
                            AlertObjectsRetrievalMessage Msg = new AlertObjectsRetrievalMessage(m_AcctNumber);
                            this.m_RetrieveTask.Tag = Msg;
                            m_UserToken = userToken;
                            this.m_RetrieveTask.SendMessage(Msg);
                            return;
                        }
                        m_Retrieving = false;
                        this.OnRetrieveCompleted(new AlertMgrRetrievalCompletedEventArgs(x.Error, null, 0, userToken));
                    });
                });
            });
        }

        /* private method for firing our own event and calling the callback. */
        private void OnRetrieveCompleted(AlertMgrRetrievalCompletedEventArgs e)
        {
            // Both handlers are copied and the callback is cleared before invoking, so each
            // callback fires at most once. They run on a pool thread, so a handler may call the
            // manager's blocking members; their exceptions are logged.
            EventHandler<AlertMgrRetrievalCompletedEventArgs> proxyHandler = this.Completed;
            EventHandler<AlertMgrRetrievalCompletedEventArgs> callback = this.m_CompletedCallBack;
            m_CompletedCallBack = null;

            MyThreadPool.Execute(delegate(object state)
            {
                if (null != proxyHandler)
                {
                    try
                    {
                        proxyHandler(this, e);
                    }
                    catch (Exception ex)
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
                    catch (Exception ex)
                    {
                        this.m_Logger.LogError(ModuleLogID.Error, ex.Message);
                    }
                }
            });
        }

        public event EventHandler<AlertMgrRetrievalCompletedEventArgs> Completed;

        private void OnAlertObjectsRetrieval(object sender, InboundMessage e)
        {
            this.m_TaskQueue.Post((object s) =>
            {
                // Messages from any context other than the current retrieve task are ignored, for
                // example a context that has already been closed.
                if (! sender.Equals(this.m_RetrieveTask))
                {
                    return; /* Already cancelled */
                }
                
                this.m_RetrieveTask.NewMessage -= this.OnAlertObjectsRetrieval;
                this.m_RetrieveTask.Close();
                this.m_RetrieveTask.Tag = null;
                this.m_RetrieveTask = null;
                m_Retrieving = false;

                if (e.Error)
                {
                    Exception ex = new ConnectionFailureException(e.Data);
                    this.OnRetrieveCompleted(new AlertMgrRetrievalCompletedEventArgs(ex, new List<IAlert>(), 0, m_UserToken));
                    return;
                }

                // A reply that cannot be parsed completes the call with the error, and the flag
                // stays clear so that a later call asks the server again.
                try
                {
                    /* Parse the alert objects received */
                    this.ProcessAlertObjectsResponse(e.Data);
                }
                catch (Exception ex)
                {
                    this.OnRetrieveCompleted(new AlertMgrRetrievalCompletedEventArgs(ex, new List<IAlert>(), 0, m_UserToken));
                    return;
                }
                m_Retrieved = true;

                /* Fire event */
                List<IAlert> AlertList = this.m_AlertObjects.ConvertAll(delegate(Alert a) { return a as IAlert; });
                // The count reported here, as on the early-return path, is the quota (TotalAllowed).
                OnRetrieveCompleted(new AlertMgrRetrievalCompletedEventArgs(null, AlertList, this.m_AlertIDMgr.TotalAllowed, m_UserToken));
            });
        }

        /* Parse the response of the AlertObjectsRetrievalMessage */
        private void ProcessAlertObjectsResponse(string response)
        {
            System.IO.StringReader Reader = new System.IO.StringReader(response);
            // The first line must have the form "name=number". For example, "X=10" produces an
            // AlertIDMgr covering the range 1 to 10. A missing first line or a missing '=' throws.
            string[] nameAndCount = Reader.ReadLine().Split('=');
            int AlertObjectAmount = int.Parse(nameAndCount[1].Trim());
            this.m_AlertIDMgr = new AlertIDMgr(1, AlertObjectAmount);

            string profileStr = Reader.ReadLine();
            while (null != profileStr)
            {
                Alert alert = Alert.Parse(profileStr, this.m_AlertIDMgr, m_AcctNumber, this.m_Logger, this.m_EntitledWires, this.m_MsgMgr);

                // Lines that Alert.Parse rejects by returning null are skipped.
                if (alert != null)
                {   
                    alert.HighestPriorityDeleteCompleted += this.OnAlertDeleteCompleted;
                    alert.UidValidating += this.OnAlertUidValidating;
                    this.m_AlertObjects.Add(alert);
                }
                profileStr = Reader.ReadLine();
            }
        }

        /* Deletes the alert object from m_AlertObjects */
        private void OnAlertDeleteCompleted(object sender, DeleteCompletedEventArgs e)
        {
            m_TaskQueue.Post((object s) =>
            {
                // This runs after the delete has completed. Both handlers are detached so the
                // removed alert no longer refers back to this manager.
                Alert alert = sender as Alert;
                alert.HighestPriorityDeleteCompleted -= this.OnAlertDeleteCompleted;
                alert.UidValidating -= this.OnAlertUidValidating;
                m_AlertObjects.Remove(alert);
            });
        }

        private void OnAlertUidValidating(object sender, AlertUidValidatingEventArgs e)
        {
            m_TaskQueue.Post((object s) =>
            {
                // e.InUse is assigned later on the queue, not before this handler returns, so the
                // raiser must not read it synchronously.
                e.InUse = this.UIDInUse_Internal(e.Uid);
            });
        }

        public object Tag { get; set; }

        /* <summary>
             If an alert object is suspended by resubmission and it is previously setup to retrieval from backfill archives. 
             This parameter determines if the server shall also check the archive for matching story while resasserting an alert profile.
                Default - false.
          </summary> */
        public bool BackFillOnResubmit { get; set; }

        /* <summary>
             Automatically resubmit all connected alert objects while this session reconnects.
                Default - false.
          </summary> */
        public bool AutoResubmitOnReconnect { get; set; }
    }


    /* Send By AlertMgrImp only, no user client access to this message type. */
    internal class AlertObjectsRetrievalMessage : IOutboundMessage
    {
        private IAccountNumber m_AccountNumb;

        public AlertObjectsRetrievalMessage(IAccountNumber acctNumber)
        {
            m_AccountNumb = acctNumber;
        }

        private static string Command { get { return "!1024"; } }

        /* IOutboundMessage interface implementation */
        public int AccountNumb { get { return m_AccountNumb.AccountNumber; } }
        public QuipHeader.QuipPort Port { get { return QuipHeader.QuipPort.NEWS_SERV_UDP_PORT; } }
        public byte HeaderCommand { get { return 0; } }
        public bool SpecialFlag { get { return false; } }
        public byte[] Payload { get { return System.Text.Encoding.UTF8.GetBytes(Command); } }
        public int ChannelID { set {  } }       /* the value is ignored */
    }


    /* Send By AlertMgrImp only, no user client access to this message type. */
    internal class GlobalProfilesDrainMessage : IOutboundMessage
    {
        private IAccountNumber m_AccountNumb;

        private string m_Command;

        public GlobalProfilesDrainMessage(IAccountNumber acctNumber, bool singledrain)
        {
            m_AccountNumb = acctNumber;
            // Only false is passed, so only the "80 DI" form is ever sent.
            if (singledrain)
                m_Command = "!1024 1 0";
            else
                m_Command = "!1024 80 DI";
        }

        private string Command { get { return m_Command; } }


        /* IOutboundMessage interface implementation */
        public int AccountNumb { get { return m_AccountNumb.AccountNumber; } }
        public QuipHeader.QuipPort Port { get { return QuipHeader.QuipPort.NEWS_SERV_UDP_PORT; } }
        public byte HeaderCommand { get { return 0; } }
        public bool SpecialFlag { get { return false; } }
        public byte[] Payload { get { return System.Text.Encoding.UTF8.GetBytes(Command); } }
        public int ChannelID { set { } }        /* the value is ignored */

    }


    /* Send By AlertMgrImp only, no user client access to this message type. */
    internal class StopAllDrainsMessage : IOutboundMessage
    {
        /* Command part */
        private string m_Command;
        private IAccountNumber m_AccountNumb;

        public StopAllDrainsMessage(IAccountNumber acctNumber)
        {
            m_AccountNumb = acctNumber;
            this.m_Command = "!1026";
        }

        /* IOutboundMessage interface implementation */
        public int AccountNumb { get { return m_AccountNumb.AccountNumber; } }
        public QuipHeader.QuipPort Port { get { return QuipHeader.QuipPort.NEWS_SERV_UDP_PORT; } }
        public byte HeaderCommand { get { return 0; } }
        public bool SpecialFlag { get { return false; } }
        public byte[] Payload { get { return System.Text.Encoding.UTF8.GetBytes(this.m_Command); } }
        public int ChannelID { set { } }        /* the value is ignored */
    }

}
