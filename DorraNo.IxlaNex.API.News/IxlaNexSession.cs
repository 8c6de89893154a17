/*
 * Runs one news-server session as a loop of connect, login and keep-alive, and reconnects after a
 * failure using retry delays. Each state change runs as a delegate posted to m_TaskQueue, which
 * includes the socket and timer callbacks, so they all share the private fields without locks. A
 * connector result leads to a login, a login result starts the ping service, and any failure goes
 * through OnConnectionChanged. OnConnectionChanged tells the application through
 * ConnectionStatusChanged, then schedules OnTime2Retry or cleans up. The public Create and Get
 * members queue their work and block until the queue has run it.
 */
using System;
using System.Threading;
using System.Diagnostics;
using System.Collections;
using System.Collections.Generic;
using System.Net.Sockets;
using System.Security.Cryptography.X509Certificates;
using System.Text.RegularExpressions;

namespace DorraNo.IxlaNex.API.News
{
	public class IxlaNexSession
	{
		#region Private Data Members

		/// <summary>
		/// Replaced by answer.CxnInfo before each retry, so the application's status handler can
		/// change where the next attempt connects.
		/// </summary>
		private ConnectionInfo m_CxnInfo;
		private EventLogger m_EventLogger;
		/// <summary>
		/// Holds the INetworkConnector or Login now in flight, or null. Completions whose sender is
		/// not this object are ignored as stale.
		/// </summary>
		private object m_CurrentTask;
		private MessageMgr m_msgMgr;
		/// <summary>
		/// The connected result that owns the socket. It is kept so InternalConnect and
		/// SessionCleanup can shut the socket down and close it.
		/// </summary>
		private NetworkConnectorCompletionEventArgs m_ConnectResponse;
		private LoginEventArgs m_LoginResponse;
		private IServerInfo	m_ServerInfo;
		/// <summary>
		/// A fresh object is made for each timer, and its callbacks receive it as their state. A
		/// callback that was already queued when its timer was replaced or disposed no longer
		/// matches, so it returns without acting.
		/// </summary>
		private object m_TimerStateID;
		/// <summary>
		/// Only one timer exists at a time. It serves as the connect timeout, the login timeout or
		/// the retry delay, and every path that creates a new one first disposes the old one or
		/// finds it null.
		/// </summary>
		private System.Threading.Timer m_Timer;
		private object m_UserToken;
		private PingService m_PingService;
		private AlertMgrImp m_AlertMgr;
		/// <summary>
		/// Filled from the login reply by ShallowCopy. The account number is reset whenever the
		/// link is lost or cleaned up.
		/// </summary>
		private IAccountInfoInternal m_AcctInfoInternal = new AccountInfoInternal();
		private IMessageContext m_SessionErrorMonitor;
		/// <summary>
		/// Supplies the delay for the next retry after each failure. It is replaced after a
		/// successful login, so the sequence of delays starts over on the next outage.
		/// </summary>
		private RetryIntervals m_RetryIntervals = new RetryIntervals();
		private ConnectionStat m_CxnStat = new ConnectionStat();
		private bool m_SessionStarted;
		private bool m_AutoRetrieveAlertManagerState;
		/// <summary>
		/// Field initializers run before the constructor body, so the ID is already set when the
		/// constructors hand it to EventLogger and use it in the default log folder name.
		/// </summary>
		private int m_SessionID = SessionID.NewID;
		private object m_Tag;

		#endregion

		#region Timeout Properties

		private int ConnectTimeout
		{
			// In milliseconds: the connect attempt is cancelled after 30 s.
			get { return 30000; }
		}

		private int LoginTimeout
		{
			// In milliseconds: the login is cancelled after 60 s.
			get { return 60000; }
		}
		#endregion

		#region Task Queue

		private TaskQueue m_TaskQueue = new TaskQueue();

		#endregion


		public IxlaNexSession(ConnectionInfo cxnInfo, IEventListener customEventListener)
		{
			// Validation comes first, and m_CxnInfo must be set before GetDefaultLogFolder, which
			// reads its AppName and ServerName.
			ValidateCxnInfo(cxnInfo);
			m_CxnInfo = cxnInfo;

			m_EventLogger = new EventLogger(m_SessionID);
			if (customEventListener != null)
			{
				m_EventLogger.Listener = customEventListener;
			}
			else
			{
				// Without a custom listener, events are written under the default folder. Only
				// this default listener type is disposed by SessionCleanup, and a caller's
				// listener is left open.
				m_EventLogger.Listener = new DefaultEventsListener(GetDefaultLogFolder());
			}
		}

