/*
 * Immutable pair of TransactionState values, the state before and after one change, set only by
 * internal construction and read-only to handlers.
 */
using System;

namespace DorraNo.IxlaNex.API.News
{
    public class TransactionStateChangedEventArgs : EventArgs
    {
        TransactionState m_OldState, m_NewState;
        internal TransactionStateChangedEventArgs(TransactionState oldstate, TransactionState newstate)
        {
            m_OldState = oldstate;
            m_NewState = newstate;
        }

        public TransactionState OldState { get { return m_OldState; } }

        public TransactionState NewState { get { return m_NewState; } }
    }
}
