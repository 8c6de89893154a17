/*
 * Checks parsing, ID bookkeeping, account filtering, log-level filtering and queue ordering
 * directly on library types, with no connection involved. Wires builds a fresh wire tree for each
 * test: a DJ wire with a DR child, plus an AM wire. The parse tests look headlines up in that
 * tree.
 */
using System;
using System.Collections.Generic;
using Xunit;

namespace DorraNo.IxlaNex.API.News.Tests
{
    /// <summary>
    /// Rules the library's jobs rest on, without a server.
    /// </summary>
    public class RulesTests
    {
        private static List<IWireInfo> Wires()
        {
            // Only DR is nested under DJ, so a headline on DR can only be resolved if its lookup
            // searches children as well as top-level wires.
            WireInfo dj = new WireInfo("DJ", "Dow Jones", "Dow Jones", "News", "DJ", "DJN");
            dj.Children.Add(new WireInfo("DR", "Dow Jones Reuters", "Dow Jones", "Real Time", "DR", "DJR"));
            return new List<IWireInfo> { dj, new WireInfo("AM", "AMC Admin", "AMC", "Admin", "AM", "AM") };
        }

        [Fact]
        public void HeadlineLineIsParsedAndItsWireLookedUpAmongServices()
        {
            // The eleven tab-separated fields are traced through the asserts below: the first
            // timestamp becomes PublishedDateTime, the fifth field becomes Relevance 7, and the
            // last two are the valued ticker and code strings. DR is resolved to its child wire's
            // description and external ID.
            IHeadline hl = Headline.Parse("R1\t20261213101500\t20261213101600\tDR\t7\tIBM beats\tSyn\tIBM\tIBM:9\tEC\tEC:5",
                Wires(), new EventLogger(0));

            Assert.Equal("R1", hl.ResourceID);
            Assert.Equal(new DateTime(2026, 12, 13, 10, 15, 0), hl.PublishedDateTime);
            Assert.Equal(7, hl.Relevance);
            Assert.Equal("IBM:9", hl.ValuedExchangeTickerSymbols);
            Assert.Equal("EC:5", hl.ValuedStoryCodes);
            Assert.Equal("Dow Jones Reuters", hl.WireDescription);
            Assert.Equal("DJR", hl.ExtDisplayWireID);
        }

        /// <summary>
        /// Each line breaks a single rule: the first lacks the eleventh field, the second has a
        /// dashed date, the third has a non-numeric relevance, and the fourth has month 13.
        /// </summary>
        [Theory]
        [InlineData("R1\t20261213101500\t20261213101600\tDR\t7\tIBM beats\tSyn\tIBM\tIBM:9\tEC")]
        [InlineData("R1\t2026-12-13\t20261213101600\tDR\t7\tIBM beats\tSyn\tIBM\tIBM:9\tEC\tEC:5")]
        [InlineData("R1\t20261213101500\t20261213101600\tDR\tx\tIBM beats\tSyn\tIBM\tIBM:9\tEC\tEC:5")]
        [InlineData("R1\t20261313101500\t20261213101600\tDR\t7\tIBM beats\tSyn\tIBM\tIBM:9\tEC\tEC:5")]
        public void MalformedHeadlineLineIsRefused(string line)
        {
            Assert.Null(Headline.Parse(line, Wires(), new EventLogger(0)));
        }

        [Fact]
        public void UpdateCommandIsReadBackByAlertParse()
        {
            // The manager hands out IDs 1 to 10, so ten are available before parsing.
            AlertIDMgr ids = new AlertIDMgr(1, 10);
            // The asserts trace what this profile text yields. The UID is "uid-1" and the filter
            // comes back wrapped in parentheses. The alert is inactive, and it takes ID 7 from the
            // manager, so the count drops from 10 to 9 and borrowing 7 again fails.
            Alert a = Alert.Parse("&2 |IBM OR MSFT| !!7|I 0 0 (A1 H1 B7 R+ [ DJDR \"uid-1\" I", ids, new AccountInfoInternal(),
                new EventLogger(0), Wires(), new MessageMgr(new EventLogger(0)));

            Assert.Equal("uid-1", a.UID);
            Assert.Equal("(IBM OR MSFT)", a.FilterString);
            Assert.Equal(2u, a.IntersetLevel);
            Assert.True(a.BackFillEnabled && a.ShowAll && a.SuppressHLineOnly && a.Include);
            Assert.Equal("DJDR", a.WireCodes);
            Assert.Equal(MetaDataType.TickerOnly, a.MetaData);
            Assert.Equal(0, a.Relevance);
            Assert.Equal(AlertState.Inactive, a.State);
            Assert.Equal(9, ids.StillAvailableCount);
            Assert.False(ids.BorrowID(7));
        }

