/*
 * Puts the headlines and error of either a historical search result or an alert into one event
 * argument, so a single handler such as FileWriter.HandleHeadlines can take both. It holds the
 * same list object as the source event, not a copy.
 */
namespace DorraNo.IxlaNex.SDK.Samples.Shared
{
    using System;
    using System.Collections.Generic;
    using DorraNo.IxlaNex.API.News;

    public class HeadlineEventArgs : EventArgs
    {
        private List<IHeadline> m_Headlines;
        private Exception m_Error;

        public HeadlineEventArgs(HistoricalSearchCompletedEventArgs e)
        {
            this.m_Headlines = e.Headlines;
            this.m_Error = e.Error;
        }

        public HeadlineEventArgs(AlertEventArgs e)
        {
            this.m_Headlines = e.Headlines;
            this.m_Error = e.Error;
        }

        public List<IHeadline> Headlines
        {
            get
            {
                return this.m_Headlines;
            }
        }

        public Exception Error
        {
            get
            {
                return this.m_Error;
            }
        }
    }
}