		public IxlaNexSession(ConnectionInfo cxnInfo, string logFolder)
		{
			ValidateCxnInfo(cxnInfo);
			m_CxnInfo = cxnInfo;
			m_EventLogger = new EventLogger(m_SessionID);
			// A null or empty folder falls back to the same default path the other constructor
			// uses.
			if (string.IsNullOrEmpty(logFolder))
			{
				logFolder = GetDefaultLogFolder();
			}
			m_EventLogger.Listener = new DefaultEventsListener(logFolder);
		}

		/// <summary>
		/// Proxy host and port are required only when the connection method is HttpProxy.
		/// </summary>
		private void ValidateCxnInfo(ConnectionInfo cxnInfo)
		{
			if (cxnInfo == null)
			{
				throw new ArgumentNullException("cxnInfo");
			}

			if (string.IsNullOrEmpty(cxnInfo.ServerName))
			{
				throw new ArgumentNullException("cxnInfo.ServerName");
			}

			if (string.IsNullOrEmpty(cxnInfo.ServerPort))
			{
				throw new ArgumentNullException("cxnInfo.ServerPort");
			}

			if (cxnInfo.CxnMethod == ConnectionMethod.HttpProxy)
			{
				if (string.IsNullOrEmpty(cxnInfo.ProxyServerName))
				{
					throw new ArgumentNullException("cxnInfo.ProxyServerName");
				}
				if (string.IsNullOrEmpty(cxnInfo.ProxyServerPort))
				{
					throw new ArgumentNullException("cxnInfo.ProxyServerPort");
				}
			}
		}

		/// <summary>
		/// Builds LocalApplicationData\company\app\server-SessionN and strips the characters / : *
		/// ? " &lt; &gt; | from each name. For example, AppName "My/App", ServerName "news1" and
		/// session ID 3 give ...\MyApp\news1-Session3. AppName replaces APIInfo.Name only when it
		/// is non-empty.
		/// </summary>
		private string GetDefaultLogFolder()
		{
			string folder = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
			const string pattern = "[\\/:*?\"<>|]";
			string appname = Regex.Replace(APIInfo.Name, pattern, "");
			if (!string.IsNullOrEmpty(m_CxnInfo.AppName))
			{
				appname = Regex.Replace(m_CxnInfo.AppName, pattern, "");
			}
			string companyname = Regex.Replace(APIInfo.CompanyName, pattern, "");
			string servername = Regex.Replace(m_CxnInfo.ServerName, pattern, "");
			folder += "\\" + companyname + "\\" + appname + "\\" + servername + "-Session" + m_SessionID;
			return folder;
		}

		public IEventLoggerConfig EventLoggerConfig
		{
			get { return m_EventLogger; }
		}

		public void Start(object usertoken)
		{
			Start(usertoken, false);
		}

		public void Start(object usertoken, bool autoRetrieveAlertManagerState)
		{
			// Only one start is honoured while the session is running. A second Start before Stop
			// returns inside the queued delegate, and its token and flag are ignored.
			m_TaskQueue.Post(delegate
			{
				if (m_SessionStarted)
				{
					return;
				}

				m_SessionStarted = true;

				m_CurrentTask = null;
				m_UserToken = usertoken;
				m_AutoRetrieveAlertManagerState = autoRetrieveAlertManagerState;
				InternalConnect();
			});
		}

		public void Stop()
		{
			m_TaskQueue.Post(delegate
			{
				if (!m_SessionStarted)
				{
					return;
				}
				// SessionCleanup only posts its work, so the flag below is already false when
				// cleanup runs. Retry callbacks that check m_SessionStarted then stop
				// rescheduling.
				SessionCleanup(true);
				m_SessionStarted = false;
			});
		}

		#region internal connect methods

		private void InternalConnect()
		{
			// Closes any socket left from an earlier attempt before a new connector is built. A
			// SocketException on Shutdown is swallowed, and the socket is still closed.
			if (m_ConnectResponse != null)
			{
				if (m_ConnectResponse.Connector != null)
				{
					try
					{
						m_ConnectResponse.Connector.Shutdown(SocketShutdown.Both);
					}
					catch (SocketException)
					{
						// A connection the peer reset cannot be shut down; it is closed all the same.
					}
					m_ConnectResponse.Connector.Close();
				}
				m_ConnectResponse = null;
			}

			INetworkConnector connector = MakeNetworkConnector(m_CxnInfo, m_EventLogger);
			connector.Completed += OnConnect_Completed;
			// Recording the connector here is what lets OnConnect_Completed reject completions
			// from earlier, abandoned connectors.
			m_CurrentTask = connector;

			connector.ConnectAsync(null);
			m_TimerStateID = new object();
			// One-shot timer, since a period of Timeout.Infinite disables repeating. It fires after
			// 30000 ms unless a completion disposes it first.
			m_Timer = new Timer(OnConnectTimedOut, m_TimerStateID, ConnectTimeout, Timeout.Infinite);
		}

