using System.Collections.Generic;

namespace DorraNo.IxlaNex.API.News
{
    /// <summary>
    /// Hands out the IDs first..first+count-1, the lowest free one first.
    /// </summary>
    internal class IDPool
    {
        private int m_First;
        private int m_Count;
        private SortedSet<int> m_InUse = new SortedSet<int>();

        public IDPool(int first, int count)
        {
            m_First = first;
            m_Count = count;
        }

        /// <summary>
        /// Returns the lowest free ID, or -1 when all are in use.
        /// </summary>
        public int BorrowID()
        {
            lock (m_InUse)
            {
                for (int id = m_First; id < m_First + m_Count; id++)
                {
                    if (m_InUse.Add(id))
                    {
                        return id;
                    }
                }
                return -1;
            }
        }

        /// <summary>
        /// Takes the given ID; false when it is out of range or already in use.
        /// </summary>
        public bool BorrowID(int id)
        {
            lock (m_InUse)
            {
                return id >= m_First && id < m_First + m_Count && m_InUse.Add(id);
            }
        }

        public void ReturnID(int id)
        {
            lock (m_InUse)
            {
                m_InUse.Remove(id);
            }
        }

        public int InUseCount
        {
            get { lock (m_InUse) { return m_InUse.Count; } }
        }

        public int TotalAllowed
        {
            get { return m_Count; }
        }

        public int StillAvailableCount
        {
            get { return TotalAllowed - InUseCount; }
        }
    }

    /// <summary>
    /// Channel IDs 1 to 255 of one connection.
    /// </summary>
    internal class ChannelIDMgr : IDPool
    {
        public const int InvalidChannelID = -1;

        public ChannelIDMgr() : base(1, 255) { }
    }

    /// <summary>
    /// Profile IDs 1 to the account's quota; the server numbers stored profiles the same way.
    /// </summary>
    internal class AlertIDMgr : IDPool
    {
        public const int InvalidProfileID = -1;

        public AlertIDMgr(int first, int count) : base(first, count) { }
    }
}