        [Fact]
        public void ParseOfAProfileBeyondTheQuotaGivesNullAndKeepsTheQuota()
        {
            // With only IDs 1 and 2, a profile beyond that quota yields null rather than an alert.
            // Nothing is borrowed, so the count stays at 2.
            AlertIDMgr ids = new AlertIDMgr(1, 2);
            Assert.Null(Alert.Parse("&1 * !3| 0 0 ] AM \"u\" A", ids, new AccountInfoInternal(),
                new EventLogger(0), Wires(), new MessageMgr(new EventLogger(0))));
            Assert.Equal(2, ids.StillAvailableCount);
        }

        [Fact]
        public void AlertIDsAreUsedUpAndFreed()
        {
            // IDs come out lowest first. Once both are taken, InvalidProfileID is returned instead
            // of throwing. A returned ID is handed out again, and asking for 3 fails because it
            // lies outside 1 to 2.
            AlertIDMgr ids = new AlertIDMgr(1, 2);
            Assert.Equal(1, ids.BorrowID());
            Assert.Equal(2, ids.BorrowID());
            Assert.Equal(AlertIDMgr.InvalidProfileID, ids.BorrowID());
            Assert.Equal(0, ids.StillAvailableCount);

            ids.ReturnID(1);
            Assert.Equal(1, ids.StillAvailableCount);
            Assert.Equal(1, ids.BorrowID());
            Assert.False(ids.BorrowID(3));
        }

        [Fact]
        public void AccountInfoDropsTheAdminWireAndRepeatedCodes()
        {
            List<IWireInfo> wires = Wires();
            // A second DJ entry with a different description checks that the first code wins.
            wires.Add(new WireInfo("DJ", "Dow Jones again", "Dow Jones", "News", "DJ", "DJN"));
            AccountInfoInternal acct = new AccountInfoInternal(1001, 1, 30, wires);

            // The public list drops the AM wire and the repeated DJ, leaving only the first DJ.
            // The internal list keeps three entries.
            Assert.Single(acct.EntitledWires);
            Assert.Equal("Dow Jones", acct.EntitledWires[0].Description);
            Assert.Equal(3, acct.EntitledWiresInternal.Count);
        }

        [Fact]
        public void LoggerPassesOnlyLevelsUpToLogLvl()
        {
            LogLines log = new LogLines();
            // The leading "3" in each expected line matches the number passed here.
            EventLogger logger = new EventLogger(3);
            logger.Listener = log;

            // Under the logger's starting level even this error is dropped, so "before" never
            // reaches the listener.
            logger.LogError(ModuleLogID.Error, "before");
            logger.LogLvl = LogLevel.Warning;
            // At Warning, the error passes but the info line below does not. After switching to
            // All, the verbose line passes too.
            logger.LogError(ModuleLogID.Error, "error");
            logger.LogInfo(ModuleLogID.Trace, "info");
            logger.LogLvl = LogLevel.All;
            logger.LogVerbose(ModuleLogID.Trace, "verbose");

            Assert.Equal("3 Error error", log.Lines.Take());
            Assert.Equal("3 All verbose", log.Lines.Take());
            // A zero-timeout TryTake proves that no third line was written.
            Assert.False(log.Lines.TryTake(0));
        }

        [Fact]
        public void TaskQueueRunsPostedWorkInOrderAndNeverInline()
        {
            TaskQueue queue = new TaskQueue();
            List<int> order = new List<int>();
            int poster = System.Threading.Thread.CurrentThread.ManagedThreadId;
            bool inline = false;
            System.Threading.ManualResetEvent done = new System.Threading.ManualResetEvent(false);
            // Fifty posts give the ordering check enough work to catch a reordering, and the last
            // item signals completion.
            for (int i = 0; i < 50; i++)
            {
                // A copy is taken per iteration so that each closure records its own index and not
                // the loop variable's final value.
                int n = i;
                queue.Post(s =>
                {
                    // Any item that runs on the posting thread sets inline, because it would have
                    // executed synchronously.
                    inline |= System.Threading.Thread.CurrentThread.ManagedThreadId == poster;
                    order.Add(n);
                    if (n == 49) done.Set();
                });
            }
            // The wait is bounded at five seconds so that a stalled queue fails the test instead
            // of hanging it.
            Assert.True(done.WaitOne(5000));
            Assert.False(inline);
            Assert.Equal(50, order.Count);
            for (int i = 0; i < 50; i++) Assert.Equal(i, order[i]);
        }
    }
}
