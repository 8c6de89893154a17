/*
 * Holds server settings: the filter length limit, historical depth in days, time zone name, and
 * full lists of wires and topic codes. The constructor sets every value once, and the properties
 * expose them read-only with no locking. Clone rebuilds the wire list with WireSources.Clone and
 * the topic code list from each code's own Clone().
 */
namespace DorraNo.IxlaNex.API.News
{
    using System.Collections.Generic;

    internal class ServerInfo : IServerInfo, System.ICloneable
    {
        private int m_FilterMaxLength;
        private int m_HistoricalDepth;
        private string m_ServerTimeZoneName;

        /* Private fields */
        List<IWireInfo> m_AllWires;
        List<ITopicCode> m_AllCodes;

        public ServerInfo(int maxlength, int depth, string timezonename, List<IWireInfo> allwires, List<ITopicCode> allcodes)
        {
            m_FilterMaxLength = maxlength;
            m_HistoricalDepth = depth;
            m_ServerTimeZoneName = timezonename;
            // Both lists are stored as given, not copied, and AllWires and AllCodes return them
            // directly.
            m_AllWires = allwires;
            m_AllCodes = allcodes;
        }

        /// <summary>
        /// Filter string max number of characters.
        /// </summary>
        public int FilterMaxLength { get { return this.m_FilterMaxLength; } }

        /// <summary>
        /// The maximum days allowed for Historical query.
        /// </summary>
        public int HistoricalDepth { get { return this.m_HistoricalDepth; } }

        /// <summary>
        /// Time zone name of the account's preference, Available only after login.
        /// </summary>
        public string ServerTimeZoneName { get { return this.m_ServerTimeZoneName; } }

        public List<IWireInfo> AllWires { get { return this.m_AllWires; } }

        public List<ITopicCode> AllCodes { get { return this.m_AllCodes; } }

        public object Clone()
        {
            // MemberwiseClone already copies the three scalar fields; only the list fields are
            // replaced below.
            ServerInfo clone = base.MemberwiseClone() as ServerInfo;
            clone.m_AllWires = WireSources.Clone(this.AllWires);
            clone.m_AllCodes = new System.Collections.Generic.List<ITopicCode>();
            // The new list keeps the original order of the codes.
            foreach (ITopicCode code in this.AllCodes)
            {
                clone.m_AllCodes.Add(code.Clone());
            }
            return clone;
        }
    }

}