		private void OnConnectTimedOut(object state)
		{
			m_TaskQueue.Post(delegate
			{
				if (state != m_TimerStateID)
				{
					return;
				}

				if (m_Timer != null)
				{
					m_Timer.Dispose();
					m_Timer = null;
					m_TimerStateID = null;
				}

				INetworkConnector connector = m_CurrentTask as INetworkConnector;
				// The cancelled connector still raises Completed with status Canceled, and
				// OnConnect_Completed ignores that status.
				connector.Cancel();
				m_CurrentTask = null;

				ConnectionException err = new ConnectionException("Connect timed out.");

				// A timeout counts as a failure that can be retried. The callback runs on the
				// queue after the application has seen the event. A CancelRetry ends the session,
				// a stopped session does nothing more, and otherwise a one-shot retry timer fires
				// after answer.NextRetry ms.
				OnConnectionChanged(err, false, delegate(object sender, ConnectionStatusChangedEventArgs answer)
				{
					if (answer.CancelRetry)
					{
						SessionCleanup(false);
						return;
					}

					if (!m_SessionStarted)
					{
						return;
					}

					m_CxnInfo = answer.CxnInfo;
					m_TimerStateID = new object();
					m_Timer = new Timer(OnTime2Retry, m_TimerStateID, answer.NextRetry, Timeout.Infinite);
				});
			});
		}

		private void OnTime2Retry(object state)
		{
			m_TaskQueue.Post(delegate
			{
				if (state != m_TimerStateID)
				{
					return;
				}

				if (m_Timer != null)
				{
					m_Timer.Dispose();
					m_Timer = null;
					m_TimerStateID = null;
				}

				// The token matched, so this is the live retry timer, and a new connect attempt
				// begins from scratch.
				InternalConnect();
			});
		}

		private void OnConnect_Completed(object sender, NetworkConnectorCompletionEventArgs e)
		{
			m_TaskQueue.Post(delegate
			{
				//above did the cleanup already
				if (e.Status == NetworkConnectionStatus.Canceled)
				{
					return;
				}

				if (m_CurrentTask != sender)
				{
					return;
				}

				if (m_Timer != null)
				{
					m_Timer.Dispose();
					m_Timer = null;
					m_TimerStateID = null;
				}

				if (e.Status == NetworkConnectionStatus.Connected)
				{
					m_ConnectResponse = e;
					// The message manager is created once and restarted on each reconnect.
					// OnConnectionChanged stops it after a failure, and only SessionCleanup
					// discards it.
					if (m_msgMgr == null)
					{
						m_msgMgr = new MessageMgr(m_EventLogger);
					}
					m_msgMgr.Start(m_ConnectResponse.Connector);
					Login login = new Login(m_CxnInfo, m_EventLogger);
					login.Completed += OnLogin_Completed;
					// From here m_CurrentTask is the Login, so a later completion from the
					// connector no longer matches.
					m_CurrentTask = login;
					login.LoginAsync(m_msgMgr, null);
					//start timer
					m_TimerStateID = new object();
					m_Timer = new Timer(OnLoginTimedOut, m_TimerStateID, LoginTimeout, Timeout.Infinite);
				}
				else
				{

					// Any status other than Connected or Canceled is reported with the connector's
					// message and retried like a timeout.
					ConnectionException err = new ConnectionException(e.Message);

					OnConnectionChanged(err, false, delegate(object sender1, ConnectionStatusChangedEventArgs answer)
					{
						if (answer.CancelRetry)
						{
							SessionCleanup(false);
							return;
						}

						if (!m_SessionStarted)
						{
							return;
						}

						m_CxnInfo = answer.CxnInfo;
						m_TimerStateID = new object();
						m_Timer = new Timer(OnTime2Retry, m_TimerStateID, answer.NextRetry, Timeout.Infinite);
					});
				}
			});
		}

		private void OnLoginTimedOut(object state)
		{
			m_TaskQueue.Post(delegate
			{
				if (state != m_TimerStateID)
				{
					return;
				}

				if (m_Timer != null)
				{
					m_Timer.Dispose();
					m_Timer = null;
					m_TimerStateID = null;
				}

				Login login = m_CurrentTask as Login;
				// The cancelled login's completion no longer matches m_CurrentTask, because it is
				// cleared right after.
				login.Cancel();
				m_CurrentTask = null;

				ConnectionException err = new ConnectionException("Login timed out.");

				OnConnectionChanged(err, false, delegate(object sender, ConnectionStatusChangedEventArgs answer)
				{
					if (answer.CancelRetry)
					{
						SessionCleanup(false);
						return;
					}

					if (!m_SessionStarted)
					{
						return;
					}

					m_CxnInfo = answer.CxnInfo;
					m_TimerStateID = new object();
					m_Timer = new Timer(OnTime2Retry, m_TimerStateID, answer.NextRetry, Timeout.Infinite);
				});
			});
		}

