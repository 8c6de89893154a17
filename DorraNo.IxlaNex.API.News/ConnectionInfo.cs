using System;

namespace DorraNo.IxlaNex.API.News
{
    /// <summary>
    /// Where and how a session connects and logs in. The fifth and last arguments are accepted as
    /// the samples pass them and are not used.
    /// </summary>
    public class ConnectionInfo : ICloneable
    {
        public ConnectionInfo(string serverName, string serverPort, string userName, string password,
            string reserved, string appName, string appVersion, string proxyServerName, string proxyServerPort,
            string proxyUserName, string proxyPassword, ConnectionMethod cxnMethod, string reserved2)
        {
            ServerName = serverName;
            ServerPort = serverPort;
            UserName = userName;
            Password = password;
            AppName = appName;
            AppVersion = appVersion;
            ProxyServerName = proxyServerName;
            ProxyServerPort = proxyServerPort;
            ProxyUserName = proxyUserName;
            ProxyPassword = proxyPassword;
            CxnMethod = cxnMethod;
        }

        public string ServerName { get; set; }
        public string ServerPort { get; set; }
        public string UserName { get; set; }
        public string Password { get; set; }
        public string AppName { get; set; }
        public string AppVersion { get; set; }
        public string ProxyServerName { get; set; }
        public string ProxyServerPort { get; set; }
        public string ProxyUserName { get; set; }
        public string ProxyPassword { get; set; }
        public ConnectionMethod CxnMethod { get; set; }

        public object Clone()
        {
            return MemberwiseClone();
        }
    }

    public class ConnectionStatusChangedEventArgs : EventArgs
    {
        internal ConnectionStatusChangedEventArgs(Exception error, object userToken, ConnectionInfo cxnInfo,
            int nextRetry, bool cancelRetry, IServerInfo serverInfo, IAccountInfoInternal acctInfo)
        {
            Error = error;
            UserToken = userToken;
            CxnInfo = cxnInfo;
            NextRetry = nextRetry;
            CancelRetry = cancelRetry;
            ServerInfo = serverInfo;
            AccountInfo = acctInfo;
        }

        /// <summary>
        /// Null when the session is connected and logged in.
        /// </summary>
        public Exception Error { get; private set; }

        public object UserToken { get; private set; }

        /// <summary>
        /// The connection settings for the next attempt; a handler may replace them.
        /// </summary>
        public ConnectionInfo CxnInfo { get; set; }

        /// <summary>
        /// Milliseconds until the next attempt, -1 when connected.
        /// </summary>
        public int NextRetry { get; set; }

        /// <summary>
        /// Set by a handler to end the session instead of retrying.
        /// </summary>
        public bool CancelRetry { get; set; }

        public IServerInfo ServerInfo { get; private set; }

        public IAccountInfo AccountInfo { get; private set; }
    }

    internal enum NetworkConnectionStatus
    {
        Connected,
        Error,
        Canceled
    }

    internal interface INetworkConnector
    {
        void ConnectAsync(object userToken);
        void Cancel();
        event EventHandler<NetworkConnectorCompletionEventArgs> Completed;
    }

    internal class NetworkConnectorCompletionEventArgs : EventArgs
    {
        public NetworkConnectorCompletionEventArgs(NetworkConnectionStatus status, string message,
            System.Net.Sockets.Socket connector, object userToken)
        {
            Status = status;
            Message = message;
            Connector = connector;
            UserToken = userToken;
        }

        public NetworkConnectionStatus Status { get; private set; }
        public string Message { get; private set; }
        public System.Net.Sockets.Socket Connector { get; private set; }
        public object UserToken { get; private set; }
    }

    /// <summary>
    /// Waits between connection attempts: 1, 2, 5, 10 and 30 seconds, then a minute each time.
    /// </summary>
    internal class RetryIntervals
    {
        private static readonly int[] Intervals = { 1000, 2000, 5000, 10000, 30000, 60000 };
        private int m_Next;

        public int NextInterval
        {
            get
            {
                int interval = Intervals[Math.Min(m_Next, Intervals.Length - 1)];
                m_Next++;
                return interval;
            }
        }
    }
}
