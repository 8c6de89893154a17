using System;

namespace DorraNo.IxlaNex.API.News
{
    /// <summary>
    /// Channel traffic for observers. MessageMgr raises it with inbound true for every received
    /// frame, including frames for channels without a context, after the trailing zero byte has
    /// been stripped and the bytes decoded as UTF-8.
    /// </summary>
    internal class DataActivityEventArgs : EventArgs
    {
        int m_Channel;
        string m_Data;
        bool m_InBound;

        /// <summary>
        /// Create a new event argument with channel data.
        /// This event will expose both inbound and outbound
        /// message data.
        /// </summary>
        /// <param name="channel">The channel this document was transmitted on.</param>
        /// <param name="data">Raw data that was sent or received.</param>
        /// <param name="inbound">True if data is inbound or false it is outbound.</param>
        public DataActivityEventArgs(int channel, string data, bool inbound)
        {
            m_Channel = channel;
            m_Data = data;
            m_InBound = inbound;
        }

        /// <summary>
        /// True if this is an inbound piece of news (from ixlanex to API) or 
        /// false if it is outbound (API to ixlanex.)
        /// </summary>
        public bool InBound { get { return m_InBound; } }

        /// <summary>
        /// Channel the news was sent on.
        /// </summary>
        public int Channel { get { return m_Channel; } }

        /// <summary>
        /// Raw text of the data that was sent or received.
        /// </summary>
        public string Data { get { return m_Data; } }
    }
}