		private void OnLogin_Completed(object sender, LoginEventArgs e)
		{
			m_TaskQueue.Post(delegate
			{
				if (m_CurrentTask != sender)
				{
					return;
				}

				if (m_Timer != null)
				{
					m_Timer.Dispose();
					m_Timer = null;
					m_TimerStateID = null;
				}

				if (!e.IsError)
				{
					m_LoginResponse = e;

					m_ServerInfo = m_LoginResponse.ServerInfo;
					m_AcctInfoInternal.ShallowCopy(m_LoginResponse.AcctInfo);

					// The login's message context stays open and acts as a watch for server-side
					// session errors, which OnSessionError handles.
					m_SessionErrorMonitor = e.MsgContext;
					m_SessionErrorMonitor.NewMessage += OnSessionError;

					m_RetryIntervals = new RetryIntervals();

					OnConnectionChanged(null, false, delegate(object sender1, ConnectionStatusChangedEventArgs answer)
					{
						// The application may have called Stop while the event was being handled.
						// In that case no ping service is started.
						if (!m_SessionStarted)
						{
							return;
						}
						m_PingService = new PingService(m_AcctInfoInternal, m_EventLogger);
						m_PingService.PingCompleted += OnPingCompleted;
						m_PingService.PingFailed += OnPingServiceFailed;
						m_PingService.Start(m_msgMgr);

					});
				}
				else
				{
					//stop trying immediately?
					string errmsg = e.ErrMessage;
					// Only a stopping error is rewritten into its coded form. When the error is
					// retryable, errmsg is unchanged and equals e.ErrMessage.
					bool shouldStop = ShouldStop(ref errmsg);

					ConnectionException err;
					if (shouldStop)
					{
						err = new StoppedException(errmsg);
					}
					else
					{
						err = new ConnectionException(e.ErrMessage);
					}

					m_EventLogger.LogError(ModuleLogID.Error, err.Message);

					OnConnectionChanged(err, shouldStop, delegate(object sender1, ConnectionStatusChangedEventArgs answer)
					{
						// A stopping error skips the CancelRetry check and always ends the
						// session, whatever the application answered.
						if (shouldStop)
						{
							SessionCleanup(false);
							return;
						}

						if (answer.CancelRetry)
						{
							SessionCleanup(false);
							return;
						}

						if (!m_SessionStarted)
						{
							return;
						}

						m_CxnInfo = answer.CxnInfo;
						m_TimerStateID = new object();
						m_Timer = new Timer(OnTime2Retry, m_TimerStateID, answer.NextRetry, Timeout.Infinite);
					});
				}
			});
		}

		/// <summary>
		/// Decides whether a server error ends the session with no retry, and in some cases gives
		/// the message an error code. Any text starting with "ERROR 1" stops. "Invalid password."
		/// becomes "ERROR 102: Invalid password." and "User account no longer valid." gains the 105
		/// prefix, and both stop. "x is not a valid user name." becomes "ERROR 102: x is not a
		/// valid user name." Any other text returns false and is left untouched.
		/// </summary>
		private static bool ShouldStop(ref string errmsg)
		{
			//stop trying immediately?
			if (errmsg.StartsWith("ERROR 100:")
				|| errmsg.StartsWith("ERROR 102:")
				|| errmsg.StartsWith("ERROR 101:")
				|| errmsg.StartsWith("ERROR 105:")
				|| errmsg.StartsWith("ERROR 1"))
			{
				return true;
			}

			if(errmsg.Equals("Invalid password."))
			{
				errmsg = "ERROR 102: Invalid password.";
				return true;
			}

			if(errmsg.EndsWith("is not a valid user name."))
			{
				errmsg = "ERROR 102: " + errmsg;
				return true;
			}

			if(errmsg.Equals("User account no longer valid."))
			{
				errmsg = "ERROR 105: User account no longer valid.";
				return true;
			}

			//atp
			if (errmsg.Equals("ATP authorization denied"))
			{
				errmsg = "ATP authorization denied";
				return true;
			}
			return false;
		}
		#endregion



		#region pings service

		private void OnPingCompleted(object sender, PingTimeEventArgs e)
		{
			m_TaskQueue.Post(delegate
			{
				// Each ping's elapsed time feeds the statistics exposed through the ConnectionStat
				// property.
				m_CxnStat.Update(e.Elapsed);
			});
		}

