/*
 * Turns one tab-separated headline line from the server into an IHeadline, whose values callers
 * can read but not change. Parse splits the line and rejects it when the field count, either date
 * or the relevance does not parse. It then copies the text fields by position. Finally it looks
 * the wire code up among the account's entitled wires to fill the two wire fields that the line
 * itself does not carry.
 */
using System;
using System.Collections.Generic;

namespace DorraNo.IxlaNex.API.News
{
    public interface IHeadline
    {
        string ResourceID { get; }
        DateTime PublishedDateTime { get; }
        DateTime DisplayDateTime { get; }
        string WireCode { get; }
        string WireDescription { get; }
        string ExtDisplayWireID { get; }
        int Relevance { get; }
        string HeadlineText { get; }
        string Synopsis { get; }
        string ExchangeTickerSymbols { get; }
        string ValuedExchangeTickerSymbols { get; }
        string StoryCodes { get; }
        string ValuedStoryCodes { get; }
    }

    /// <summary>
    /// One headline line of an alert or search reply: eleven tab-separated fields.
    /// </summary>
    internal class Headline : IHeadline
    {
        /// <summary>
        /// Split keeps empty fields. A line with one trailing tab therefore yields twelve fields
        /// and is rejected, while a line with an empty synopsis still counts eleven.
        /// </summary>
        private const int FieldCount = 11;

        public string ResourceID { get; private set; }
        public DateTime PublishedDateTime { get; private set; }
        public DateTime DisplayDateTime { get; private set; }
        public string WireCode { get; private set; }
        public string WireDescription { get; private set; }
        public string ExtDisplayWireID { get; private set; }
        public int Relevance { get; private set; }
        public string HeadlineText { get; private set; }
        public string Synopsis { get; private set; }
        public string ExchangeTickerSymbols { get; private set; }
        public string ValuedExchangeTickerSymbols { get; private set; }
        public string StoryCodes { get; private set; }
        public string ValuedStoryCodes { get; private set; }

        /// <summary>
        /// Returns null for a line with another field count, a bad date or a bad relevance. The
        /// wire's description and external display ID come from the entitled wires, empty when
        /// the wire is not among them.
        /// </summary>
        public static IHeadline Parse(string line, List<IWireInfo> entitledWires, IEventLogger logger)
        {
            string[] fields = line.Split('\t');
            DateTime published, display;
            int relevance;
            // Field positions are: 0 resource ID, 1 published time, 2 display time, 3 wire code, 4
            // relevance, 5 headline text, 6 synopsis, 7 and 8 ticker lists, 9 and 10 story code
            // lists.
            if (fields.Length != FieldCount
                || !DateTimeHelper.TryParse(fields[1], out published)
                || !DateTimeHelper.TryParse(fields[2], out display)
                || !int.TryParse(fields[4], out relevance))
            {
                return null;
            }

            Headline hl = new Headline();
            hl.ResourceID = fields[0];
            hl.PublishedDateTime = published;
            hl.DisplayDateTime = display;
            hl.WireCode = fields[3];
            hl.Relevance = relevance;
            hl.HeadlineText = fields[5];
            hl.Synopsis = fields[6];
            hl.ExchangeTickerSymbols = fields[7];
            hl.ValuedExchangeTickerSymbols = fields[8];
            hl.StoryCodes = fields[9];
            hl.ValuedStoryCodes = fields[10];

            IWireInfo wire;
            // Both wire fields become empty strings, never null, when the wire code has no match,
            // so callers can show them as they are.
            bool found = WireSources.FindWireInfo(entitledWires, hl.WireCode, out wire);
            hl.WireDescription = found ? wire.Description : "";
            hl.ExtDisplayWireID = found ? wire.ExtDisplayCode : "";
            return hl;
        }
    }
}
