/*
 * Immutable pair of AlertState values, the state before and after one change, set only by internal
 * construction and read-only to handlers.
 */
using System;

namespace DorraNo.IxlaNex.API.News
{
    public class AlertStateChangedEventArgs : EventArgs
    {
        AlertState m_OldState, m_NewState;
        internal AlertStateChangedEventArgs(AlertState oldstate, AlertState newstate)
        {
            m_OldState = oldstate;
            m_NewState = newstate;
        }

        public AlertState OldState { get { return m_OldState; } }

        public AlertState NewState { get { return m_NewState; } }
    }
}