		private void OnPingServiceFailed(object sender, EventArgs e)
		{
			m_TaskQueue.Post(delegate
			{
				// Statistics are reset before the sender check, so even a failure from a discarded
				// ping service clears them.
				m_CxnStat.Reset();

				if (m_PingService != sender)
				{
					return;
				}
				m_PingService.Stop();
				m_PingService.PingCompleted -= OnPingCompleted;
				m_PingService.PingFailed -= OnPingServiceFailed;
				m_PingService = null;

				if (m_SessionErrorMonitor != null)
				{
					m_SessionErrorMonitor.NewMessage -= OnSessionError;
					m_SessionErrorMonitor.Close();
					m_SessionErrorMonitor = null;
				}

				// The account number is cleared so that SessionCleanup, if it follows, sends no
				// shutdown message for a link that is already gone.
				m_AcctInfoInternal.ResetAccountNumber();

				// Reported as a disconnect that can be retried. It takes the same retry path as a
				// connect failure.
				ConnectionException err = new DisconnectedException("Pings failed.");

				OnConnectionChanged(err, false, delegate(object sender1, ConnectionStatusChangedEventArgs answer)
				{
					if (answer.CancelRetry)
					{
						SessionCleanup(false);
						return;
					}

					if (!m_SessionStarted)
					{
						return;
					}

					m_CxnInfo = answer.CxnInfo;
					m_TimerStateID = new object();
					m_Timer = new Timer(OnTime2Retry, m_TimerStateID, answer.NextRetry, Timeout.Infinite);
				});
			});
		}
		#endregion

		#region session error monitor

		private void OnSessionError(object sender, InboundMessage e)
		{
			m_TaskQueue.Post(delegate
			{
				if (sender != m_SessionErrorMonitor)
				{
					return;
				}

				// Only a non-empty message from the current monitor ends the session link. Empty
				// messages are ignored, and the monitor stays subscribed.
				if (string.IsNullOrEmpty(e.Data))
				{
					return;
				}

				m_SessionErrorMonitor.NewMessage -= OnSessionError;
				m_SessionErrorMonitor.Close();
				m_SessionErrorMonitor = null;

				if (m_PingService != null)
				{
					m_PingService.Stop();
					m_PingService.PingCompleted -= OnPingCompleted;
					m_PingService.PingFailed -= OnPingServiceFailed;
					m_PingService = null;
				}

				m_AcctInfoInternal.ResetAccountNumber();

				//stop trying immediately?
				string errmsg = e.Data;
				// The server's text passes through the same stop rules as a login error. A
				// stopping error ends the session, and any other error schedules a retry.
				bool shouldStop = ShouldStop(ref errmsg);

				ConnectionException err;
				if (shouldStop)
				{
					err = new StoppedException(errmsg);
				}
				else
				{
					err = new ConnectionException(errmsg);
				}

				OnConnectionChanged(err, shouldStop, delegate(object sender1, ConnectionStatusChangedEventArgs answer)
				{
					if (shouldStop)
					{
						SessionCleanup(false);
						return;
					}

					if (answer.CancelRetry)
					{
						SessionCleanup(false);
						return;
					}

					if (!m_SessionStarted)
					{
						return;
					}

					m_CxnInfo = answer.CxnInfo;
					m_TimerStateID = new object();
					m_Timer = new Timer(OnTime2Retry, m_TimerStateID, answer.NextRetry, Timeout.Infinite);
				});
			});
		}
		#endregion

		#region cleanup

		/// <summary>
		/// Tears the session down in a fixed order. First the alert manager, timer, ping service
		/// and error monitor. Then an optional shutdown message while the message manager still
		/// runs. Then the in-flight task, the message manager and the socket. Last the default log
		/// listener, so the final "Cleanup completed." entry is still written.
		/// </summary>
		private void SessionCleanup(bool sendShutdownMessage)
		{
			m_TaskQueue.Post(delegate
			{
				//clean up alert manager
				if (m_AlertMgr != null)
				{
					m_AlertMgr.Shutdown();
					m_AlertMgr = null;
				}

				//clean up retry timer
				if (m_Timer != null)
				{
					m_Timer.Dispose();
					m_Timer = null;
					m_TimerStateID = null;
				}

				//clean up ping service
				if (m_PingService != null)
				{
					m_PingService.Stop();
					m_PingService.PingCompleted -= OnPingCompleted;
					m_PingService.PingFailed -= OnPingServiceFailed;
					m_PingService = null;
				}

				//clean up session error monitor
				if (m_SessionErrorMonitor != null)
				{
					m_SessionErrorMonitor.NewMessage -= OnSessionError;
					m_SessionErrorMonitor.Close();
					m_SessionErrorMonitor = null;
				}

				//send shutdown command for login session
				if (sendShutdownMessage)
				{
					if (m_msgMgr != null)
					{
						// A shutdown message is sent only when the account number from login is
						// still valid, so a link that failed or was never established sends
						// nothing.
						if (m_AcctInfoInternal.IsAccountNumberValid())
						{
							try
							{
								SessionShutdownMessage msg = new SessionShutdownMessage(m_AcctInfoInternal);
								IMessageContext session = m_msgMgr.CreateMessageContext();
								if (session != null)
								{
									session.SendMessage(msg);
									// The 500 ms pause comes before m_msgMgr.Stop further down.
									// Any exception from the send is swallowed so that cleanup
									// carries on.
									Thread.Sleep(500);
								}
							}
							catch
							{
							}
						}
					}
				}

				m_AcctInfoInternal.ResetAccountNumber();

				//clean up current task
				if (m_CurrentTask is INetworkConnector)
				{
					INetworkConnector connector = (INetworkConnector) m_CurrentTask;
					connector.Cancel();
					m_CurrentTask = null;
				}

				if (m_CurrentTask is Login)
				{
					Login login = (Login) m_CurrentTask;
					login.Cancel();
					m_CurrentTask = null;
				}

				//clean up message mgr
				if (m_msgMgr != null)
				{
					m_msgMgr.Stop();
					m_msgMgr = null;
				}

				//clean up connector
				if (m_ConnectResponse != null)
				{
					if (m_ConnectResponse.Connector != null)
					{
						try
						{
							m_ConnectResponse.Connector.Shutdown(SocketShutdown.Both);
						}
						catch (SocketException)
						{
							// A connection the peer reset cannot be shut down; it is closed all the same.
						}
						m_ConnectResponse.Connector.Close();
					}
					m_ConnectResponse = null;
				}

				m_EventLogger.LogInfo(ModuleLogID.Trace, "Cleanup completed.");

				//clean up log
				if (m_EventLogger.Listener is DefaultEventsListener)
				{
					IEventListener listener = m_EventLogger.Listener;
					m_EventLogger.Listener = null;
					listener.Dispose();
				}
			});
		}
		#endregion

