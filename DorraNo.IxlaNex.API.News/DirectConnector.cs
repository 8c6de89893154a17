using System;
using System.IO;
using System.Net;
using System.Net.Sockets;

namespace DorraNo.IxlaNex.API.News
{
	/// <summary>
	/// Defines a network provider that is wired up as SOCKET.
	/// </summary>
	internal class DirectConnector : INetworkConnector
	{
		#region Members
		/// <summary>
		/// All state changes run as posted tasks on this queue, so one task at a time touches the
		/// socket and token.
		/// </summary>
		private TaskQueue m_TaskQueue = new TaskQueue();
		private IEventLogger m_Logger = null;
		private Socket m_Socket = null;
		private string m_Server = null;
		private int m_Port = 80;
		private object m_UserToken = null;
		#endregion

		#region Interfaces
		internal DirectConnector(string server, int port, IEventLogger logger)
		{
			m_Server = server;
			m_Port = port;
			m_Logger = logger;
		}

		/// <summary>
		/// Connect asynchronously
		/// </summary>
		public void ConnectAsync(object userToken)
		{
			m_TaskQueue.Post((s) =>
			{
				// Clearing the socket first makes callbacks from an earlier attempt fail the
				// ownership check below.
				m_Socket = null;
				m_UserToken = userToken;

				try
				{
					m_Logger.LogInfo(ModuleLogID.NetworkConnector, string.Format("Connecting to [{0}:{1}].", m_Server, m_Port));

					// Direct connection
					m_Socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
					m_Socket.BeginConnect(m_Server, m_Port, OnConnectCompleted, new AsyncContext(this, m_Socket));
				}
				catch (Exception)
				{
					string info = string.Format("Failed to connect to [{0}:{1}].", m_Server, m_Port);

					m_Logger.LogError(ModuleLogID.Error, info);
					m_Logger.LogInfo(ModuleLogID.NetworkConnector, info);

					OnCompleted(new NetworkConnectorCompletionEventArgs(NetworkConnectionStatus.Error, info, null, userToken));
				}
			});
		}


		/// <summary>
		/// Cancel asynchronous connection
		/// </summary>
		public void Cancel()
		{
			m_TaskQueue.Post((s) =>
			{
				if (m_Socket != null)
				{
					m_Logger.LogInfo(ModuleLogID.NetworkConnector, "Cancelled.");

					// Not sure whether existing asynchronous connection can be cancelled.
					// So we close the socket so that asynchronous operation will fallout 
					// upon exception.
					m_Socket.Close();
					// Nulling the socket makes the pending connect callback ignore its result, so
					// a cancelled attempt reports only Canceled.
					m_Socket = null;

					OnCompleted(new NetworkConnectorCompletionEventArgs(NetworkConnectionStatus.Canceled, "Canceled.", null, m_UserToken));
				}
			});
		}


		private void OnCompleted(NetworkConnectorCompletionEventArgs e)
		{
			// The connection object makes this decision whether it is still operational and 
			// will release it accordingly. It is made now, on the task that completes, so a
			// ConnectAsync posted meanwhile keeps its new socket.
			if (e.Status != NetworkConnectionStatus.Connected)
			{
				m_Socket = null;
			}

			m_TaskQueue.Post((s) =>
			{
				if (Completed != null)
				{
					Completed(this, e);
				}
			});
		}


		public event EventHandler<NetworkConnectorCompletionEventArgs> Completed;
		#endregion

		#region Implementation
		void OnConnectCompleted(IAsyncResult ar)
		{
			m_TaskQueue.Post((s) =>
			{
				// See if this response is applicable.
				AsyncContext context = (AsyncContext)ar.AsyncState;
				// Results from a replaced or cancelled attempt are dropped without raising any
				// event.
				if (context.OperatingSocket != m_Socket)
				{
					// CurrentSocket is not applicable to this response, it indicates that
					// some other operation was underway after this operation.
					return;
				}

				try
				{
					m_Socket.EndConnect(ar);
				}
				catch (Exception error)
				{
					string info = null;

					if (error is SocketException)
					{
						info = string.Format("Failed to connect to [{0}:{1}] - {2}.", m_Server, m_Port, ((SocketException)error).SocketErrorCode);
					}
					else
					{
						info = string.Format("Failed to connect to [{0}:{1}].", m_Server, m_Port);
					}

					m_Logger.LogError(ModuleLogID.Error, info);
					m_Logger.LogInfo(ModuleLogID.NetworkConnector, info); 

					m_Socket.Close();
					m_Socket = null;

					OnCompleted(new NetworkConnectorCompletionEventArgs(NetworkConnectionStatus.Error, info, null, m_UserToken));

					return;
				}

				// Runs outside the try, so a failure reading the local endpoint escapes this task
				// instead of raising an Error event.
				IPEndPoint localEndPoint = (IPEndPoint)m_Socket.LocalEndPoint;
				m_Logger.LogInfo(ModuleLogID.NetworkConnector, string.Format("Connected to [{0}:{1}] from local [{2}:{3}].", m_Server, m_Port, localEndPoint.Address, localEndPoint.Port));

				OnCompleted(new NetworkConnectorCompletionEventArgs(NetworkConnectionStatus.Connected, "Connected.", m_Socket, m_UserToken));
			});
		}
		#endregion
	}
}
