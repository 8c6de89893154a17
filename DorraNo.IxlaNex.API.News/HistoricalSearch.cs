/*
 * Runs paged archive searches over one request channel. StartAsync turns the current settings into
 * a fixed query text and posts it to the task queue, which resets the delivered count and sends
 * the first page. StartNextPageAsync resends that same text with a larger skip. Each reply reaches
 * OnReply on the queue, which parses the headlines, advances the skip and records whether the
 * server has more. It then raises Completed on a pool thread. Settings changed after StartAsync
 * take effect only at the next StartAsync.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace DorraNo.IxlaNex.API.News
{
    public class HistoricalSearchCompletedEventArgs : EventArgs
    {
        internal HistoricalSearchCompletedEventArgs(Exception error, List<IHeadline> headlines, object userToken)
        {
            Error = error;
            Headlines = headlines;
            UserToken = userToken;
        }

        public Exception Error { get; private set; }

        /// <summary>
        /// The headlines of this page, newest first; empty on error.
        /// </summary>
        public List<IHeadline> Headlines { get; private set; }

        public object UserToken { get; private set; }
    }

    /// <summary>
    /// A search of the story archive, delivered a page of at most HeadlineLimit headlines at a
    /// time. The time mode is the last one set: Since, Before, Range or all history.
    /// </summary>
    public interface IHistoricalSearch : IDisposable
    {
        event EventHandler<HistoricalSearchCompletedEventArgs> Completed;
        string Name { get; set; }
        string FilterString { get; set; }
        bool SuppressHLineOnly { get; set; }
        uint HeadlineLimit { get; set; }
        MetaDataType MetaData { get; set; }
        int Relevance { get; set; }
        bool IsSince { get; }
        DateTime Since { get; set; }
        bool IsBefore { get; }
        DateTime Before { get; set; }
        bool IsInRange { get; }
        void GetRange(out DateTime start, out DateTime end);
        void Range(DateTime start, DateTime end);
        void ResetToAllHistory();
        bool Include { get; }
        string WireCodes { get; }
        void IncludeWireCodes(string wireCodes);
        void ExcludeWireCodes(string wireCodes);
        void StartAsync(object userToken);
        void StartNextPageAsync(object userToken);
        bool IsNextPageAvailable { get; }
    }

    internal class HistoricalSearchImp : ChannelRequest, IHistoricalSearch
    {
        private const string DateFormat = "yyyyMMddHHmm";

        private List<IWireInfo> m_EntitledWires;
        private bool m_IsSince, m_IsBefore;
        private DateTime m_Since, m_Before;
        private string m_Query;
        /// <summary>
        /// Counts every headline line received since the last StartAsync, parsed or not, and
        /// becomes the Skip value of the next page. For example, after a first page of 100 lines
        /// the next request carries Skip=100.
        /// </summary>
        private int m_Delivered;
        /// <summary>
        /// Replaced by each page request and handed to Completed with the next reply.
        /// </summary>
        private object m_UserToken;

        public event EventHandler<HistoricalSearchCompletedEventArgs> Completed;

        public HistoricalSearchImp(IAccountInfoInternal acctInfo, IEventLogger logger, List<IWireInfo> entitledWires, MessageMgr msgMgr)
            : base(acctInfo, logger, msgMgr)
        {
            m_EntitledWires = entitledWires;
            // The defaults are filter text "*", 100 headlines per page, tickers and codes,
            // relevance -1, no wire list, and all history, since neither time flag is set.
            Name = "";
            FilterString = "*";
            HeadlineLimit = 100;
            MetaData = MetaDataType.TickersAndCodes;
            Relevance = -1;
            WireCodes = "";
        }

        public string Name { get; set; }
        public string FilterString { get; set; }
        public bool SuppressHLineOnly { get; set; }
        public uint HeadlineLimit { get; set; }
        public MetaDataType MetaData { get; set; }
        public int Relevance { get; set; }
        public bool Include { get; private set; }
        public string WireCodes { get; private set; }
        public bool IsNextPageAvailable { get; private set; }

        /// <summary>
        /// The two flags encode the mode: Since alone, Before alone, both for a range, neither for
        /// all history. Each setter below clears the other flag, so only Range sets both.
        /// </summary>
        public bool IsSince { get { return m_IsSince && !m_IsBefore; } }
        public bool IsBefore { get { return m_IsBefore && !m_IsSince; } }
        public bool IsInRange { get { return m_IsSince && m_IsBefore; } }

        public DateTime Since
        {
            get { return m_Since; }
            set { m_Since = value; m_IsSince = true; m_IsBefore = false; }
        }

        public DateTime Before
        {
            get { return m_Before; }
            set { m_Before = value; m_IsBefore = true; m_IsSince = false; }
        }

        public void Range(DateTime start, DateTime end)
        {
            m_Since = start;
            m_Before = end;
            m_IsSince = m_IsBefore = true;
        }

        public void GetRange(out DateTime start, out DateTime end)
        {
            start = m_Since;
            end = m_Before;
        }

        /// <summary>
        /// Only the flags are cleared. The stored times stay and are still returned by Since,
        /// Before and GetRange, but they are no longer sent.
        /// </summary>
        public void ResetToAllHistory()
        {
            m_IsSince = m_IsBefore = false;
        }

        public void IncludeWireCodes(string wireCodes)
        {
            Include = true;
            WireCodes = wireCodes;
        }

        public void ExcludeWireCodes(string wireCodes)
        {
            Include = false;
            WireCodes = wireCodes;
        }

        public void StartAsync(object userToken)
        {
            StringBuilder query = new StringBuilder("SEARCH");
            query.Append("\nFilter=").Append(FilterString);
            query.Append("\nLimit=").Append(HeadlineLimit);
            // The raw flags are tested, so in range mode both a Since and a Before line are sent.
            // Times are written to the minute, and seconds are dropped.
            if (m_IsSince)
            {
                query.Append("\nSince=").Append(m_Since.ToString(DateFormat));
            }
            if (m_IsBefore)
            {
                query.Append("\nBefore=").Append(m_Before.ToString(DateFormat));
            }
            if (!string.IsNullOrEmpty(WireCodes))
            {
                // The wire list goes out prefixed with + to include or - to exclude. With no codes
                // set, no Wires line is sent and the include flag has no effect.
                query.Append("\nWires=").Append(Include ? "+" : "-").Append(WireCodes);
            }
            query.Append("\nMetaData=").Append((int)MetaData);
            query.Append("\nRelevance=").Append(Relevance);
            query.Append("\nSuppressHLineOnly=").Append(SuppressHLineOnly ? 1 : 0);

            // The text is built on the caller's thread. m_Query and m_Delivered change only inside
            // the posted work, which keeps them on the task queue alongside the replies.
            string text = query.ToString();
            m_TaskQueue.Post(delegate(object s)
            {
                m_Query = text;
                m_Delivered = 0;
                SendPage(userToken);
            });
        }

        /// <summary>
        /// Asks for the page after the headlines delivered so far for the last query.
        /// </summary>
        public void StartNextPageAsync(object userToken)
        {
            m_TaskQueue.Post(delegate(object s)
            {
                SendPage(userToken);
            });
        }

        private void SendPage(object userToken)
        {
            m_UserToken = userToken;
            // Without a prior StartAsync there is no query, so a next-page request fails at once
            // instead of sending.
            Exception error = m_Query == null ? new InvalidOperationException("No search was started.")
                : Send(m_Query + "\nSkip=" + m_Delivered);
            // A failure from Send, such as disposal or no login, is also passed to OnReply with no
            // message, so Completed is raised either way.
            if (error != null)
            {
                OnReply(null, error);
            }
        }

        protected override void OnReply(InboundMessage e, Exception error)
        {
            List<IHeadline> headlines = new List<IHeadline>();
            if (error == null)
            {
                StringReader sr = new StringReader(e.Data);
                // The first reply line is a flag, and only MORE=1 marks another page. Every later
                // line is a headline.
                IsNextPageAvailable = sr.ReadLine() == "MORE=1";
                string line;
                while ((line = sr.ReadLine()) != null)
                {
                    // The line is counted before parsing, so a rejected line still advances the
                    // skip and is not requested again.
                    m_Delivered++;
                    IHeadline hl = Headline.Parse(line, m_EntitledWires, m_Logger);
                    if (hl == null)
                    {
                        m_Logger.LogError(ModuleLogID.HeadlineError, "Headline parsing error: " + line);
                        continue;
                    }
                    headlines.Add(hl);
                }
            }
            else
            {
                // After an error no further page is reported, and the handler gets an empty list,
                // not null.
                IsNextPageAvailable = false;
            }
            Raise(Completed, new HistoricalSearchCompletedEventArgs(error, headlines, m_UserToken));
        }

        public override string ToString()
        {
            // Name also identifies the object in the ObjectDisposedException that Send returns.
            return Name;
        }
    }
}
