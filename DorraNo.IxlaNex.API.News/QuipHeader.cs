/*
 * Reads and writes the fixed 12-byte frame header. Create decodes a received header into read-only
 * properties, and the two CreateQuipHeaderBuffer overloads encode one, the first building the
 * flags byte from a special flag. Multi-byte fields are most significant byte first in both
 * directions, so a buffer from CreateQuipHeaderBuffer decodes back to the same values through
 * Create.
 */
using System;

namespace DorraNo.IxlaNex.API.News
{
    /// <summary>
    /// The 12-byte frame header, big-endian: marker 'Q', flags, command, port, channel ID,
    /// account number and payload length.
    /// </summary>
    internal class QuipHeader
    {
        public enum QuipPort : byte
        {
            NEWS_SERV_UDP_PORT = 1
        }

        public const int HeaderLength = 12;
        public const byte Marker = 0x51;

        /// <summary>
        /// Bit masks within the flags byte; Create keeps the byte whole, and each Is... property
        /// tests one bit.
        /// </summary>
        public const byte SpecialBit = 0x01;
        public const byte ErrorBit = 0x02;
        public const byte BeginBit = 0x04;
        public const byte EndBit = 0x08;

        private byte m_Flags;

        private QuipHeader() { }

        public bool SpecialFlag { get { return (m_Flags & SpecialBit) != 0; } }
        public bool IsCommandError { get { return (m_Flags & ErrorBit) != 0; } }
        public bool IsMessageBegin { get { return (m_Flags & BeginBit) != 0; } }
        public bool IsMessageEnd { get { return (m_Flags & EndBit) != 0; } }
        public byte HeaderCommand { get; private set; }
        public QuipPort Port { get; private set; }
        public int ChannelID { get; private set; }
        public int AccountNumber { get; private set; }
        public uint PayloadLength { get; private set; }

        /// <summary>
        /// Returns null when fewer than HeaderLength bytes are given or the marker is wrong.
        /// </summary>
        public static QuipHeader Create(byte[] buffer, int length)
        {
            // Both the stated length and the real array size must reach 12; a null result tells
            // the caller the header is bad.
            if (buffer == null || length < HeaderLength || buffer.Length < HeaderLength || buffer[0] != Marker)
            {
                return null;
            }

            QuipHeader header = new QuipHeader();
            header.m_Flags = buffer[1];
            header.HeaderCommand = buffer[2];
            // The cast does not check the value, so a port byte other than 1 still yields a
            // QuipPort, just not a named one.
            header.Port = (QuipPort)buffer[3];
            // Two bytes, high first: 0x01 then 0x2C give 300; the account number uses the same
            // layout.
            header.ChannelID = (buffer[4] << 8) | buffer[5];
            header.AccountNumber = (buffer[6] << 8) | buffer[7];
            // Four bytes, high first: 0, 0, 1, 0 give 256. The uint casts keep a top byte of 0x80
            // or more from making the shifted value negative.
            header.PayloadLength = ((uint)buffer[8] << 24) | ((uint)buffer[9] << 16) | ((uint)buffer[10] << 8) | buffer[11];
            return header;
        }

        /// <summary>
        /// A client message is always a whole message, so begin and end are set with it.
        /// </summary>
        public static byte[] CreateQuipHeaderBuffer(ushort channelID, bool specialFlag, uint payloadLength,
            byte headerCommand, ushort accountNumber, QuipPort port)
        {
            // Begin and end are always set: 0x04 | 0x08 gives 0x0C, or 0x0D with the special flag.
            byte flags = (byte)(BeginBit | EndBit | (specialFlag ? SpecialBit : 0));
            return CreateQuipHeaderBuffer(flags, channelID, payloadLength, headerCommand, accountNumber, port);
        }

        public static byte[] CreateQuipHeaderBuffer(byte flags, ushort channelID, uint payloadLength,
            byte headerCommand, ushort accountNumber, QuipPort port)
        {
            // The order matches what Create reads, with each multi-byte field high byte first; the
            // cast to byte keeps only the low eight bits of each shifted part.
            return new byte[]
            {
                Marker, flags, headerCommand, (byte)port,
                (byte)(channelID >> 8), (byte)channelID,
                (byte)(accountNumber >> 8), (byte)accountNumber,
                (byte)(payloadLength >> 24), (byte)(payloadLength >> 16), (byte)(payloadLength >> 8), (byte)payloadLength
            };
        }
    }
}
