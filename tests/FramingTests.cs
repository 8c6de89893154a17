/*
 * Checks the frame header round trip and MessageMgr's framing over a real loopback TCP connection,
 * and holds two helpers the other tests use. The header tests write a header with
 * CreateQuipHeaderBuffer and read it back with Create, which must give null for a buffer one byte
 * short or with an altered first byte. The MessageMgr test hands the client socket to MessageMgr
 * and plays the server by hand. It reads the framed PING, answers with an empty frame and then
 * with a frame sent in pauses, and finally closes its end, which must surface as one more error
 * message.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Xunit;

namespace DorraNo.IxlaNex.API.News.Tests
{
    /// <summary>
    /// The frame header and MessageMgr's reassembly of frames on a real loopback socket.
    /// </summary>
    public class FramingTests
    {
        [Fact]
        public void HeaderIsWrittenAndReadBack()
        {
            // Channel 300 needs more than one byte and length 70000 more than 16 bits, so both
            // check that wide values survive the round trip.
            byte[] buf = QuipHeader.CreateQuipHeaderBuffer(300, true, 70000, 0, 1001, QuipHeader.QuipPort.NEWS_SERV_UDP_PORT);
            QuipHeader h = QuipHeader.Create(buf, buf.Length);

            Assert.Equal(300, h.ChannelID);
            Assert.Equal(1001, h.AccountNumber);
            Assert.Equal(70000u, h.PayloadLength);
            Assert.True(h.SpecialFlag && h.IsMessageBegin && h.IsMessageEnd);
            Assert.False(h.IsCommandError);
        }

        [Fact]
        public void BadHeaderIsRefused()
        {
            byte[] buf = QuipHeader.CreateQuipHeaderBuffer(1, false, 4, 0, 0, QuipHeader.QuipPort.NEWS_SERV_UDP_PORT);
            // One byte short of HeaderLength must give null rather than a partial header.
            Assert.Null(QuipHeader.Create(buf, QuipHeader.HeaderLength - 1));
            buf[0] = (byte)'X';
            Assert.Null(QuipHeader.Create(buf, buf.Length));
        }

        [Fact]
        public void MessageMgrFramesASendAndReassemblesASplitReply()
        {
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            Socket client = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
            client.Connect(IPAddress.Loopback, ((IPEndPoint)listener.LocalEndpoint).Port);
            Socket server = listener.AcceptSocket();

            MessageMgr mgr = new MessageMgr(new EventLogger(0));
            mgr.Start(client);
            IMessageContext ctx = mgr.CreateMessageContext();
            BlockingQueue<InboundMessage> received = new BlockingQueue<InboundMessage>();
            ctx.NewMessage += (s, e) => received.Add(e);

            ctx.SendMessage(new AlertControlMessage(new AccountInfoInternal(), "PING"));
            byte[] header = Read(server, QuipHeader.HeaderLength);
            QuipHeader sent = QuipHeader.Create(header, header.Length);
            Assert.Equal("PING", Encoding.UTF8.GetString(Read(server, (int)sent.PayloadLength)));
            // A new AccountInfoInternal goes out with account number 0 in the frame.
            Assert.Equal(0, sent.AccountNumber);

            // An empty payload is delivered at once, and reading goes on after it.
            server.Send(QuipHeader.CreateQuipHeaderBuffer(QuipHeader.BeginBit | QuipHeader.EndBit,
                (ushort)sent.ChannelID, 0, 0, 0, QuipHeader.QuipPort.NEWS_SERV_UDP_PORT));
            InboundMessage empty = received.Take();
            Assert.Equal("", empty.Data);
            Assert.False(empty.Error);

            byte[] payload = Encoding.UTF8.GetBytes("first\nsecond");
            byte[] reply = QuipHeader.CreateQuipHeaderBuffer(QuipHeader.BeginBit | QuipHeader.EndBit | QuipHeader.ErrorBit,
                (ushort)sent.ChannelID, (uint)payload.Length, 0, 0, QuipHeader.QuipPort.NEWS_SERV_UDP_PORT);
            // The header is split after five bytes and the 12-byte payload after three, each with
            // a 100 ms pause. The reader therefore has to join partial receives before it delivers
            // "first\nsecond" as one message.
            server.Send(reply, 0, 5, SocketFlags.None);
            Thread.Sleep(100);
            server.Send(reply, 5, reply.Length - 5, SocketFlags.None);
            server.Send(payload, 0, 3, SocketFlags.None);
            Thread.Sleep(100);
            server.Send(payload, 3, payload.Length - 3, SocketFlags.None);

            InboundMessage msg = received.Take();
            Assert.Equal("first\nsecond", msg.Data);
            Assert.True(msg.Error);

            server.Close();
            // Closing the server end gives MessageMgr end of stream, and it reports this as a
            // further message flagged as an error.
            Assert.True(received.Take().Error);
            mgr.Stop();
            client.Close();
            listener.Stop();
        }

        private static byte[] Read(Socket s, int count)
        {
            byte[] buf = new byte[count];
            int got = 0;
            while (got < count)
            {
                // Loops because Receive may return only part of the requested bytes.
                got += s.Receive(buf, got, count - got, SocketFlags.None);
            }
            return buf;
        }
    }

    /// <summary>
    /// Items raised on other threads; Take waits ten seconds unless told otherwise.
    /// </summary>
    public class BlockingQueue<T>
    {
        /// <summary>
        /// BlockingCollection lets event handlers on other threads add items while the test thread
        /// waits in Take.
        /// </summary>
        private System.Collections.Concurrent.BlockingCollection<T> m_Items = new System.Collections.Concurrent.BlockingCollection<T>();

        public void Add(T item)
        {
            m_Items.Add(item);
        }

        public T Take(int timeout = 10000)
        {
            T item;
            // On timeout the assert throws, so Take never returns an item that did not arrive.
            Assert.True(m_Items.TryTake(out item, timeout), "nothing arrived in time");
            return item;
        }

        public bool TryTake(int timeout)
        {
            T item;
            // The item is dropped; only whether anything arrived within the timeout is returned.
            return m_Items.TryTake(out item, timeout);
        }
    }

    /// <summary>
    /// Keeps each line a session's logger lets through as "sessionID level message".
    /// </summary>
    public sealed class LogLines : IEventListener
    {
        public readonly BlockingQueue<string> Lines = new BlockingQueue<string>();

        public void Write(int sessionID, LogLevel level, ModuleLogID id, string message)
        {
            // For example, session 3 at level Info with message "x" gives "3 Info x".
            Lines.Add(sessionID + " " + level + " " + message);
        }

        public void Dispose() { }
    }
}
