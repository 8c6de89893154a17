using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;

namespace DorraNo.IxlaNex.API.News
{
	/// <summary>
	/// Defines a network provider that reaches the server through an HTTP proxy tunnel (CONNECT).
	/// </summary>
	internal class HttpProxyConnector : INetworkConnector
	{
		#region Members
		/// <summary>
		/// All state changes run as posted tasks on this queue, so m_Socket and m_UserToken are
		/// touched one task at a time rather than under locks.
		/// </summary>
		private TaskQueue m_TaskQueue = new TaskQueue();
		private ConnectionInfo m_CxnInfo = null;
		private IEventLogger m_Logger = null;
		private Socket m_Socket = null;
		private object m_UserToken = null;
		#endregion

		#region Interfaces
		internal HttpProxyConnector(ConnectionInfo cxnInfo, IEventLogger logger)
		{
			m_CxnInfo = cxnInfo;
			m_Logger = logger;
		}

		/// <summary>
		/// Connect asynchronously
		/// </summary>
		public void ConnectAsync(object userToken)
		{
			m_TaskQueue.Post((s) =>
			{
				// Clearing the socket first makes any callback still pending from an earlier
				// attempt fail the ownership check and be ignored.
				m_Socket = null;
				m_UserToken = userToken;

				try
				{
					m_Logger.LogInfo(ModuleLogID.NetworkConnector, string.Concat("Connecting to:", m_CxnInfo.ProxyServerName));
					// Proxy connection address
					m_Socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
					// int.Parse throws on a non-numeric proxy port; that lands in the catch below
					// and is reported as an Error completion.
					m_Socket.BeginConnect(m_CxnInfo.ProxyServerName, int.Parse(m_CxnInfo.ProxyServerPort), OnConnectCompleted, new AsyncContext(this, m_Socket));
				}
				catch (Exception)
				{
					string info = string.Format("Failed to connect to: [{0}].", m_CxnInfo.ProxyServerName);
					m_Logger.LogInfo(ModuleLogID.NetworkConnector, info);
					m_Logger.LogError(ModuleLogID.Error, info);

					OnCompleted(new NetworkConnectorCompletionEventArgs(NetworkConnectionStatus.Error, info, null, m_UserToken));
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
				// With no socket there is nothing in flight, so no Canceled event is raised.
				if (m_Socket != null)
				{
					m_Logger.LogInfo(ModuleLogID.NetworkConnector, "Cancelled.");

					// Not sure whether existing asynchronous connection can be cancelled.
					// So we close the socket so that asynchronous operation will fallout 
					// upon exception.
					m_Socket.Close();
					// Nulling the socket makes the pending connect callback fail its ownership
					// check, so a cancelled attempt reports only Canceled.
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

			// Completion is posted rather than raised inline, so handlers run after the current
			// task finishes and in queue order.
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
		/// <summary>
		/// Builds the CONNECT request; includeCredentials false masks the login as "****" so the
		/// request can be logged without exposing it.
		/// </summary>
		byte[] HTTPProxyRequestMessage(bool includeCredentials)
		{
			StringBuilder msg = new StringBuilder(256);

			// spec: https://tools.ietf.org/html/rfc7231#section-4.3.6

			msg.Append("CONNECT ");
			msg.Append(m_CxnInfo.ServerName + ":" + m_CxnInfo.ServerPort);
			msg.Append(" HTTP/1.0\r\n");
			msg.Append("Accept: */*\r\n");
			msg.Append("Accept-Language: en-us\r\n");
			msg.Append(string.Format("User-Agent: {0}\r\n", APIInfo.Name));
			msg.Append("Host: ");
			msg.Append(m_CxnInfo.ServerName);
			msg.Append("\r\n");
			msg.Append("Pragma: No-Cache\r\n");
			msg.Append("Proxy-Connection: Keep-Alive\r\n");

			string userpass;

			if (UserPassBase64(out userpass))
			{
				msg.Append("Proxy-Authorization: Basic ");
				// Credentials are base64 only, not encrypted, which is why the logged copy masks
				// them.
				msg.Append(includeCredentials ? userpass : "****");
				msg.Append("\r\n");
			}

			msg.Append("\r\n");

			return Encoding.ASCII.GetBytes(msg.ToString());
		}

		bool UserPassBase64(out string userpass)
		{
			userpass = string.Empty;

			// A login is sent when either name or password is set; a missing part is concatenated
			// as empty, so "user:" or ":pass" is sent.
			if (string.IsNullOrEmpty(m_CxnInfo.ProxyUserName) && string.IsNullOrEmpty(m_CxnInfo.ProxyPassword))
			{
				return false;
			}

			// ASCII encoding replaces non-ASCII characters in the name or password with '?'.
			userpass = Convert.ToBase64String(Encoding.ASCII.GetBytes(m_CxnInfo.ProxyUserName + ":" + m_CxnInfo.ProxyPassword));
			return true;
		}

		void SendProxyMessageAndWaitForResponse()
		{
			m_TaskQueue.Post((s) =>
			{
				try
				{
					byte[] data = HTTPProxyRequestMessage(true);

					m_Logger.LogInfo(ModuleLogID.NetworkConnector, "Sending proxy connect message: " + Encoding.UTF8.GetString(HTTPProxyRequestMessage(false)));

					// Send is blocking and runs on the queue, so other posted tasks such as Cancel
					// wait until it returns.
					m_Socket.Send(data);

					m_Logger.LogInfo(ModuleLogID.NetworkConnector, "Proxy connect message is sent.");
				}
				catch (Exception)
				{
					string info = string.Format("Failed to send proxy message to [{0}:{1}].", m_CxnInfo.ServerName, m_CxnInfo.ServerPort);

					m_Logger.LogError(ModuleLogID.Error, info);
					m_Logger.LogInfo(ModuleLogID.NetworkConnector, info);

					if (m_Socket != null)
					{
						m_Socket.Close();
					}
					m_Socket = null;

					OnCompleted(new NetworkConnectorCompletionEventArgs(NetworkConnectionStatus.Error, info, null, m_UserToken));

					return;
				}

				// Wait for proxy response
				WaitForAndProcessProxyResponse();
			});
		}

		private void WaitForAndProcessProxyResponse()
		{
			IPEndPoint remoteEndPoint = null;

			try
			{
				remoteEndPoint = m_Socket.RemoteEndPoint as IPEndPoint;

				// false leaves the socket open when the stream goes away; the socket is still
				// passed on to the caller on success.
				NetworkStream stream = new NetworkStream(m_Socket, false);
				// The read blocks until the proxy answers, the connection fails or the session's
				// connect time (30 s) passes; an empty or null line means the proxy closed or sent
				// nothing.
				m_Socket.ReceiveTimeout = 30000;
				string line = ReadProxyLine(stream);		// first line from proxy response

				m_Logger.LogInfo(ModuleLogID.NetworkConnector, "Proxy response:" + line);

				if (string.IsNullOrEmpty(line))
				{
					string info = "Proxy tunnelling responded with no answer.";

					m_Logger.LogError(ModuleLogID.Error, info); 
					m_Logger.LogInfo(ModuleLogID.NetworkConnector, info); 

					m_Socket.Close();
					m_Socket = null;

					OnCompleted(new NetworkConnectorCompletionEventArgs(NetworkConnectionStatus.Error, "Proxy tunnelling responded with no answer.", null, m_UserToken));

					return;
				}

				// A plain substring test: any "407" in the status line, including in the reason
				// text, is treated as an authentication demand.
				if (line.Contains("407"))
				{
					string info = "Proxy tunnelling requires authentication:" + line;

					m_Logger.LogError(ModuleLogID.Error, info);
					m_Logger.LogInfo(ModuleLogID.NetworkConnector, info); 

					m_Socket.Close();
					m_Socket = null;

					OnCompleted(new NetworkConnectorCompletionEventArgs(NetworkConnectionStatus.Error, "Proxy tunnelling requires authentication.", null, m_UserToken));

					return;
				}

				// Any line not containing "200" counts as failure, e.g. "HTTP/1.0 403 Forbidden".
				if (!line.Contains("200"))
				{
					string info = string.Format("Failed to connect to [{0}:{1}] - {2}", m_CxnInfo.ServerName, m_CxnInfo.ServerPort, line);

					m_Logger.LogError(ModuleLogID.Error, info);
					m_Logger.LogInfo(ModuleLogID.NetworkConnector, info);

					m_Socket.Close();
					m_Socket = null;

					OnCompleted(new NetworkConnectorCompletionEventArgs(NetworkConnectionStatus.Error, info, null, m_UserToken));

					return;
				}

				// Ignore the remaining response headers up to the empty line that ends them.
				do
				{
					// A null line ends the loop too, so a proxy that closes mid-headers still
					// yields a Connected event here.
					line = ReadProxyLine(stream);
				} while (!string.IsNullOrEmpty(line));

				m_Logger.LogInfo(ModuleLogID.NetworkConnector, string.Format("Conencted to [{0}:{1}] through [{2}:{3}].", m_CxnInfo.ServerName, m_CxnInfo.ServerPort, remoteEndPoint.Address, remoteEndPoint.Port));

				OnCompleted(new NetworkConnectorCompletionEventArgs(NetworkConnectionStatus.Connected, "Connected.", m_Socket, m_UserToken));
			}
			catch (Exception)
			{
				m_Socket.Close();
				m_Socket = null;

				OnCompleted(new NetworkConnectorCompletionEventArgs(NetworkConnectionStatus.Error, string.Format("Failed to connect to [{0}:{1}] through [{2}:{3}].", m_CxnInfo.ServerName, m_CxnInfo.ServerPort, m_CxnInfo.ProxyServerName, m_CxnInfo.ProxyServerPort), null, m_UserToken));
			}
		}


		/// <summary>
		/// One line of the proxy's reply without its CR LF, or null at the end of the stream. It is
		/// read a byte at a time, so whatever the server sends right after the reply stays in the
		/// socket for the caller.
		/// </summary>
		private static string ReadProxyLine(Stream stream)
		{
			StringBuilder line = new StringBuilder();
			int b;
			while ((b = stream.ReadByte()) != -1 && b != '\n')
			{
				if (b != '\r')
				{
					line.Append((char)b);
				}
			}
			return (b == -1 && line.Length == 0) ? null : line.ToString();
		}

		void OnConnectCompleted(IAsyncResult ar)
		{
			m_TaskQueue.Post((s) =>
			{
				IPEndPoint remoteEndPoint = null;

				try
				{
					// See if this response is applicable.
					AsyncContext context = (AsyncContext)ar.AsyncState;
					// Only the socket from the latest ConnectAsync or one not yet cancelled is
					// acted on; stale results are dropped silently.
					if (context.OperatingSocket != m_Socket)
					{
						// CurrentSocket is not applicable to this response, it indicates that
						// some other operation was underway after this operation.
						return;
					}

					// If connected to the proxy, do tunnelling.
					m_Socket.EndConnect(ar);

					// remoteEndPoint stays null if EndConnect throws, so the error text falls back
					// to the configured proxy name and port.
					remoteEndPoint = m_Socket.RemoteEndPoint as IPEndPoint;
					
					m_Logger.LogInfo(ModuleLogID.NetworkConnector, string.Format("Conencted to [{0}:{1}] through [{2}:{3}].", m_CxnInfo.ServerName, m_CxnInfo.ServerPort, remoteEndPoint.Address, remoteEndPoint.Port));

					// Send Proxy message
					SendProxyMessageAndWaitForResponse();
				}
				catch (Exception ex)
				{
					string info = null;

					if (ex is SocketException)
					{
						if (remoteEndPoint != null)
						{
							info = string.Format("Failed to connect to [{0}:{1}] through [{2}:{3}] - {4}.", m_CxnInfo.ServerName, m_CxnInfo.ServerPort, remoteEndPoint.Address, remoteEndPoint.Port, ((SocketException)ex).SocketErrorCode);
						}
						else
						{
							info = string.Format("Failed to connect to [{0}:{1}] through [{2}:{3}] - {4}.", m_CxnInfo.ServerName, m_CxnInfo.ServerPort, m_CxnInfo.ProxyServerName, m_CxnInfo.ProxyServerPort, ((SocketException)ex).SocketErrorCode);
						}
					}
					else
					{
						if (remoteEndPoint != null)
						{
							info = string.Format("Failed to connect to [{0}:{1}] through [{2}:{3}].", m_CxnInfo.ServerName, m_CxnInfo.ServerPort, remoteEndPoint.Address, remoteEndPoint.Port);
						}
						else
						{
							info = string.Format("Failed to connect to [{0}:{1}] through [{2}:{3}].", m_CxnInfo.ServerName, m_CxnInfo.ServerPort, m_CxnInfo.ProxyServerName, m_CxnInfo.ProxyServerPort);
						}
					}

					m_Logger.LogError(ModuleLogID.Error, info);
					m_Logger.LogInfo(ModuleLogID.NetworkConnector, info); 

					m_Socket.Close();
					m_Socket = null;

					OnCompleted(new NetworkConnectorCompletionEventArgs(NetworkConnectionStatus.Error, info, null, m_UserToken));
				}
			});
		}
		#endregion
	}
}
