/*
 * Drives IxlaNexSession and HttpProxyConnector against the StandIn server, FakeServer instances, a
 * TcpListener proxy and an external proxy process. Session status is collected in a BlockingQueue
 * so each test can check the exception type, the message, CancelRetry and NextRetry in order. The
 * proxy tests start their proxies before connecting and then stop or restart them mid-session to
 * cause drops. StartProxy writes a config for the proxy process that allows only loopback clients
 * and the one server port.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Xunit;

namespace DorraNo.IxlaNex.API.News.Tests
{
    /// <summary>
    /// The session's jobs against the stand-in: login, refusals, the session error monitor,
    /// pings, the drop and reconnect, and the HTTP proxy route.
    /// </summary>
    public class SessionTests
    {
        [Fact]
        public void ConnectsAndReadsAccountServerInfoAndPings()
        {
            using (StandIn server = new StandIn())
            {
                IxlaNexSession session = server.Connect();

                IAccountInfo acct = session.AccountInfo;
                Assert.Equal(365, acct.DaysToExpire);
                IWireInfo dj = acct.EntitledWires.Find(w => w.Code == "DJ");
                Assert.Contains(dj.Children, w => w.Code == "DN");
                // The AM wire is absent from the entitled list but present in AllWires below.
                Assert.DoesNotContain(acct.EntitledWires, w => w.Description == "AMC Admin");

                IServerInfo info = session.ServerInfo;
                // This is the limit that the 300-character filter in ServiceTests exceeds.
                Assert.Equal(256, info.FilterMaxLength);
                Assert.Contains(info.AllWires, w => w.Code == "AM");
                Assert.Contains(info.AllCodes.Find(c => c.Code == "EC").Children, c => c.Code == "INF");

                // The loop polls for up to about five seconds, in 50 steps of 100 ms, for the
                // first ping. It then expects exactly one.
                for (int i = 0; i < 50 && session.ConnectionStat.PingCount == 0; i++)
                {
                    Thread.Sleep(100);
                }
                Assert.Equal(1, session.ConnectionStat.PingCount);
                session.Stop();
            }
        }

        [Theory]
        [InlineData("demo", "wrong", "ERROR 102: Invalid password.")]
        [InlineData("nobody", "x", "ERROR 102: nobody is not a valid user name.")]
        [InlineData("expired", "expired123", "ERROR 105: User account no longer valid.")]
        public void RefusedLoginStopsWithoutRetry(string user, string password, string message)
        {
            using (StandIn server = new StandIn())
            {
                BlockingQueue<ConnectionStatusChangedEventArgs> status;
                IxlaNexSession session = StandIn.Open(server.Cxn(user, password), out status);

                ConnectionStatusChangedEventArgs e = status.Take();
                Assert.IsType<StoppedException>(e.Error);
                Assert.Equal(message, e.Error.Message);
                // CancelRetry is set, and no further status arrives within three seconds, which
                // shows that a refused login is not retried.
                Assert.True(e.CancelRetry);
                Assert.False(status.TryTake(3000));
            }
        }

        [Fact]
        public void SecondLoginOfTheSameUserEndsTheFirstSession()
        {
            using (StandIn server = new StandIn())
            {
                BlockingQueue<ConnectionStatusChangedEventArgs> first;
                StandIn.Open(server.Cxn("demo", "demo123"), out first);
                Assert.Null(first.Take().Error);

                IxlaNexSession second = server.Connect();

                // Logging the same user in again stops the first session with error 106.
                ConnectionStatusChangedEventArgs e = first.Take();
                Assert.IsType<StoppedException>(e.Error);
                Assert.Equal("ERROR 106: This user has logged in elsewhere.", e.Error.Message);
                Assert.NotNull(second.AccountInfo);
                second.Stop();
            }
        }

        /// <summary>
        /// A server of the test's own ends the session with a text that is not a refusal.
        /// </summary>
        [Fact]
        public void ASessionErrorThatIsNoRefusalIsAConnectionErrorWithARetry()
        {
            // This handler answers no request, so only the text sent below reaches the session.
            using (FakeServer fake = new FakeServer(t => null))
            {
                BlockingQueue<ConnectionStatusChangedEventArgs> status;
                IxlaNexSession session = StandIn.Open(fake.Cxn(), out status);
                Assert.Null(status.Take().Error);

                fake.Send(fake.LoginChannel, "Service restarting.", true);
                ConnectionStatusChangedEventArgs e = status.Take();
                // Comparing exact types checks that the error is ConnectionException itself and
                // not a subclass such as a refusal.
                Assert.Equal(typeof(ConnectionException), e.Error.GetType());
                Assert.Equal("Service restarting.", e.Error.Message);
                Assert.False(e.CancelRetry);
                // Unlike a refused login, this error leaves retry on and schedules the next
                // attempt.
                Assert.True(e.NextRetry > 0);
                session.Stop();
            }
        }

        /// <summary>
        /// The proxy connector against a proxy of the test's own, which answers in the way the test
        /// sets: a tunnel whose server speaks first, a plain tunnel, or silence.
        /// </summary>
        [Fact]
        public void ProxyConnectorKeepsTheServersFirstBytesConnectsAgainAfterACancelAndEndsASilentWait()
        {
            // Port 0 lets the system pick a free loopback port, which is read back from
            // LocalEndpoint below.
            TcpListener proxy = new TcpListener(IPAddress.Loopback, 0);
            proxy.Start();
            // The response is held in an array so that the accept thread sees the changes the test
            // makes between attempts.
            string[] way = { "HTTP/1.0 200 Connection established\r\n\r\nHELLO" };
            List<Socket> accepted = new List<Socket>();
            new Thread(() =>
            {
                try
                {
                    while (true)
                    {
                        Socket s = proxy.AcceptSocket();
                        accepted.Add(s);
                        string request = "";
                        byte[] b = new byte[1];
                        // The request is read one byte at a time up to its blank line, so no byte
                        // after the headers is consumed.
                        while (!request.EndsWith("\r\n\r\n") && s.Receive(b) == 1) { request += (char)b[0]; }
                        // While way[0] is null the proxy stays silent, which is the case the last
                        // attempt needs.
                        if (request.EndsWith("\r\n\r\n") && way[0] != null) { s.Send(Encoding.ASCII.GetBytes(way[0])); }
                    }
                }
                catch (SocketException)
                {
                    // The test has stopped the proxy.
                }
            }) { IsBackground = true }.Start();
            ConnectionInfo cxn = new ConnectionInfo("127.0.0.1", "7800", "demo", "demo123", "", "Tests", "1.0",
                "127.0.0.1", ((IPEndPoint)proxy.LocalEndpoint).Port.ToString(), "", "", ConnectionMethod.HttpProxy, "");
            HttpProxyConnector connector = new HttpProxyConnector(cxn, new EventLogger(0));
            BlockingQueue<NetworkConnectorCompletionEventArgs> done = new BlockingQueue<NetworkConnectorCompletionEventArgs>();
            connector.Completed += (s, e) => done.Add(e);

            connector.ConnectAsync(null);
            // The proxy sends HELLO right after its header, so the tunnel must keep those bytes
            // for the caller instead of consuming them with the header.
            NetworkConnectorCompletionEventArgs tunnel = done.Take();
            Assert.Equal(NetworkConnectionStatus.Connected, tunnel.Status);
            byte[] hello = new byte[5];
            tunnel.Connector.ReceiveTimeout = 5000;
            Assert.Equal(5, tunnel.Connector.Receive(hello));
            Assert.Equal("HELLO", Encoding.ASCII.GetString(hello));

            way[0] = "HTTP/1.0 200 Connection established\r\n\r\n";
            // After Cancel, the next ConnectAsync is expected to report Canceled first and then
            // Connected.
            connector.Cancel();
            connector.ConnectAsync(null);
            Assert.Equal(NetworkConnectionStatus.Canceled, done.Take().Status);
            Assert.Equal(NetworkConnectionStatus.Connected, done.Take().Status);

            way[0] = null;
            connector.ConnectAsync(null);
            // With a silent proxy, the connector ends the wait with Error by itself. The 40-second
            // Take bounds how long the test allows for that.
            Assert.Equal(NetworkConnectionStatus.Error, done.Take(40000).Status);
            proxy.Stop();
            accepted.ForEach(s => s.Close());
        }

        private static Process StartProxy(int proxyPort, int serverPort)
        {
            // Each config file is named after its port, so each port gets its own file.
            string conf = Path.Combine(Path.GetTempPath(), "tinyproxy-" + proxyPort + ".conf");
            File.WriteAllText(conf, string.Format("Port {0}\nListen 127.0.0.1\nAllow 127.0.0.1\nConnectPort {1}\nTimeout 60\nMaxClients 10\n",
                proxyPort, serverPort));
            Process proxy = StandIn.Start("tinyproxy", "-d -c " + conf, true);
            // The half-second pause gives the proxy time to begin listening before anything
            // connects through it.
            Thread.Sleep(500);
            return proxy;
        }

        /// <summary>
        /// The session goes through tinyproxy, which is stopped and started again while the
        /// stand-in runs. Up to a minute passes before the library's next drain.
        /// </summary>
        [Fact]
        public void ProxyDropIsReportedAndTheReconnectedSessionDrainsTheStreamingAlertAgain()
        {
            using (StandIn server = new StandIn())
            {
                int proxyPort = StandIn.FreePort();
                Process proxy = StartProxy(proxyPort, server.Port);
                try
                {
                    ConnectionInfo cxn = new ConnectionInfo("127.0.0.1", server.Port.ToString(), "demo", "demo123", "",
                        "Tests", "1.0", "127.0.0.1", proxyPort.ToString(), "", "", ConnectionMethod.HttpProxy, "");
                    BlockingQueue<ConnectionStatusChangedEventArgs> status;
                    IxlaNexSession session = StandIn.Open(cxn, out status);
                    Assert.Null(status.Take().Error);

                    List<IAlert> alerts;
                    IAlert alert = ServiceTests.RetrievedAlertMgr(session, out alerts).CreateAlertObject("Survivor");
                    alert.FilterString = "Reconnected";
                    BlockingQueue<AlertEventArgs> ready = new BlockingQueue<AlertEventArgs>();
                    alert.AlertReady += (s, e) => ready.Add(e);
                    alert.StartStreamingAsync(null);
                    // Server output is read until a line containing "80 DI" appears, so the kill
                    // below comes only after that point.
                    while (!server.Output.Take().Contains("80 DI")) { }

                    IStoryRead read = session.CreateStoryRead();
                    BlockingQueue<StoryReadCompletedEventArgs> reads = new BlockingQueue<StoryReadCompletedEventArgs>();
                    read.Completed += (s, e) => reads.Add(e);
                    read.ResourceID = "ST1001";
                    read.StartReadAsync(null);
                    // This read completes before the drop. The check near the end shows that the
                    // reconnect does not deliver its completion a second time.
                    Assert.Null(reads.Take().Error);

                    // Killing the proxy cuts the session's link. The session reports
                    // DisconnectedException with a retry scheduled, and the streaming alert
                    // reports ConnectionFailureException.
                    proxy.Kill();
                    ConnectionStatusChangedEventArgs drop = status.Take();
                    Assert.IsType<DisconnectedException>(drop.Error);
                    Assert.False(drop.CancelRetry);
                    Assert.True(drop.NextRetry > 0);
                    Assert.IsType<ConnectionFailureException>(ready.Take().Error);

                    // The proxy restarts on the same port. Status events are read until one
                    // carries no error, which marks the reconnect.
                    proxy = StartProxy(proxyPort, server.Port);
                    while (status.Take(30000).Error != null) { }
                    server.Publish("STORY|BACK1|0|DN|5|Reconnected desk reports|Back.|IBM:9|TEC:5||The desk is back.");
                    // The 75-second wait covers up to a minute before the library's next drain,
                    // and shows the alert streams again after reconnecting.
                    AlertEventArgs drained = ready.Take(75000);
                    Assert.Null(drained.Error);
                    Assert.Equal(new[] { "BACK1" }, drained.Headlines.Select(h => h.ResourceID));
                    Assert.False(reads.TryTake(0));
                    session.Stop();
                }
                finally
                {
                    // Runs even on failure, so whichever proxy process is current is not left
                    // running.
                    proxy.Kill();
                }
            }
        }
    }
}
