using System;
using System.IO;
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
                Assert.DoesNotContain(acct.EntitledWires, w => w.Description == "AMC Admin");

                IServerInfo info = session.ServerInfo;
                Assert.Equal(256, info.FilterMaxLength);
                Assert.Contains(info.AllWires, w => w.Code == "AM");
                Assert.Contains(info.AllCodes.Find(c => c.Code == "EC").Children, c => c.Code == "INF");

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
                IxlaNexSession session = server.Open(server.Cxn(user, password), out status);

                ConnectionStatusChangedEventArgs e = status.Take();
                Assert.IsType<StoppedException>(e.Error);
                Assert.Equal(message, e.Error.Message);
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
                server.Open(server.Cxn("demo", "demo123"), out first);
                Assert.Null(first.Take().Error);

                IxlaNexSession second = server.Connect();

                ConnectionStatusChangedEventArgs e = first.Take();
                Assert.IsType<StoppedException>(e.Error);
                Assert.Equal("ERROR 106: This user has logged in elsewhere.", e.Error.Message);
                Assert.NotNull(second.AccountInfo);
                second.Stop();
            }
        }

        [Fact]
        public void DropIsReportedAndTheSessionReconnects()
        {
            int port = StandIn.FreePort();
            BlockingQueue<ConnectionStatusChangedEventArgs> status;
            IxlaNexSession session;
            using (StandIn server = new StandIn(port))
            {
                session = server.Open(server.Cxn("demo", "demo123"), out status);
                Assert.Null(status.Take().Error);
            }

            ConnectionStatusChangedEventArgs e = status.Take();
            Assert.IsType<DisconnectedException>(e.Error);
            Assert.False(e.CancelRetry);
            Assert.True(e.NextRetry > 0);

            using (StandIn server = new StandIn(port))
            {
                do
                {
                    e = status.Take(30000);
                }
                while (e.Error != null);
                Assert.Equal(365, session.AccountInfo.DaysToExpire);
                session.Stop();
            }
        }

        [Fact]
        public void ConnectsThroughTinyproxy()
        {
            using (StandIn server = new StandIn())
            {
                int proxyPort = StandIn.FreePort();
                string conf = Path.Combine(Path.GetTempPath(), "tinyproxy-" + proxyPort + ".conf");
                File.WriteAllText(conf, string.Format("Port {0}\nListen 127.0.0.1\nAllow 127.0.0.1\nConnectPort {1}\nTimeout 60\nMaxClients 10\n",
                    proxyPort, server.Port));
                System.Diagnostics.Process proxy = StandIn.Start("tinyproxy", "-d -c " + conf, true);
                try
                {
                    Thread.Sleep(500);
                    ConnectionInfo cxn = new ConnectionInfo("127.0.0.1", server.Port.ToString(), "demo", "demo123", "",
                        "Tests", "1.0", "127.0.0.1", proxyPort.ToString(), "", "", ConnectionMethod.HttpProxy, "");
                    BlockingQueue<ConnectionStatusChangedEventArgs> status;
                    IxlaNexSession session = server.Open(cxn, out status);

                    Assert.Null(status.Take().Error);
                    Assert.Equal(365, session.AccountInfo.DaysToExpire);
                    session.Stop();
                }
                finally
                {
                    proxy.Kill();
                }
            }
        }
    }
}
