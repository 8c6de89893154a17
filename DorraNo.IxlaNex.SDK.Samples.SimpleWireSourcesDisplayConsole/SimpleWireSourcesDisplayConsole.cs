using System;
using System.Collections.Generic;
using System.Threading;
using DorraNo.IxlaNex.API.News;
using DorraNo.IxlaNex.SDK.Samples.Shared;

namespace DorraNo.IxlaNex.SDK.Samples.SimpleWireSourcesDisplayConsole
{
    /// <summary>
    /// Connects once, prints the entitled wires on success or the error on failure, then shuts the
    /// session down.
    /// </summary>
    class SimpleWireSourcesDisplayConsole
    {
        LoginInfo m_LoginInfo;

        private IxlaNexSession m_IxlaNex;

        /// <summary>
        /// Starts unset so Start blocks; the status handler sets it after either outcome.
        /// </summary>
        private ManualResetEvent m_Done = new ManualResetEvent(false);

        public void Start()
        {
            m_LoginInfo = new LoginInfo();
            m_LoginInfo.Retrieve();

            ConnectionInfo initInfo = new ConnectionInfo(m_LoginInfo.ServerHost, m_LoginInfo.ServerPort,
                m_LoginInfo.UserName, m_LoginInfo.Password, "",
                Product.Name, Product.Version,
                m_LoginInfo.ProxyServerName, m_LoginInfo.ProxyServerPort, m_LoginInfo.ProxyUserName, m_LoginInfo.ProxyPassword,
                m_LoginInfo.DirectConnection ? ConnectionMethod.Direct : ConnectionMethod.HttpProxy, "");

            // Create object to encapsulate communication with IxlaNex server.
            m_IxlaNex = new IxlaNexSession(initInfo, (IEventListener)null);

            // Set up event log to show warning and errors. (Event logging is off by default, except for fatal errors.)
            m_IxlaNex.EventLoggerConfig.LogLvl = LogLevel.Warning;

            // Must be attached before Start, or the first status change could be raised with no
            // handler and the wait would never end.
            m_IxlaNex.ConnectionStatusChanged += new EventHandler<ConnectionStatusChangedEventArgs>(OnConnectionStatusChanged);

            // Start the communication thread.
            m_IxlaNex.Start(null);

            // Wait until the connection succeeds or fails.
            m_Done.WaitOne();

            // Terminate connection to the server.
            m_IxlaNex.ConnectionStatusChanged -= new EventHandler<ConnectionStatusChangedEventArgs>(OnConnectionStatusChanged);
            // Stop follows unsubscribing, so no further status change can reach the handler during
            // shutdown.
            m_IxlaNex.Stop();
            Console.WriteLine("\n\nPress any key to end.");
            Console.ReadKey();
        }

        void OnConnectionStatusChanged(object sender, ConnectionStatusChangedEventArgs e)
        {
            // A null Error means connected, so AccountInfo is expected to be available here.
            if (e.Error == null)
            {
                // If connection succeeds, display wire sources.
                DisplayWireSources(m_IxlaNex.AccountInfo.EntitledWires);
            }
            else
            {
                // If connection fails, cancel any ongoing connection retry attempts.
                e.CancelRetry = true;
                // The retry is cancelled first so the session does not keep reconnecting after the
                // program decides to quit.
                Console.WriteLine(e.Error.Message);
            }

            // Let Start go on to shut down.
            m_Done.Set();
        }

        /// <summary>
        /// Display the wire sources
        /// </summary>
        void DisplayWireSources(List<IWireInfo> wireSources)
        {
            Console.WriteLine("Your entitled wires - Description - wire codes.\n");
            // Top-level numbering runs across the whole list; child numbering restarts at 1 under
            // each parent.
            int wireNumber = 1;
            int childNumber = 1;
            foreach (IWireInfo wire in wireSources)
            {
                Console.WriteLine(string.Format("{0}) {1} - {2} - {3} - {4}",
                    wireNumber++, wire.Description, wire.ProviderName, wire.ServiceName, wire.Code));
                // If has children, then show children.
                if (wire.HasChildren == true)
                {
                    childNumber = 1;
                    foreach (IWireInfo child in wire.Children)
                    {
                        Console.WriteLine(string.Format("\t{0}) {1} - {2} - {3} - {4}",
                            childNumber++, child.Description, child.ProviderName, child.ServiceName, child.Code));
                    }
                }
            }
        }

    }
}
