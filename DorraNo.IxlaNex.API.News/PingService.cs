/*
 * Keeps its own message context and sends PING on it at each timer tick, timing every ping with a
 * Stopwatch from send to reply. Start obtains the context asynchronously and then starts the
 * timer. The timer, OnReply and Stop all take m_SyncLock and check m_Stopped, and a non-null
 * m_RoundTrip marks a ping still awaiting its reply. Fail and Stop both end the pinging, but only
 * Fail raises PingFailed and only Stop closes the context. ConnectionStat keeps the count, last
 * and average of round trips under its own lock.
 */
using System;
using System.Diagnostics;
using System.Threading;

namespace DorraNo.IxlaNex.API.News
{
    internal class PingTimeEventArgs : EventArgs
    {
        public PingTimeEventArgs(TimeSpan elapsed)
        {
            Elapsed = elapsed;
        }

        public TimeSpan Elapsed { get; private set; }
    }

    /// <summary>
    /// Pings the server on its own channel at a fixed interval. A reply raises PingCompleted with
    /// the round trip; an error, or no reply before the next ping is due, raises PingFailed once.
    /// Both are raised on a pool thread.
    /// </summary>
    internal class PingService
    {
        /// <summary>
        /// Milliseconds between pings, 30 seconds; since a ping still unanswered at the next tick
        /// counts as timed out, this is also the reply timeout.
        /// </summary>
        private const int PingInterval = 30000;

        private IAccountInfoInternal m_AcctInfo;
        private IEventLogger m_Logger;
        private IMessageContext m_Context;
        private Timer m_Timer;
        /// <summary>
        /// Non-null from sending a ping until its reply arrives.
        /// </summary>
        private Stopwatch m_RoundTrip;
        /// <summary>
        /// Set by Stop and by Fail; nothing in this class clears it, so a stopped service stays
        /// stopped.
        /// </summary>
        private bool m_Stopped;
        private object m_SyncLock = new object();

        public event EventHandler<PingTimeEventArgs> PingCompleted;
        public event EventHandler PingFailed;

        public PingService(IAccountInfoInternal acctInfo, IEventLogger logger)
        {
            m_AcctInfo = acctInfo;
            m_Logger = logger;
        }

        public void Start(MessageMgr msgMgr)
        {
            msgMgr.CreateMessageContextAsync(delegate(CreateMessageContextEventArgs x)
            {
                lock (m_SyncLock)
                {
                    // Stop ran before the context arrived, so the new context is closed here.
                    if (m_Stopped)
                    {
                        if (x.MessageCxt != null)
                        {
                            x.MessageCxt.Close();
                        }
                        return;
                    }
                    if (x.Error != null)
                    {
                        // A failed context creation counts as a ping failure, raising PingFailed
                        // before any ping is sent.
                        Fail();
                        return;
                    }
                    m_Context = x.MessageCxt;
                    m_Context.NewMessage += OnReply;
                    // A due time of 0 sends the first ping at once, then one every PingInterval.
                    m_Timer = new Timer(OnTimer, null, 0, PingInterval);
                }
            });
        }

        /// <summary>
        /// Stop raises no event. If it runs before Start's callback, m_Stopped makes that callback
        /// close its context.
        /// </summary>
        public void Stop()
        {
            lock (m_SyncLock)
            {
                m_Stopped = true;
                if (m_Timer != null)
                {
                    m_Timer.Dispose();
                    m_Timer = null;
                }
                if (m_Context != null)
                {
                    m_Context.NewMessage -= OnReply;
                    m_Context.Close();
                    m_Context = null;
                }
            }
        }

