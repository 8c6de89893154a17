/*
 * Runs one historical news search from start to end. It reads the login settings and opens an
 * IxlaNex session. When the connection reports no error, it builds a search from the filter file
 * and keeps fetching pages while each one succeeds and another page is available. The headlines
 * from each completed page go through the DataSink event to whichever writers started. Start
 * blocks on m_Ready, which is set after the last page, on a search error, or on a connection
 * error. Start then removes its handlers, shuts down both writers and stops the session.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Reflection;

using DorraNo.IxlaNex.API.News;
using DorraNo.IxlaNex.SDK.Samples.Shared;

namespace DorraNo.IxlaNex.SDK.Samples.SimpleSearchConsole
{
    class SearchConsole
    {
        LoginInfo m_LoginInfo;
        IxlaNexSession m_IxlaNex;

        /// <summary>
        /// Starts unsignaled and is the only thing that keeps Start from tearing the session down
        /// before the search has finished.
        /// </summary>
        ManualResetEvent m_Ready = new ManualResetEvent(false);
        ConsoleWriter m_Consolewriter = new ConsoleWriter();
        FileWriter m_Filewriter = new FileWriter();

        IHistoricalSearch m_Search;
        event EventHandler<HeadlineEventArgs> DataSink;

        public void Start()
        {
            m_LoginInfo = new LoginInfo();
            m_LoginInfo.Retrieve();

            ConnectionInfo connectionInfo = new ConnectionInfo(
                m_LoginInfo.ServerHost,
                m_LoginInfo.ServerPort,
                m_LoginInfo.UserName,
                m_LoginInfo.Password,
                "",
                Product.Name,
                Product.Version,
                m_LoginInfo.ProxyServerName,
                m_LoginInfo.ProxyServerPort,
                m_LoginInfo.ProxyUserName,
                m_LoginInfo.ProxyPassword,
                m_LoginInfo.DirectConnection ? ConnectionMethod.Direct : ConnectionMethod.HttpProxy,
                "");

            m_IxlaNex = new IxlaNexSession(connectionInfo, (IEventListener)null);
            m_IxlaNex.EventLoggerConfig.LogLvl = LogLevel.Warning;

            m_IxlaNex.ConnectionStatusChanged += new EventHandler<ConnectionStatusChangedEventArgs>(OnConnectionStatusChanged);

            // A writer whose Start returns false is never subscribed, so it gets no headlines.
            if (m_Consolewriter.Start())
                DataSink += new EventHandler<HeadlineEventArgs>(m_Consolewriter.HandleHeadlines);

            if (m_Filewriter.Start())
                DataSink += new EventHandler<HeadlineEventArgs>(m_Filewriter.HandleHeadlines);

            m_IxlaNex.Start(null);

            m_Ready.WaitOne();

            // Removing a freshly made delegate works because delegate removal matches by target
            // and method, and removing one that was never added does nothing.
            DataSink -= new EventHandler<HeadlineEventArgs>(m_Consolewriter.HandleHeadlines);
            DataSink -= new EventHandler<HeadlineEventArgs>(m_Filewriter.HandleHeadlines);

            m_Consolewriter.ShutDown();
            m_Filewriter.ShutDown();

            m_IxlaNex.ConnectionStatusChanged -= new EventHandler<ConnectionStatusChangedEventArgs>(OnConnectionStatusChanged);

            m_IxlaNex.Stop();

            Console.WriteLine("\nPress any key to end.");
            Console.ReadKey();
        }

        void OnConnectionStatusChanged(object sender, ConnectionStatusChangedEventArgs e)
        {
            if (e.Error == null)
            {
                // The Completed handler is attached and the filters are loaded before StartAsync,
                // so the first page's completion is handled with the intended settings.
                m_Search = m_IxlaNex.CreateHistoricalSearch();
                m_Search.Completed += new EventHandler<HistoricalSearchCompletedEventArgs>(OnSearchCompleted);
                m_Search.Name = "SimpleSearchConsole";

                LoadSearchFilters();
                m_Search.StartAsync(null);
            }
            else
            {
                // On a connection error, CancelRetry is set and m_Ready is released, so Start
                // moves on to shutdown without running any search.
                e.CancelRetry = true;
                m_Ready.Set();
                System.Console.WriteLine(e.Error.Message);
            }

        }

        void OnSearchCompleted(object sender, HistoricalSearchCompletedEventArgs e)
        {
            // DataSink is null when neither writer started. Every page, including one that ends in
            // error, is passed on before the paging decision.
            if (DataSink != null)
                DataSink(this, new HeadlineEventArgs(e));

            if (e.Error == null && m_Search.IsNextPageAvailable)
                m_Search.StartNextPageAsync(null);
            else
                m_Ready.Set();
        }

        void LoadSearchFilters()
        {
            FilterInfo filterInfo = new FilterInfo();
            filterInfo.Retrieve();

            m_Search.FilterString = filterInfo.FilterString;
            // The page size is fixed at 64 here; filterInfo.HeadlineLimit is not used.
            m_Search.HeadlineLimit = 64;

            // Only the first flag that is true applies, and the checks run in this order.
            // FilterInfo defaults IsSince to true with Since set 15 minutes back, so a Before line
            // in the file wins over that default.
            if (filterInfo.IsBefore)
            {
                m_Search.Before = filterInfo.Before;
            }
            else if (filterInfo.IsSince)
            {
                m_Search.Since = filterInfo.Since;
            }
            else if (filterInfo.IsInRange)
            {
                m_Search.Range(filterInfo.Since, filterInfo.Before);
            }
            else
            {
                m_Search.ResetToAllHistory();
            }
        }
    }

    class Product
    {
        /// <summary>
        /// Gets the version of this assembly.
        /// </summary>
        public static string Version
        {
            get
            {
                string version = string.Empty;

                string assemblyName = System.Reflection.Assembly.GetExecutingAssembly().FullName;
                string[] values = assemblyName.Split(new char[] { ',' });
                string versionprefix = "Version=";
                foreach (string value in values)
                {
                    string val = value.Trim();
                    if (val.StartsWith(versionprefix))
                    {
                        version = val.Remove(0, versionprefix.Length);
                        break;
                    }
                }

                return version;
            }
        }

        /// <summary>
        /// Gets the name of this application.
        /// </summary>
        public static string Name
        {
            get
            {
                string assemblyName = System.Reflection.Assembly.GetExecutingAssembly().FullName;
                string[] parts = assemblyName.Split(new char[] { ',' });
                // The first comma-separated part of FullName is the simple assembly name.
                return parts[0];
            }
        }
    }

}
