/*
 * Tells StateChanged observers whether MessageMgr began reading from a socket (true) or stopped
 * (false).
 */
using System;

namespace DorraNo.IxlaNex.API.News
{
    internal class StateChangedEventArgs : EventArgs
    {
        private bool m_Started = false;

        public StateChangedEventArgs(bool started)
        {
            m_Started = started;
        }

        public bool Started { get { return m_Started; } }
    }
}
