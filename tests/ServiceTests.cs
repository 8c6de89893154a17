/*
 * Exercises alert storage, streaming, busy refusals, retrieval errors, paged search, story reads
 * and code-list lookup through sessions connected to the StandIn server or to a FakeServer. Every
 * asynchronous completion is pushed into a BlockingQueue, and the test blocks on Take. This turns
 * callbacks into sequential asserts and lets each test check which callback received which result.
 * RetrievedAlertMgr and Update are shared helpers, and SessionTests also uses RetrievedAlertMgr.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Xunit;

namespace DorraNo.IxlaNex.API.News.Tests
{
    /// <summary>
    /// Alerts, searches, story reads and the code list, through a logged-in session of the
    /// stand-in.
    /// </summary>
    public class ServiceTests
    {
        /// <summary>
        /// Retrieves the session's alerts once and fails the calling test if retrieval reports an
        /// error. It hands back the manager together with the retrieved list, and every test
        /// retrieves before it creates an alert.
        /// </summary>
        internal static IAlertMgr RetrievedAlertMgr(IxlaNexSession session, out List<IAlert> alerts)
        {
            IAlertMgr mgr = session.GetAlertMgr();
            BlockingQueue<AlertMgrRetrievalCompletedEventArgs> done = new BlockingQueue<AlertMgrRetrievalCompletedEventArgs>();
            mgr.RetrieveAsync(null, (s, e) => done.Add(e));
            AlertMgrRetrievalCompletedEventArgs r = done.Take();
            Assert.Null(r.Error);
            alerts = r.Alerts;
            return mgr;
        }

        /// <summary>
        /// Returns the update's error, or null when the update succeeded, so callers can assert on
        /// the outcome in one line.
        /// </summary>
        internal static Exception Update(IAlert alert)
        {
            BlockingQueue<UpdateCompletedEventArgs> done = new BlockingQueue<UpdateCompletedEventArgs>();
            alert.UpdateAsync(null, (s, e) => done.Add(e));
            return done.Take().Error;
        }

        [Fact]
        public void AlertIsStoredSuspendedRetrievedAgainAndDeleted()
        {
            using (StandIn server = new StandIn())
            {
                IxlaNexSession first = server.Connect();
                List<IAlert> alerts;
                IAlertMgr mgr = RetrievedAlertMgr(first, out alerts);
                Assert.Empty(alerts);
                // The StandIn account allows five alerts.
                Assert.Equal(5, mgr.TotalAllowed);

                IAlert alert = mgr.CreateAlertObject("Alert For Demo");
                // Three hundred characters exceed the server's filter limit of 256, so the update
                // fails before anything is stored.
                alert.FilterString = new string('x', 300);
                Assert.Equal("Filter string is too long.", Assert.IsType<QueryErrorException>(Update(alert)).Message);

                alert.FilterString = "IBM OR (MSFT)";
                alert.Relevance = 3;
                alert.IncludeWireCodes("DJRT");
                // Including DJRT also sets Include, and the second session checks that both
                // survive the reload.
                Assert.Null(Update(alert));
                BlockingQueue<SuspendCompletedEventArgs> suspended = new BlockingQueue<SuspendCompletedEventArgs>();
                alert.SuspendAsync(null, (s, e) => suspended.Add(e));
                Assert.Null(suspended.Take().Error);
                // Stopping the first session and opening a second proves that the alert was kept
                // by the server and not only in the first manager's memory.
                first.Stop();

                IxlaNexSession second = server.Connect();
                mgr = RetrievedAlertMgr(second, out alerts);
                IAlert again = Assert.Single(alerts);
                Assert.Equal("Alert For Demo", again.UID);
                Assert.Equal("IBM OR (MSFT)", again.FilterString);
                Assert.Equal(3, again.Relevance);
                Assert.True(again.Include);
                Assert.Equal("DJRT", again.WireCodes);
                // Suspending before the stop leaves the reloaded alert Inactive.
                Assert.Equal(AlertState.Inactive, again.State);

                BlockingQueue<DeleteCompletedEventArgs> deleted = new BlockingQueue<DeleteCompletedEventArgs>();
                again.DeleteAsync(null, (s, e) => deleted.Add(e));
                Assert.Null(deleted.Take().Error);
                // After a successful delete, the manager no longer knows the UID.
                Assert.Null(mgr.GetAlertObjectByUID("Alert For Demo"));
                second.Stop();
            }
        }

        [Fact]
        public void StreamingAlertBackfillsThenDrainsAPublishedStory()
        {
            using (StandIn server = new StandIn())
            {
                IxlaNexSession session = server.Connect();
                List<IAlert> alerts;
                IAlert alert = RetrievedAlertMgr(session, out alerts).CreateAlertObject("Streamer");
                alert.FilterString = "IBM";
                // With backfill enabled, the first AlertReady after starting carries matching past
                // headlines before any live story arrives.
                alert.BackFillEnabled = true;
                BlockingQueue<AlertEventArgs> ready = new BlockingQueue<AlertEventArgs>();
                alert.AlertReady += (s, e) => ready.Add(e);

                alert.StartStreamingAsync(null);
                AlertEventArgs backfill = ready.Take();
                Assert.Null(backfill.Error);
                Assert.Contains(backfill.Headlines, h => h.ResourceID == "ST1001");
                // Every backfilled headline must mention IBM in its tickers or its text, which
                // shows that the filter was applied to the backfill.
                Assert.All(backfill.Headlines, h => Assert.Contains("IBM", h.ExchangeTickerSymbols + " " + h.HeadlineText));
                Assert.Equal(AlertState.Streaming, alert.State);

                // Only the first published story matches the IBM filter. The second one tests that
                // non-matching live stories are kept out of the drain.
                server.Publish("STORY|NEW1|0|DN|5|IBM opens a new lab|A lab.|IBM:9|TEC:5||The lab opens today.");
                server.Publish("STORY|NEW2|0|DN|5|Oil rises again|Oil.|XOM:9|OIL:5||Oil rose.");
                // The pause gives the server time to deliver both stories before the drain is
                // forced.
                System.Threading.Thread.Sleep(500);
                ((Alert)alert).SendDrainMessage();
                AlertEventArgs drained = ready.Take();
                Assert.Equal(new[] { "NEW1" }, drained.Headlines.Select(h => h.ResourceID));
                // The published value "TEC:5" surfaces as the bare code "TEC".
                Assert.Equal("TEC", drained.Headlines[0].StoryCodes);

                alert.StopStreaming();
                session.Stop();
            }
        }

        /// <summary>
        /// Calls made while another is pending, or on a deleted alert, are refused to their own
        /// caller, and the pending call still completes to its own.
        /// </summary>
        [Fact]
        public void RefusedAlertCallsTellTheirCallerAndLeaveThePendingOneItsCallback()
        {
            using (StandIn server = new StandIn())
            {
                IxlaNexSession session = server.Connect();
                List<IAlert> alerts;
                IAlert alert = RetrievedAlertMgr(session, out alerts).CreateAlertObject("Twice");
                BlockingQueue<AlertEventArgs> ready = new BlockingQueue<AlertEventArgs>();
                alert.AlertReady += (s, e) => ready.Add(e);
                BlockingQueue<AlertStateChangedEventArgs> states = new BlockingQueue<AlertStateChangedEventArgs>();
                alert.StateChanged += (s, e) => states.Add(e);

                BlockingQueue<UpdateCompletedEventArgs> update = new BlockingQueue<UpdateCompletedEventArgs>();
                BlockingQueue<UpdateCompletedEventArgs> refusedUpdate = new BlockingQueue<UpdateCompletedEventArgs>();
                // The second UpdateAsync arrives while the first is pending. Its callback gets
                // BusyException, and the first still completes to its own callback.
                alert.UpdateAsync(null, (s, e) => update.Add(e));
                alert.UpdateAsync(null, (s, e) => refusedUpdate.Add(e));
                Assert.IsType<BusyException>(refusedUpdate.Take().Error);
                Assert.Null(update.Take().Error);

                alert.UpdateAsync(null, (s, e) => update.Add(e));
                // A start requested during a pending update is refused through AlertReady, because
                // StartStreamingAsync has no callback of its own.
                alert.StartStreamingAsync(null);
                Assert.IsType<BusyException>(ready.Take().Error);
                Assert.Null(update.Take().Error);

                // The profile is on the server and unchanged, so it streams at once.
                alert.StartStreamingAsync(null);
                Assert.Equal(AlertState.Streaming, states.Take().NewState);
                alert.StopStreaming();

                BlockingQueue<DeleteCompletedEventArgs> delete = new BlockingQueue<DeleteCompletedEventArgs>();
                BlockingQueue<DeleteCompletedEventArgs> refusedDelete = new BlockingQueue<DeleteCompletedEventArgs>();
                // The same busy rule holds for delete: the second call is refused and the first
                // completes.
                alert.DeleteAsync(null, (s, e) => delete.Add(e));
                alert.DeleteAsync(null, (s, e) => refusedDelete.Add(e));
                Assert.IsType<BusyException>(refusedDelete.Take().Error);
                Assert.Null(delete.Take().Error);

                // Once the alert is deleted, starting it reports ObjectDisposedException through
                // AlertReady.
                alert.StartStreamingAsync(null);
                Assert.IsType<ObjectDisposedException>(ready.Take().Error);
                session.Stop();
            }
        }

        /// <summary>
        /// A server of the test's own gives a retrieval reply the library cannot read.
        /// </summary>
        [Fact]
        public void RetrievalRefusesASecondCallWhileBusyAndAsksAgainAfterAnUnreadableReply()
        {
            // The server gets the unreadable reply first and the readable one second. A retrieval
            // that failed can therefore be tried again and succeed.
            System.Collections.Concurrent.ConcurrentQueue<string> replies = new System.Collections.Concurrent.ConcurrentQueue<string>(
                new[] { "MAX=five", "MAX=5\n&1 IBM !1| 0 0 \"kept\" A" });
            // Declared outside the lambda so that TryDequeue has an out target.
            string reply;
            // The handler answers only the text "!1024", each time with the next queued reply, and
            // answers nothing else.
            using (FakeServer fake = new FakeServer(t => t == "!1024" && replies.TryDequeue(out reply) ? reply : null))
            {
                BlockingQueue<ConnectionStatusChangedEventArgs> status;
                IxlaNexSession session = StandIn.Open(fake.Cxn(), out status);
                Assert.Null(status.Take().Error);
                IAlertMgr mgr = session.GetAlertMgr();
                BlockingQueue<AlertMgrRetrievalCompletedEventArgs> first = new BlockingQueue<AlertMgrRetrievalCompletedEventArgs>();
                BlockingQueue<AlertMgrRetrievalCompletedEventArgs> second = new BlockingQueue<AlertMgrRetrievalCompletedEventArgs>();

                mgr.RetrieveAsync(null, (s, e) => first.Add(e));
                mgr.RetrieveAsync(null, (s, e) => second.Add(e));
                // The overlapping second call is refused at once, while the first call fails with
                // FormatException because "five" is not a number.
                Assert.IsType<BusyException>(second.Take().Error);
                Assert.IsType<FormatException>(first.Take().Error);

                // The third call takes the second reply, and the single profile in it is read back
                // with UID "kept".
                mgr.RetrieveAsync(null, (s, e) => first.Add(e));
                AlertMgrRetrievalCompletedEventArgs again = first.Take();
                Assert.Null(again.Error);
                Assert.Equal("kept", Assert.Single(again.Alerts).UID);
                session.Stop();
            }
        }

        [Fact]
        public void SearchPagesThroughASinceWindowNewestFirst()
        {
            using (StandIn server = new StandIn())
            {
                IxlaNexSession session = server.Connect();
                IHistoricalSearch search = session.CreateHistoricalSearch();
                BlockingQueue<HistoricalSearchCompletedEventArgs> pages = new BlockingQueue<HistoricalSearchCompletedEventArgs>();
                search.Completed += (s, e) => pages.Add(e);
                search.FilterString = "IBM";
                // With two headlines per page, the five matches in the six-hour window arrive as
                // pages of 2, 2 and 1.
                search.HeadlineLimit = 2;
                search.Since = DateTime.Now.AddHours(-6);

                List<string> found = new List<string>();
                List<int> sizes = new List<int>();
                search.StartAsync(null);
                while (true)
                {
                    HistoricalSearchCompletedEventArgs page = pages.Take();
                    Assert.Null(page.Error);
                    sizes.Add(page.Headlines.Count);
                    found.AddRange(page.Headlines.Select(h => h.ResourceID));
                    // The last page clears IsNextPageAvailable, which ends the loop.
                    if (!search.IsNextPageAvailable) break;
                    search.StartNextPageAsync(null);
                }

                Assert.Equal(new[] { 2, 2, 1 }, sizes);
                // The list gives the expected order of resource IDs across all pages.
                Assert.Equal(new[] { "ST1001", "ST1036", "ST1006", "ST1012", "ST1019" }, found);
                search.Dispose();
                session.Stop();
            }
        }

        [Fact]
        public void StoryIsReadWithItsChainAndAnUnknownStyleSheetIsRefused()
        {
            using (StandIn server = new StandIn())
            {
                IxlaNexSession session = server.Connect();
                IStoryRead read = session.CreateStoryRead();
                BlockingQueue<StoryReadCompletedEventArgs> done = new BlockingQueue<StoryReadCompletedEventArgs>();
                read.Completed += (s, e) => done.Add(e);

                read.ResourceID = "ST1001";
                read.StyleSheet = "xmlnews";
                // ShowChain returns the requested story together with its chain.
                read.ShowChain = true;
                read.StartReadAsync(null);
                StoryReadCompletedEventArgs story = done.Take();
                Assert.Null(story.Error);
                // Splitting on "</story>" gives one more piece than there are closing tags, so
                // subtracting one counts three stories.
                Assert.Equal(3, story.Content.Split(new[] { "</story>" }, StringSplitOptions.None).Length - 1);
                Assert.Contains("<headline>IBM earnings beat estimates on software growth</headline>", story.Content);
                // Busy is already cleared by the time Completed is raised.
                Assert.False(read.Busy);

                read.StyleSheet = "FANCY";
                read.StartReadAsync(null);
                // The unknown sheet is refused with QueryErrorException, and its message names the
                // sheet.
                Assert.Equal("Unknown style sheet: FANCY.", Assert.IsType<QueryErrorException>(done.Take().Error).Message);
                read.Dispose();
                session.Stop();
            }
        }

        [Fact]
        public void CodeListLookupDeliversTheServersTopicCodes()
        {
            using (StandIn server = new StandIn())
            {
                LogLines log = new LogLines();
                IxlaNexSession session = server.Connect(log);
                // The level is raised to All so that the handler's exception is logged and the
                // loop below can find it.
                session.EventLoggerConfig.LogLvl = LogLevel.All;
                ICodeListLookup lookup = session.CreateCodeListLookup();
                BlockingQueue<CodeListEventArgs> done = new BlockingQueue<CodeListEventArgs>();
                lookup.Completed += (s, e) => done.Add(e);
                // The throwing handler is added after the collecting one. The asserts show that
                // its exception neither stops delivery to the first handler nor ends the session.
                lookup.Completed += (s, e) => { throw new InvalidOperationException("handler fault"); };

                lookup.LookupAsync("token");
                CodeListEventArgs e1 = done.Take();
                // The token passed to LookupAsync comes back unchanged in the event arguments.
                Assert.Equal("token", e1.UserToken);
                Assert.Contains(e1.CodeList.Find(c => c.Code == "TEC").Children, c => c.Code == "SEM");
                // Log lines are read until the handler's exception appears. Take blocks, so the
                // test waits here until that line is written.
                while (!log.Lines.Take().Contains("handler fault")) { }
                session.Stop();
            }
        }
    }
}