		#region ServerInfo & AccountInfo
		public IServerInfo ServerInfo
		{
			get
			{
				IServerInfo result = null;
				ManualResetEvent completed = new ManualResetEvent(false);
				// The caller blocks until the queued delegate runs. The result is a clone, or null
				// before the first successful login.
				m_TaskQueue.Post(delegate 
				{ 
					try
					{
						if (m_ServerInfo != null)
						{
							result = (IServerInfo) m_ServerInfo.Clone();
						}
					}
					finally
					{
						completed.Set();
					}
				});
				completed.WaitOne();
				return result;
			}
		}

		public IAccountInfo AccountInfo
		{
			get
			{
				IAccountInfo result = null;
				ManualResetEvent completed = new ManualResetEvent(false);
				m_TaskQueue.Post(delegate 
				{ 
					try
					{
						// Returns a clone, so callers cannot change the session's account data.
						result = (IAccountInfo) m_AcctInfoInternal.Clone();
					}
					finally
					{
						completed.Set();
					}
				});
				completed.WaitOne();
				return result;
			}
		}

		#endregion

		#region IConnectionStat
		public IConnectionStat ConnectionStat
		{
			// Returns the live statistics object itself, not a snapshot.
			get { return m_CxnStat; }
		}
		#endregion

		#region story read

		/// <summary>
		/// Returns null when the session is not started or has not connected yet.
		/// </summary>
		public IStoryRead CreateStoryRead()
		{
			IStoryRead result = null;
			ManualResetEvent completed = new ManualResetEvent(false);
			m_TaskQueue.Post(delegate
			{
				try
				{
					if (!m_SessionStarted)
					{
						return;
					}

					if (m_msgMgr == null)
					{
						return;
					}

					// The reader shares the session's message manager and account object. It is
					// made only while started and after the first connect has created m_msgMgr.
					result = new StoryReadImp(m_AcctInfoInternal, m_EventLogger, m_msgMgr);
				}
				finally
				{
					completed.Set();
				}
			});
			completed.WaitOne();
			return result;
		}
		#endregion

		#region historical search

		public IHistoricalSearch CreateHistoricalSearch()
		{
			IHistoricalSearch result = null;
			ManualResetEvent completed = new ManualResetEvent(false);
			m_TaskQueue.Post(delegate
			{
				try
				{
					if (!m_SessionStarted)
					{
						return;
					}
					if (m_msgMgr == null)
					{
						return;
					}

					result = new HistoricalSearchImp(m_AcctInfoInternal, m_EventLogger, m_AcctInfoInternal.EntitledWiresInternal, m_msgMgr);
				}
				finally
				{
					completed.Set();
				}
			});
			completed.WaitOne();
			return result;
		}
		#endregion

		#region alerts

		public IAlertMgr GetAlertMgr()
		{
			IAlertMgr result = null;
			ManualResetEvent completed = new ManualResetEvent(false);
			m_TaskQueue.Post(delegate
			{
				try
				{
					// Called from the queue, so the single alert manager is created only once,
					// even when several callers ask at the same time.
					result = GetAlertMgr_Internal();
				}
				finally
				{
					completed.Set();
				}
			});
			completed.WaitOne();
			return result;
		}

