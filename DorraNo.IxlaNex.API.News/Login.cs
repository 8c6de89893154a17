/*
 * Performs the login handshake on a channel of its own. LoginAsync asks the MessageMgr for a new
 * message context and sends a LOGIN request on it. OnReply takes the first reply, which Parse
 * turns into the account, the server settings and the wire and topic-code trees. Finish and Cancel
 * both set m_Done, and every callback checks it under m_SyncLock, so nothing is reported after
 * Cancel or a result. On success the context goes on to the caller in LoginEventArgs; when the
 * reply fails or Cancel runs, it is closed.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace DorraNo.IxlaNex.API.News
{
    /// <summary>
    /// Carries a login's outcome to Completed handlers; on failure only ErrMessage and UserToken
    /// are set, and the account, server and context are null.
    /// </summary>
    internal class LoginEventArgs : EventArgs
    {
        public LoginEventArgs(string errMessage, IAccountInfoInternal acctInfo, IServerInfo serverInfo,
            IMessageContext msgContext, object userToken)
        {
            ErrMessage = errMessage;
            AcctInfo = acctInfo;
            ServerInfo = serverInfo;
            MsgContext = msgContext;
            UserToken = userToken;
        }

        /// <summary>
        /// Parse builds its success result with a null message, so a null ErrMessage is what marks
        /// success.
        /// </summary>
        public bool IsError { get { return ErrMessage != null; } }
        public string ErrMessage { get; private set; }
        public IAccountInfoInternal AcctInfo { get; private set; }
        public IServerInfo ServerInfo { get; private set; }
        /// <summary>
        /// The login channel, left open as the session error monitor.
        /// </summary>
        public IMessageContext MsgContext { get; private set; }
        /// <summary>
        /// The token given to LoginAsync, passed back unchanged in both outcomes.
        /// </summary>
        public object UserToken { get; private set; }
    }

    /// <summary>
    /// Logs in on a new channel and reads the account, the server settings, the wires and the
    /// topic codes from the reply. Completed is raised once, on a pool thread, unless cancelled.
    /// </summary>
    internal class Login
    {
        private ConnectionInfo m_CxnInfo;
        private IEventLogger m_Logger;
        private IMessageContext m_Context;
        private object m_UserToken;
        /// <summary>
        /// Once true, every later callback and Cancel return without acting.
        /// </summary>
        private bool m_Done;
        /// <summary>
        /// Taken by the context-creation callback, OnReply and Cancel before they read or change
        /// m_Done and m_Context.
        /// </summary>
        private object m_SyncLock = new object();

        public event EventHandler<LoginEventArgs> Completed;

        public Login(ConnectionInfo cxnInfo, IEventLogger logger)
        {
            m_CxnInfo = cxnInfo;
            m_Logger = logger;
        }

        public void LoginAsync(MessageMgr msgMgr, object userToken)
        {
            m_UserToken = userToken;
            // The delegate runs when the MessageMgr has a context or an error; Cancel may have run
            // meanwhile, so m_Done is checked first under the lock.
            msgMgr.CreateMessageContextAsync(delegate(CreateMessageContextEventArgs x)
            {
                lock (m_SyncLock)
                {
                    if (m_Done)
                    {
                        // A context arriving after Cancel would otherwise stay open with no owner,
                        // so it is closed here and no result is reported.
                        if (x.MessageCxt != null)
                        {
                            x.MessageCxt.Close();
                        }
                        return;
                    }
                    if (x.Error != null)
                    {
                        Finish(new LoginEventArgs(x.Error.Message, null, null, null, m_UserToken));
                        return;
                    }
                    // OnReply is subscribed before the request is sent, so a reply that comes at
                    // once still finds a handler.
                    m_Context = x.MessageCxt;
                    m_Context.NewMessage += OnReply;
                    // The request is a LOGIN line followed by Name=Value lines joined with
                    // newlines; the reply Parse expects uses the same Name=Value shape.
                    string request = string.Format("LOGIN\nUserName={0}\nPassword={1}\nAppName={2}\nAppVersion={3}",
                        m_CxnInfo.UserName, m_CxnInfo.Password, m_CxnInfo.AppName, m_CxnInfo.AppVersion);
                    // A newly constructed AccountInfoInternal goes with the request; the real
                    // account numbers are read later from the reply.
                    m_Context.SendMessage(new AlertControlMessage(new AccountInfoInternal(), request));
                }
            });
        }

        /// <summary>
        /// After a result has been delivered Cancel does nothing, so it never closes the context
        /// handed over in a successful LoginEventArgs.
        /// </summary>
        public void Cancel()
        {
            lock (m_SyncLock)
            {
                if (m_Done)
                {
                    return;
                }
                // Setting m_Done here makes a still-pending creation callback close its new
                // context and makes OnReply ignore a late reply.
                m_Done = true;
                if (m_Context != null)
                {
                    m_Context.NewMessage -= OnReply;
                    m_Context.Close();
                }
            }
        }

        private void OnReply(object sender, InboundMessage e)
        {
            lock (m_SyncLock)
            {
                if (m_Done)
                {
                    return;
                }
                // Only the first reply is read; the handler leaves the context before examining
                // it, so later messages on the channel no longer reach Login.
                m_Context.NewMessage -= OnReply;

                // A transport error skips parsing; a body Parse cannot read also gives null, and
                // both take the failure path.
                LoginEventArgs args = e.Error ? null : Parse(e.Data);
                if (args == null)
                {
                    // The context is closed only on failure; on success it goes to the caller
                    // inside the result.
                    m_Context.Close();
                    // No error flag means Parse failed, giving the invalid-reply text. An error
                    // with null or empty Data gives the network text. Any other error passes its
                    // Data on as the message.
                    string error = !e.Error ? "Invalid login reply."
                        : string.IsNullOrEmpty(e.Data) ? "Network connection failed." : e.Data;
                    args = new LoginEventArgs(error, null, null, null, m_UserToken);
                }
                Finish(args);
            }
        }

        /// <summary>
        /// Called with m_SyncLock held, from the creation callback or OnReply.
        /// </summary>
        private void Finish(LoginEventArgs args)
        {
            m_Done = true;
            m_Logger.LogInfo(ModuleLogID.Trace, args.IsError ? "Login failed: " + args.ErrMessage : "Logged in.");
            // The handler is copied so an unsubscribe between the check and the call cannot leave
            // a null delegate; the pool thread runs it outside the lock.
            EventHandler<LoginEventArgs> copy = Completed;
            if (copy != null)
            {
                MyThreadPool.Execute(delegate(object s) { copy(this, args); });
            }
        }

        /// <summary>
        /// Returns null when the ACCOUNT or SERVER line is missing or malformed.
        /// </summary>
        private LoginEventArgs Parse(string reply)
        {
            // The lists hold each tree's top-level entries, and the dictionaries map a code to its
            // node so later lines can attach to it; the entitled tree has its own dictionary and
            // its own node objects.
            string[] account = null, server = null;
            List<IWireInfo> allWires = new List<IWireInfo>(), entitledWires = new List<IWireInfo>();
            Dictionary<string, WireInfo> known = new Dictionary<string, WireInfo>(), entitled = new Dictionary<string, WireInfo>();
            List<ITopicCode> allCodes = new List<ITopicCode>();
            Dictionary<string, TopicCode> codes = new Dictionary<string, TopicCode>();

            try
            {
                StringReader sr = new StringReader(reply);
                string line;
                while ((line = sr.ReadLine()) != null)
                {
                    // Lines without '=' are skipped, and unknown keys fall through the switch, so
                    // extra lines are ignored.
                    int eq = line.IndexOf('=');
                    if (eq < 0)
                    {
                        continue;
                    }
                    // Only the first '=' splits key from value, so a value may itself contain '='.
                    string value = line.Substring(eq + 1);
                    switch (line.Substring(0, eq))
                    {
                        case "ACCOUNT":
                            // Three space-separated integers, used below in order as the
                            // AccountInfoInternal arguments; a second ACCOUNT line replaces the
                            // first.
                            account = value.Split(' ');
                            break;
                        case "SERVER":
                            // Splitting into at most three parts keeps spaces in the time-zone
                            // name: "SERVER=500 30 Eastern Standard Time" gives 500, 30 and
                            // "Eastern Standard Time".
                            server = value.Split(new char[] { ' ' }, 3);
                            break;
                        case "WIRE":
                            // Eight '|' fields: code, parent code, the five WireInfo strings and
                            // an entitled flag. A line with fewer fields throws
                            // IndexOutOfRangeException, which the catch turns into a failed login.
                            string[] w = value.Split('|');
                            WireInfo wire = new WireInfo(w[0], w[2], w[3], w[4], w[5], w[6]);
                            AddWire(allWires, known, w[1], wire);
                            if (w[7] == "1")
                            {
                                // Entitled wires form a second tree built from clones, so the two
                                // trees never share a node. A service flagged 1 under a wire
                                // flagged 0 lands at the top of the entitled list, since its
                                // parent code is missing from that dictionary.
                                AddWire(entitledWires, entitled, w[1], wire.Clone());
                            }
                            break;
                        case "CODE":
                            // At most three parts, so the description may hold '|'; a code whose
                            // parent has not yet appeared becomes a top-level code.
                            string[] c = value.Split(new char[] { '|' }, 3);
                            TopicCode code = new TopicCode(c[0], c[2]);
                            TopicCode parent;
                            if (codes.TryGetValue(c[1], out parent))
                            {
                                parent.Children.Add(code);
                            }
                            else
                            {
                                allCodes.Add(code);
                            }
                            // The code is registered after it is placed, so one naming itself as
                            // parent is not attached to itself; a repeated code replaces the
                            // earlier one only as the parent for later lines.
                            codes[code.Code] = code;
                            break;
                    }
                }

                // A missing ACCOUNT or SERVER line leaves its array null, and indexing it throws;
                // a non-numeric field makes int.Parse throw. Each case lands in the catch.
                AccountInfoInternal acctInfo = new AccountInfoInternal(int.Parse(account[0]), int.Parse(account[1]),
                    int.Parse(account[2]), entitledWires);
                // The third SERVER part is optional and defaults to an empty time-zone name.
                ServerInfo serverInfo = new ServerInfo(int.Parse(server[0]), int.Parse(server[1]),
                    server.Length > 2 ? server[2] : "", allWires, allCodes);
                return new LoginEventArgs(null, acctInfo, serverInfo, m_Context, m_UserToken);
            }
            catch (Exception ex)
            {
                // The exception is logged and null returned, so OnReply reports the invalid-reply
                // text, not the exception message.
                m_Logger.LogError(ModuleLogID.Error, "Login reply: " + ex.Message);
                return null;
            }
        }

        /// <summary>
        /// A service goes among its wire's children when the wire came before it, else to the top.
        /// </summary>
        private static void AddWire(List<IWireInfo> top, Dictionary<string, WireInfo> known, string parentCode, WireInfo wire)
        {
            // A parent must come before its services in the reply, or the service goes to the top
            // list.
            WireInfo parent;
            if (known.TryGetValue(parentCode, out parent))
            {
                parent.Children.Add(wire);
            }
            else
            {
                top.Add(wire);
            }
            // Registering after placing lets later lines name this wire as their parent; with a
            // repeated code, the later wire becomes that parent.
            known[wire.Code] = wire;
        }
    }
}
