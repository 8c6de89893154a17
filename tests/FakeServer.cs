/*
 * Runs a one-connection news server on a loopback port for tests. A background thread accepts the
 * first client and then reads frames: a fixed-length header, then a payload of the length the
 * header states, decoded as UTF-8. A LOGIN request gets a fixed account reply and has its channel
 * kept in LoginChannel, PING gets PONG, and any other request goes to the test's function, whose
 * reply, if not null, goes back on the same channel. Tests can also push frames themselves through
 * Send. Dispose closes the listener and socket, which makes the pending read throw and ends the
 * thread.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace DorraNo.IxlaNex.API.News.Tests
{
    /// <summary>
    /// A news server of one connection, for replies the stand-in never gives: it logs any user in,
    /// answers pings, and answers every other request with what the test's function returns for
    /// it (nothing for null), on the request's channel.
    /// </summary>
    public sealed class FakeServer : IDisposable
    {
        /// <summary>
        /// Port 0 lets the system pick a free port, which Cxn reads back from LocalEndpoint after
        /// Start.
        /// </summary>
        private TcpListener m_Listener = new TcpListener(IPAddress.Loopback, 0);
        /// <summary>
        /// Set on the background thread only once a client connects, and null until then.
        /// </summary>
        private Socket m_Socket;

        public FakeServer(Func<string, string> answer)
        {
            m_Listener.Start();
            new Thread(() =>
            {
                try
                {
                    m_Socket = m_Listener.AcceptSocket();
                    while (true)
                    {
                        QuipHeader h = QuipHeader.Create(Read(QuipHeader.HeaderLength), QuipHeader.HeaderLength);
                        string request = Encoding.UTF8.GetString(Read((int)h.PayloadLength));
                        if (request.StartsWith("LOGIN"))
                        {
                            LoginChannel = h.ChannelID;
                            Send(h.ChannelID, "ACCOUNT=7 1 30\nSERVER=256 30 UTC", false);
                        }
                        else
                        {
                            string reply = request == "PING" ? "PONG" : answer(request);
                            if (reply != null)
                            {
                                Send(h.ChannelID, reply, false);
                            }
                        }
                    }
                }
                catch (Exception)
                {
                    // The connection or the listener is closed.
                }
            }) { IsBackground = true }.Start();
        }

        public int LoginChannel { get; private set; }

        public ConnectionInfo Cxn()
        {
            return new ConnectionInfo("127.0.0.1", ((IPEndPoint)m_Listener.LocalEndpoint).Port.ToString(), "demo", "demo123", "",
                "Tests", "1.0", "", "", "", "", ConnectionMethod.Direct, "");
        }

        public void Send(int channel, string text, bool error)
        {
            byte[] payload = Encoding.UTF8.GetBytes(text);
            // Each reply goes out as one whole frame, with both begin and end bits set, and the
            // error bit only when asked.
            byte flags = (byte)(QuipHeader.BeginBit | QuipHeader.EndBit | (error ? QuipHeader.ErrorBit : 0));
            // Both the reader thread's replies and a test's own sends take this lock, so the
            // header and payload of one frame never interleave with another's.
            lock (m_Listener)
            {
                m_Socket.Send(QuipHeader.CreateQuipHeaderBuffer(flags, (ushort)channel, (uint)payload.Length, 0, 7, QuipHeader.QuipPort.NEWS_SERV_UDP_PORT));
                m_Socket.Send(payload);
            }
        }

        private byte[] Read(int count)
        {
            byte[] buf = new byte[count];
            // Receive may return fewer bytes than asked, so this loops until count bytes are in. A
            // return of 0 means the peer closed, and the exception it raises ends the server
            // thread through its catch.
            for (int got = 0, n; got < count; got += n)
            {
                if ((n = m_Socket.Receive(buf, got, count - got, SocketFlags.None)) == 0)
                {
                    throw new SocketException();
                }
            }
            return buf;
        }

        public void Dispose()
        {
            m_Listener.Stop();
            if (m_Socket != null)
            {
                m_Socket.Close();
            }
        }
    }
}
