/*
 * Connects to an IxlaNex session, then finds or creates one alert, applies a filter loaded from
 * file and streams its results to a console writer. Each step starts the next from an event
 * handler: a successful connection fetches the alert manager, and its completion sets up the alert
 * and starts streaming. Meanwhile Start polls the keyboard. It stops when Escape is pressed or
 * when m_AlertsCompleted is set by an error handler, and then unhooks and stops everything.
 */
using System;
using System.Collections.Generic;
using System.Reflection;

using DorraNo.IxlaNex.API.News;
using DorraNo.IxlaNex.SDK.Samples.Shared;

namespace DorraNo.IxlaNex.SDK.Samples.SimpleAlertConsole
{
  class Program
  {
    static void Main(string[] args)
    {
      AlertConsole alertconsole = new AlertConsole();
      alertconsole.Start();
    }
  }

  class AlertConsole
  {
    #region Variables

    private LoginInfo m_LoginInfo;
    private IxlaNexSession m_IxlaNex;

    private ConsoleWriter m_Consolewriter = new ConsoleWriter();

    private IAlert m_Alert;
    private IAlertMgr m_AlertMgr;
    /// <summary>
    /// Written by the event handlers on failure and read by the polling loop in Start. It is the
    /// only way a failure ends the wait.
    /// </summary>
    private bool m_AlertsCompleted = false;

    #endregion

    #region Methods

    public void Start()
    {
      // Initialize
      m_LoginInfo = new LoginInfo();
      m_LoginInfo.Retrieve();

      ConnectionInfo connectinfo = new ConnectionInfo(m_LoginInfo.ServerHost,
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
                                                      m_LoginInfo.DirectConnection ? ConnectionMethod.Direct : ConnectionMethod.HttpProxy, "");

      // No listener object is passed. Connection progress reaches this class through the
      // ConnectionStatusChanged event subscribed just below.
      m_IxlaNex = new IxlaNexSession(connectinfo, (IEventListener)null);
      m_IxlaNex.EventLoggerConfig.LogLvl = LogLevel.Info;  // 0=None, 1=Critical, 2=Error, 4=Warning, 8=Info, 255=All
      m_IxlaNex.ConnectionStatusChanged += OnConnectionStatusChanged;

      // Headlines are routed to the writer only if it started. Otherwise DataSink has no
      // subscriber and alerts are dropped in OnAlertReady.
      if (m_Consolewriter.Start())
      {
        DataSink += m_Consolewriter.HandleHeadlines;
      }

      m_IxlaNex.Start(null);

      // Checks every 500 ms for an Escape press or a handler-signalled failure.
      while (m_AlertsCompleted == false)
      {
        if (Console.KeyAvailable)
        {
          if (Console.ReadKey().Key == ConsoleKey.Escape)
          {
            break;
          }
        }

        System.Threading.Thread.Sleep(500);
      }

      DataSink -= m_Consolewriter.HandleHeadlines;
      m_Consolewriter.ShutDown();

      // m_Alert is still null if Escape was pressed or an error occurred before the alert manager
      // completed.
      if (m_Alert != null)
      {
        m_Alert.AlertReady -= OnAlertReady;
        m_Alert.StopStreaming();
      }

      m_IxlaNex.ConnectionStatusChanged -= OnConnectionStatusChanged;
      m_IxlaNex.Stop();

      Console.WriteLine("\n\nPress any key to end.");
      Console.ReadKey();
    }

    private void OnConnectionStatusChanged(object sender, ConnectionStatusChangedEventArgs e)
    {
      //  We can now go ahead and call the ixlanex apis to get information.

      if (e.Error == null)
      {
        // The alert manager is fetched only after a connection reports no error.
        m_AlertMgr = m_IxlaNex.GetAlertMgr();
        m_AlertMgr.Completed += OnAlertMgrRetrievalCompleted;
        m_AlertMgr.RetrieveAsync(null);
      }
      else // error
      {
        // Sets CancelRetry and flags completion so Start leaves its wait loop.
        e.CancelRetry = true;
        m_AlertsCompleted = true;
        Console.WriteLine(e.Error.Message);
      }
    }

    private void OnAlertMgrRetrievalCompleted(object sender, AlertMgrRetrievalCompletedEventArgs e)
    {
      if (e.Error == null)
      {
        // Unhooked once, on success, so that a later Completed event does not set up the alert
        // again.
        m_AlertMgr.Completed -= OnAlertMgrRetrievalCompleted;

        String alertName = "Alert For Demo";

        m_Alert = m_AlertMgr.GetAlertObjectByUID(alertName);   // specify alert object with strict name
        if (m_Alert == null)
        {
          // Lookup is by exact UID. If no free slot remains, the first existing alert is renamed
          // and reused; that path assumes the list is non-empty.
          if (m_AlertMgr.AnyAvailable)
          {
            m_Alert = m_AlertMgr.CreateAlertObject(alertName);     // add a new alert
          }
          else
          {
            m_Alert = m_AlertMgr.GetAlertObjects()[0];   // reuse alert 0
            m_Alert.UID = alertName;
          }
        }

        // The filter is applied before AlertReady is hooked and streaming starts.
        LoadAlertFilters();

        m_Alert.AlertReady += OnAlertReady;
        m_Alert.StartStreamingAsync(null);
      }
      else
      {
        Console.WriteLine(e.Error.Message);
        m_AlertsCompleted = true;
      }
    }

    private void OnAlertReady(object sender, AlertEventArgs e)
    {
      if (DataSink != null)
      {
        // Each alert is wrapped in a HeadlineEventArgs for the console writer.
        DataSink(this, new HeadlineEventArgs(e));
      }
    }

    private event EventHandler<HeadlineEventArgs> DataSink;

    private void LoadAlertFilters()
    {
      FilterInfo filterinfo = new FilterInfo();
      filterinfo.Retrieve();

      m_Alert.FilterString = filterinfo.FilterString;
    }

    #endregion
  }

  /// <summary>
  /// Derives the product name and version from the executing assembly's full display name.
  /// </summary>
  class Product
  {
    public static string Version
    {
      get
      {
        String version = String.Empty;
        String assemblyName = Assembly.GetExecutingAssembly().FullName;

        // A full name looks like "Name, Version=..., Culture=..., PublicKeyToken=...". The version
        // is whatever follows "Version=" in its comma-separated part, or empty if no part has it.
        var parts = assemblyName.Split(new Char[] { ',' });

        var prefix = "Version=";

        foreach(var item in parts)
        {
          var tag = item.Trim();

          if(tag.StartsWith(prefix))
          {
            version = tag.Remove(0, prefix.Length);
            break;
          }
        }

        return version;
      }
    }

    public static string Name
    {
      get
      {
        String assemblyName = Assembly.GetExecutingAssembly().FullName;

        var parts = assemblyName.Split(new Char[] { ',' });

        // The first comma-separated part is the simple assembly name.
        return parts[0];
      }
    }
  }

}
