/*
 * Carries the channel ID of a closing MessageContext so MessageMgr can unregister it and return
 * the ID.
 */
using System;

namespace DorraNo.IxlaNex.API.News
{
    internal class MessageContextEventArgs : EventArgs
    {
        private int m_ChannelID = -1;

        public MessageContextEventArgs(int channelID)
        {
            m_ChannelID = channelID;
        }

        public int ChannelID { get { return m_ChannelID; } }
    }
}
