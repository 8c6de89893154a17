/*
 * One received payload or a failure notice for a MessageContext; Begin and End carry the header's
 * message flags, and Error true with empty Data marks a failed send or network error.
 */
using System;

namespace DorraNo.IxlaNex.API.News
{
    internal class InboundMessage : EventArgs
    {
        private string m_Data;
        private bool m_Error;
        private bool m_Begin;
        private bool m_End;

        public InboundMessage(string data, bool err, bool begin, bool end)
        {
            m_Data = data;
            m_Error = err;
            m_Begin = begin;
            m_End = end;
        }

        public string Data { get { return m_Data; } }
        public bool Error { get { return m_Error; } }
        public bool Begin { get { return m_Begin; } }
        public bool End { get { return m_End; } }
    }
}
