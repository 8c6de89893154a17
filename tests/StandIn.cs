using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using Xunit;

namespace DorraNo.IxlaNex.API.News.Tests
{
    /// <summary>
    /// Starts the stand-in news server (stubs/NewsServer) on a free loopback port and opens
    /// sessions to it as a caller would.
    /// </summary>
    public sealed class StandIn : IDisposable
    {
        private Process m_Server;

        public StandIn() : this(FreePort()) { }

        public StandIn(int port)
        {
            Port = port;
            string exe = Path.Combine(Root, "stubs", "NewsServer", "bin", "Release", "net48", "NewsServer.exe");
            m_Server = Start("mono", string.Format("\"{0}\" {1} \"{2}\"", exe, port,
                Path.Combine(Root, "stubs", "NewsServer", "NewsData.txt")), true);
            string line;
            while ((line = m_Server.StandardOutput.ReadLine()) != null && !line.Contains("listening")) { }
            Assert.NotNull(line);
            // Keeps reading what the server prints, so that a full pipe never stalls it.
            Output = new BlockingQueue<string>();
            new System.Threading.Thread(() =>
            {
                string l;
                while ((l = m_Server.StandardOutput.ReadLine()) != null) { Output.Add(l); }
            }) { IsBackground = true }.Start();
        }

        /// <summary>
        /// The lines the server printed after it began listening.
        /// </summary>
        public BlockingQueue<string> Output { get; private set; }

        public int Port { get; private set; }

        public static string Root
        {
            get
            {
                string dir = AppDomain.CurrentDomain.BaseDirectory;
                while (!Directory.Exists(Path.Combine(dir, "stubs")))
                {
                    dir = Path.GetDirectoryName(dir.TrimEnd(Path.DirectorySeparatorChar));
                }
                return dir;
            }
        }

        public static int FreePort()
        {
            TcpListener l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            int port = ((IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            return port;
        }

        public static Process Start(string file, string args, bool redirect)
        {
            ProcessStartInfo psi = new ProcessStartInfo(file, args);
            psi.UseShellExecute = false;
            psi.RedirectStandardInput = redirect;
            psi.RedirectStandardOutput = redirect;
            return Process.Start(psi);
        }

        /// <summary>
        /// Publishes a story line in the data file's form, as typed on the server's console.
        /// </summary>
        public void Publish(string storyLine)
        {
            m_Server.StandardInput.WriteLine(storyLine);
            m_Server.StandardInput.Flush();
        }

        public ConnectionInfo Cxn(string user, string password)
        {
            return new ConnectionInfo("127.0.0.1", Port.ToString(), user, password, "", "Tests", "1.0",
                "", "", "", "", ConnectionMethod.Direct, "");
        }

        /// <summary>
        /// Starts a session and returns it with the queue of its connection status changes.
        /// </summary>
        public static IxlaNexSession Open(ConnectionInfo cxn, out BlockingQueue<ConnectionStatusChangedEventArgs> status, IEventListener listener = null)
        {
            IxlaNexSession session = listener != null ? new IxlaNexSession(cxn, listener)
                : new IxlaNexSession(cxn, Path.Combine(Path.GetTempPath(), "ixlanex-test-logs"));
            BlockingQueue<ConnectionStatusChangedEventArgs> q = new BlockingQueue<ConnectionStatusChangedEventArgs>();
            session.ConnectionStatusChanged += (s, e) => q.Add(e);
            session.Start(null);
            status = q;
            return session;
        }

        /// <summary>
        /// A session of the demo account that has logged in.
        /// </summary>
        public IxlaNexSession Connect(IEventListener listener = null)
        {
            BlockingQueue<ConnectionStatusChangedEventArgs> status;
            IxlaNexSession session = Open(Cxn("demo", "demo123"), out status, listener);
            Assert.Null(status.Take().Error);
            return session;
        }

        public void Kill()
        {
            if (!m_Server.HasExited)
            {
                m_Server.Kill();
                m_Server.WaitForExit();
            }
        }

        public void Dispose()
        {
            Kill();
        }
    }
}