        private void OnTimer(object state)
        {
            lock (m_SyncLock)
            {
                if (m_Stopped)
                {
                    return;
                }
                // Example: a ping sent at 0 s with no reply by the tick at 30 s is reported as
                // timed out.
                if (m_RoundTrip != null)
                {
                    m_Logger.LogError(ModuleLogID.Error, "Ping timed out.");
                    Fail();
                    return;
                }
                // The stopwatch starts just before the send, so the measured round trip includes
                // sending.
                m_RoundTrip = Stopwatch.StartNew();
                m_Context.SendMessage(new AlertControlMessage(m_AcctInfo, "PING"));
            }
        }

        private void OnReply(object sender, InboundMessage e)
        {
            lock (m_SyncLock)
            {
                // Comparing sender with m_Context lets only this service's current context count.
                if (m_Stopped || sender != m_Context)
                {
                    return;
                }
                if (e.Error)
                {
                    m_Logger.LogError(ModuleLogID.Error, "Ping failed: " + e.Data);
                    Fail();
                    return;
                }
                // A reply with no ping outstanding, such as a second reply to one ping, is dropped
                // without an event.
                if (m_RoundTrip == null)
                {
                    return;
                }
                TimeSpan elapsed = m_RoundTrip.Elapsed;
                // Clearing it lets the next tick send a new ping instead of timing out.
                m_RoundTrip = null;
                Raise(PingCompleted, new PingTimeEventArgs(elapsed));
            }
        }

        private void Fail()
        {
            // Fail stops the timer but leaves the context open and subscribed; m_Stopped makes
            // OnReply ignore it until Stop closes it.
            m_Stopped = true;
            if (m_Timer != null)
            {
                m_Timer.Dispose();
                m_Timer = null;
            }
            // Copied so an unsubscribe between the check and the pool call cannot leave a null
            // delegate.
            EventHandler copy = PingFailed;
            if (copy != null)
            {
                MyThreadPool.Execute(delegate(object s) { copy(this, EventArgs.Empty); });
            }
        }

        /// <summary>
        /// The handler comes in as a parameter already read from the event, so the pool delegate
        /// uses that snapshot.
        /// </summary>
        private void Raise(EventHandler<PingTimeEventArgs> handler, PingTimeEventArgs e)
        {
            if (handler != null)
            {
                MyThreadPool.Execute(delegate(object s) { handler(this, e); });
            }
        }
    }

    public interface IConnectionStat
    {
        /// <summary>
        /// Pings answered since the session connected.
        /// </summary>
        int PingCount { get; }
        TimeSpan LastRoundTrip { get; }
        TimeSpan AverageRoundTrip { get; }
    }

    /// <summary>
    /// Round trips of the session's pings; Reset clears them when the pings fail.
    /// </summary>
    internal class ConnectionStat : IConnectionStat
    {
        private int m_Count;
        private TimeSpan m_Last;
        private TimeSpan m_Total;
        private object m_SyncLock = new object();

        public void Update(TimeSpan elapsed)
        {
            lock (m_SyncLock)
            {
                m_Count++;
                m_Last = elapsed;
                m_Total += elapsed;
            }
        }

        public void Reset()
        {
            lock (m_SyncLock)
            {
                // Count, last and total are cleared together under the lock, so no reader sees a
                // count without its matching total.
                m_Count = 0;
                m_Last = m_Total = TimeSpan.Zero;
            }
        }

        /// <summary>
        /// Each getter takes the lock, so a value read reflects a finished Update or Reset.
        /// </summary>
        public int PingCount { get { lock (m_SyncLock) { return m_Count; } } }

        public TimeSpan LastRoundTrip { get { lock (m_SyncLock) { return m_Last; } } }

        public TimeSpan AverageRoundTrip
        {
            // Integer tick division: round trips of 100, 100 and 50 ms total 2,500,000 ticks,
            // averaged to 833,333 ticks, about 83.33 ms. With no pings, zero is returned instead
            // of dividing by zero.
            get { lock (m_SyncLock) { return m_Count == 0 ? TimeSpan.Zero : TimeSpan.FromTicks(m_Total.Ticks / m_Count); } }
        }
    }
}