		/// <summary>
		/// Must run on the task queue. It creates the alert manager lazily and keeps it until
		/// SessionCleanup shuts it down. It returns null if the session is stopped or no connect
		/// has succeeded yet.
		/// </summary>
		private IAlertMgr GetAlertMgr_Internal()
		{
			if (!m_SessionStarted)
			{
				return null;
			}
			if (m_msgMgr == null)
			{
				return null;
			}
			if (m_AlertMgr == null)
			{
				m_AlertMgr = new AlertMgrImp();
				m_AlertMgr.Startup(m_AcctInfoInternal, m_EventLogger, m_AcctInfoInternal.EntitledWiresInternal, m_msgMgr);
			}
			return m_AlertMgr;
		}

		#endregion

		#region resource retrieval
		public IResourceRetrieval CreateResourceRetrieval()
		{
			IResourceRetrieval result = null;
			ManualResetEvent completed = new ManualResetEvent(false);
			m_TaskQueue.Post(delegate
			{
				try
				{
					if (!m_SessionStarted)
					{
						return;
					}
					// Only m_SessionStarted is checked here, so m_msgMgr is passed as it stands.
					result = new ResourceRetrievalImp(m_AcctInfoInternal, m_EventLogger, m_msgMgr);
				}
				finally
				{
					completed.Set();
				}
			});
			completed.WaitOne();

			return result;
		}
		#endregion


		#region top stories
		public ITopStories CreateTopStories()
		{
			ITopStories result = null;
			ManualResetEvent completed = new ManualResetEvent(false);
			m_TaskQueue.Post(delegate
			{
				try
				{
					if (!m_SessionStarted)
					{
						return;
					}
					result = new TopStoriesImp(m_AcctInfoInternal, m_EventLogger, m_AcctInfoInternal.EntitledWiresInternal, m_msgMgr);
				}
				finally
				{
					completed.Set();
				}
			});
			completed.WaitOne();
			return result;
		}
		#endregion

		#region stateful

		public ICodeListLookup CreateCodeListLookup()
		{
			ICodeListLookup result = null;
			ManualResetEvent completed = new ManualResetEvent(false);
			m_TaskQueue.Post(delegate
			{
				try
				{
					if (!m_SessionStarted)
					{
						return;
					}
					// The lookup is given the session itself, not the message manager.
					result = new CodelistLookupImp(this, m_EventLogger);
				}
				finally
				{
					completed.Set();
				}
			});
			completed.WaitOne();
			return result;
		}
		#endregion

		#region search All

		public IMultiSymbolSearch CreateMultiSymbolSearch()
		{
			IMultiSymbolSearch result = null;
			ManualResetEvent completed = new ManualResetEvent(false);
			m_TaskQueue.Post(delegate
			{
				try
				{
					if (!m_SessionStarted)
					{
						return;
					}
					// Create the MultiSymbolSearchImp: 
					result = new MultiSymbolSearchImp(this, m_EventLogger);
				}
				finally
				{
					completed.Set();
				}
			});
			completed.WaitOne();
			return result;
		}
		#endregion

		#region tag
		public object Tag
		{
			get { return m_Tag; }
			set { m_Tag = value; }
		}
		#endregion

		#region CxnInfo
		public ConnectionInfo CxnInfo
		{
			// Returns a copy, so changes to the returned object do not affect the retry state. New
			// connection info has to come back through the status event's CxnInfo.
			get { return (ConnectionInfo) m_CxnInfo.Clone(); }
		}
		#endregion

		#region Connection status changed event
		/// <summary>
		/// A non-null err means the link is gone. The message manager is stopped, kept for the
		/// reconnect to restart, and the next retry delay is taken, while next stays -1 on success.
		/// On success with automatic alert retrieval, the status event waits until retrieval
		/// completes, and the early return keeps it from firing twice.
		/// </summary>
		private void OnConnectionChanged(Exception err, bool cancelRetry, EventHandler<ConnectionStatusChangedEventArgs> callback)
		{
			int next = -1;
			if (err != null)
			{
				next = m_RetryIntervals.NextInterval;
				if (m_msgMgr != null)
				{
					m_msgMgr.Stop();
				}
			}

			ConnectionStatusChangedEventArgs args = new ConnectionStatusChangedEventArgs(err, m_UserToken, m_CxnInfo, next, cancelRetry, m_ServerInfo, m_AcctInfoInternal);

			if (err == null)
			{
				if (m_AutoRetrieveAlertManagerState && m_AlertMgr == null)
				{
					IAlertMgr alertMgr = GetAlertMgr_Internal();
					if (alertMgr != null)
					{
						// The status event is sent from the retrieval's completion handler. Any
						// resubmit of alerts is skipped on this path.
						alertMgr.RetrieveAsync(null,
							delegate(object s, AlertMgrRetrievalCompletedEventArgs x)
							{
								CallConnectionStatusChanged(args, callback);
							});
						return;
					}
				}

				// Posted, not run inline, so the resubmits start after the current queued
				// delegate.
				Try2ResubmitAllAlerts();
			}

			CallConnectionStatusChanged(args, callback);
		}

		private void CallConnectionStatusChanged(ConnectionStatusChangedEventArgs e, EventHandler<ConnectionStatusChangedEventArgs> additionalCallback)
		{
			// The handler list is copied before the hand-off, so subscriptions made after this
			// point do not affect this notification.
			EventHandler<ConnectionStatusChangedEventArgs> copy = ConnectionStatusChanged;

			// The application's handler runs on a pool thread, away from the task queue.
			// Exceptions are logged and do not stop the follow-up callback. That callback is
			// posted back to the queue, so its retry decision uses whatever the handler set in the
			// shared args.
			MyThreadPool.Execute(delegate(object s)
			{
				// Call application
				if (copy != null)
				{
					try
					{
						copy(this, e);
					}
					catch(Exception ex)
					{
						m_EventLogger.LogError(ModuleLogID.Error, ex.Message);
					}
				}
				m_TaskQueue.Post(delegate(object x)
				{
					additionalCallback(this, e);
				});
			});
		}

		#endregion


		#region try2resubmit
		private void Try2ResubmitAllAlerts()
		{
			m_TaskQueue.Post(delegate
			{
				IAlertMgr alertMgr = GetAlertMgr_Internal();
				if (alertMgr != null && alertMgr.AutoResubmitOnReconnect)
				{
					foreach (IAlert a in alertMgr.GetAlertObjects())
					{
						try
						{
							// Back-fill is switched to the manager's resubmit setting only around
							// UpdateAsync, then restored. A failure on one alert is logged, and
							// the loop moves on to the rest.
							bool backFillOriginal = a.BackFillEnabled;
							a.BackFillEnabled = alertMgr.BackFillOnResubmit;
							a.UpdateAsync(null);
							a.BackFillEnabled = backFillOriginal;
						}
						catch(Exception e)
						{
							m_EventLogger.LogError(ModuleLogID.Error, e.Message);
						}
					}
				}
			});
		}
		#endregion


		#region ConnectionStatusChanged Event

		public event EventHandler<ConnectionStatusChangedEventArgs> ConnectionStatusChanged;
		#endregion

		#region network connector factory

		private static INetworkConnector MakeNetworkConnector(ConnectionInfo cxnInfo, IEventLogger logger)
		{
			if (cxnInfo.CxnMethod == ConnectionMethod.HttpProxy)
			{
				return new HttpProxyConnector(cxnInfo, logger);
			}

			if (cxnInfo.CxnMethod == ConnectionMethod.Direct)
			{
				// The port string is parsed here, so a non-numeric ServerPort throws a
				// FormatException inside InternalConnect. A connection method other than the two
				// handled throws NotImplementedException.
				return new DirectConnector(cxnInfo.ServerName, int.Parse(cxnInfo.ServerPort), logger);
			}

			throw new NotImplementedException(cxnInfo.CxnMethod.ToString());
		}
		#endregion


		#region ID
		public int ID
		{
			get { return m_SessionID; }
		}
		#endregion
	}

	/// <summary>
	/// The request sent by SessionCleanup to end the server-side session: the one-letter command
	/// "K" as UTF-8, flagged special and sent with header command 0.
	/// </summary>
	class SessionShutdownMessage : IOutboundMessage
	{
		private string m_Command;
		private IAccountNumber m_AccountNumb;

		public SessionShutdownMessage(IAccountNumber acctNumber)
		{
			m_AccountNumb = acctNumber;
			m_Command = "K";
		}

		public int AccountNumb
		{
			// Read from the shared account object each time it is called, so it reflects the
			// account number as it is at send time.
			get { return m_AccountNumb.AccountNumber; }
		}

		public QuipHeader.QuipPort Port
		{
			get { return QuipHeader.QuipPort.NEWS_SERV_UDP_PORT; }
		}

		public byte	HeaderCommand
		{
			get { return 0; }
		}

		public bool	SpecialFlag
		{
			get { return true; }
		}

		public byte[] Payload
		{
			get { return System.Text.Encoding.UTF8.GetBytes(m_Command); }
		}
		public int ChannelID
		{
			// The assigned channel is discarded, since this message keeps no channel.
			set { }
		}

	}

	class SessionID
	{
		static int m_CurrentID;

		internal static int NewID
		{
			get
			{
				// Interlocked.Increment makes IDs unique across threads in the process. The first
				// session gets 1.
				return Interlocked.Increment(ref m_CurrentID);
			}
		}
	}
}
