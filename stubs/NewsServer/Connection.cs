// Stand-in for the news server, written from shared/PROTOCOL.md; it is not the real server.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Text;
using DorraNo.IxlaNex.API.News;

namespace DorraNo.IxlaNex.Stubs.NewsServer
{
    /// <summary>
    /// One client connection, read on its own thread. Requests are handled while holding the
    /// shared lock; replies go back on the request's channel with its account number.
    /// </summary>
    internal class Connection
    {
        private const int MaxBackfill = 20;

        private ServerState m_State;
        private NewsData m_Data;
        private TcpClient m_Client;
        private NetworkStream m_Stream;
        private object m_SendLock = new object();
        private string m_Peer;

        /// <summary>
        /// Null until a login succeeds, and again once the session is forgotten.
        /// </summary>
        private Account m_Account;
        private int m_LoginChannel;

        public Connection(ServerState state, TcpClient client)
        {
            m_State = state;
            m_Data = state.Data;
            m_Client = client;
            m_Stream = client.GetStream();
            m_Peer = client.Client.RemoteEndPoint.ToString();
        }

        public void Run()
        {
            Console.WriteLine("{0}: connected", m_Peer);
            try
            {
                byte[] head = new byte[QuipHeader.HeaderLength];
                while (ReadFully(head))
                {
                    QuipHeader header = QuipHeader.Create(head, head.Length);
                    if (header == null)
                    {
                        Console.WriteLine("{0}: bad frame header, closing", m_Peer);
                        break;
                    }

                    byte[] payload = new byte[header.PayloadLength];
                    if (!ReadFully(payload))
                    {
                        break;
                    }

                    string text = Encoding.UTF8.GetString(payload).TrimEnd('\0');
                    if (header.SpecialFlag && text == "K")
                    {
                        Console.WriteLine("{0}: shutdown", m_Peer);
                        break;
                    }

                    lock (m_State.Lock)
                    {
                        try
                        {
                            Handle(header, text);
                        }
                        catch (FormatException)
                        {
                            ReplyError(header, "Bad request.");
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                if (!(ex is IOException || ex is SocketException || ex is ObjectDisposedException))
                {
                    Console.WriteLine("{0}: {1}", m_Peer, ex);
                }
            }
            finally
            {
                lock (m_State.Lock)
                {
                    EndSession();
                }
                m_Client.Close();
                Console.WriteLine("{0}: closed", m_Peer);
            }
        }

        private bool ReadFully(byte[] buffer)
        {
            int got = 0;
            while (got < buffer.Length)
            {
                int n = m_Stream.Read(buffer, got, buffer.Length - got);
                if (n <= 0)
                {
                    return false;
                }
                got += n;
            }
            return true;
        }

        /// <summary>
        /// Never sends an empty payload: the client would read it as a closed socket.
        /// </summary>
        private void Send(int channel, int account, string text, bool error)
        {
            if (string.IsNullOrEmpty(text))
            {
                return;
            }

            byte[] payload = Encoding.UTF8.GetBytes(text);
            byte flags = (byte)(QuipHeader.BeginBit | QuipHeader.EndBit | (error ? QuipHeader.ErrorBit : 0));
            byte[] head = QuipHeader.CreateQuipHeaderBuffer(flags, (ushort)channel, (uint)payload.Length, 0,
                (ushort)account, QuipHeader.QuipPort.NEWS_SERV_UDP_PORT);
            byte[] frame = new byte[head.Length + payload.Length];
            head.CopyTo(frame, 0);
            payload.CopyTo(frame, head.Length);
            lock (m_SendLock)
            {
                try
                {
                    m_Stream.Write(frame, 0, frame.Length);
                }
                catch (Exception)
                {
                    // The reading thread notices the broken connection.
                }
            }
        }

        private void Reply(QuipHeader request, string text)
        {
            Send(request.ChannelID, request.AccountNumber, text, false);
        }

        private void ReplyError(QuipHeader request, string text)
        {
            Console.WriteLine("{0}: channel {1}: error: {2}", m_Peer, request.ChannelID, text);
            Send(request.ChannelID, request.AccountNumber, text, true);
        }

        private void Handle(QuipHeader header, string text)
        {
            string[] lines = text.Replace("\r", "").Split('\n');
            string first = lines[0].Trim();
            if (first != "PING")
            {
                Console.WriteLine("{0}: channel {1}: {2}", m_Peer, header.ChannelID, first);
            }

            if (first == "LOGIN")
            {
                Login(header, Fields(lines));
            }
            else if (m_Account == null)
            {
                ReplyError(header, "Not logged in.");
            }
            else if (first == "PING")
            {
                Reply(header, "PONG");
            }
            else if (first == "SEARCH")
            {
                Search(header, Fields(lines));
            }
            else if (first == "STORY")
            {
                ReadStory(header, Fields(lines));
            }
            else if (first.StartsWith("&"))
            {
                UpdateProfile(header, text);
            }
            else if (first.StartsWith("K "))
            {
                DeleteProfile(header, first);
            }
            else if (first == "!1024")
            {
                ListProfiles(header);
            }
            else if (first.StartsWith("!1024 "))
            {
                foreach (Profile profile in m_State.ProfilesOf(m_Account.Number).Values)
                {
                    if (profile.Streaming)
                    {
                        SendCollected(profile);
                    }
                }
            }
            else if (first == "!1026")
            {
                foreach (Profile profile in m_State.ProfilesOf(m_Account.Number).Values)
                {
                    StopStreaming(profile);
                }
            }
            else if (first.StartsWith("!"))
            {
                ControlProfile(header, first);
            }
            else
            {
                ReplyError(header, "Unknown request.");
            }
        }

        private static Dictionary<string, string> Fields(string[] lines)
        {
            Dictionary<string, string> fields = new Dictionary<string, string>();
            foreach (string line in lines.Skip(1))
            {
                int eq = line.IndexOf('=');
                if (eq > 0)
                {
                    fields[line.Substring(0, eq).Trim()] = line.Substring(eq + 1).Trim();
                }
            }
            return fields;
        }

        private static string Get(Dictionary<string, string> fields, string key, string otherwise)
        {
            string value;
            return fields.TryGetValue(key, out value) ? value : otherwise;
        }

        private void Login(QuipHeader header, Dictionary<string, string> fields)
        {
            string user = Get(fields, "UserName", "");
            Account account = m_Data.FindAccount(user);
            if (account == null)
            {
                ReplyError(header, user + " is not a valid user name.");
                return;
            }
            if (account.Password != Get(fields, "Password", ""))
            {
                ReplyError(header, "Invalid password.");
                return;
            }
            if (account.DaysToExpire < 0)
            {
                ReplyError(header, "User account no longer valid.");
                return;
            }

            Connection older;
            if (m_State.Sessions.TryGetValue(user, out older) && older != this)
            {
                older.Kick();
            }
            EndSession();
            m_Account = account;
            m_LoginChannel = header.ChannelID;
            m_State.Sessions[user] = this;

            List<string> reply = new List<string>();
            reply.Add(string.Format("ACCOUNT={0} {1} {2}", account.Number, account.AccessLevel, account.DaysToExpire));
            reply.Add(string.Format("SERVER={0} {1} {2}", m_Data.FilterMaxLength, m_Data.HistoricalDepth, m_Data.TimeZoneName));
            foreach (Wire w in m_Data.Wires)
            {
                reply.Add(string.Format("WIRE={0}|{1}|{2}|{3}|{4}|{5}|{6}|{7}", w.Code, w.Parent, w.Description, w.Provider,
                    w.Service, w.DisplayCode, w.ExtDisplayCode, m_Data.IsEntitled(account, w.Code, w.Parent) ? 1 : 0));
            }
            foreach (TopicCode c in m_Data.Codes)
            {
                reply.Add(string.Format("CODE={0}|{1}|{2}", c.Code, c.Parent, c.Description));
            }
            Console.WriteLine("{0}: {1} logged in (account {2})", m_Peer, user, account.Number);
            Reply(header, string.Join("\n", reply));
        }

        /// <summary>
        /// The same user logged in on another connection: tell this one on its login channel and
        /// forget its session. The connection stays open; the client ends it.
        /// </summary>
        private void Kick()
        {
            Send(m_LoginChannel, m_Account.Number, "ERROR 106: This user has logged in elsewhere.", true);
            Console.WriteLine("{0}: {1} logged in elsewhere, session forgotten", m_Peer, m_Account.User);
            EndSession();
        }

        private void EndSession()
        {
            if (m_Account == null)
            {
                return;
            }

            Connection current;
            if (m_State.Sessions.TryGetValue(m_Account.User, out current) && current == this)
            {
                m_State.Sessions.Remove(m_Account.User);
            }
            // Streaming profiles stay streaming on their remembered channels, so the drain of a
            // client that reconnects after a drop reaches them again.
            m_Account = null;
        }

        private void Search(QuipHeader header, Dictionary<string, string> fields)
        {
            string filter = Get(fields, "Filter", "*");
            if (filter.Length > m_Data.FilterMaxLength)
            {
                ReplyError(header, "Filter string is too long.");
                return;
            }

            Selection selection = new Selection();
            selection.SetFilter(filter);
            string since = Get(fields, "Since", "");
            string before = Get(fields, "Before", "");
            if (since.Length >= 12)
            {
                selection.Since = DateTime.ParseExact(since.Substring(0, 12), "yyyyMMddHHmm", CultureInfo.InvariantCulture);
            }
            if (before.Length >= 12)
            {
                selection.Before = DateTime.ParseExact(before.Substring(0, 12), "yyyyMMddHHmm", CultureInfo.InvariantCulture);
            }
            string wires = Get(fields, "Wires", "");
            if (wires.Length > 1)
            {
                selection.SetWireCodes(wires.Substring(1), wires[0] == '+');
            }
            selection.MetaData = int.Parse(Get(fields, "MetaData", "0"));
            selection.Relevance = int.Parse(Get(fields, "Relevance", "-1"));
            selection.SuppressHLineOnly = Get(fields, "SuppressHLineOnly", "0") == "1";
            int limit = int.Parse(Get(fields, "Limit", "50"));
            int skip = int.Parse(Get(fields, "Skip", "0"));

            List<Story> matches = new List<Story>();
            for (int i = m_Data.Stories.Count - 1; i >= 0; i--)
            {
                if (selection.Matches(m_Data.Stories[i], m_Account, m_Data))
                {
                    matches.Add(m_Data.Stories[i]);
                }
            }

            List<string> reply = new List<string>();
            reply.Add(skip + limit < matches.Count ? "MORE=1" : "MORE=0");
            foreach (Story story in matches.Skip(skip).Take(Math.Max(0, limit)))
            {
                reply.Add(selection.HeadlineLine(story));
            }
            Reply(header, string.Join("\n", reply));
        }

        private Story FindEntitledStory(string rid)
        {
            Story story = m_Data.FindStory(rid);
            if (story != null)
            {
                string[] wires = m_Data.WireAndParent(story);
                if (!m_Data.IsEntitled(m_Account, wires[0], wires[1]))
                {
                    story = null;
                }
            }
            return story;
        }

        private void ReadStory(QuipHeader header, Dictionary<string, string> fields)
        {
            Story story = FindEntitledStory(Get(fields, "ResourceID", ""));
            if (story == null)
            {
                ReplyError(header, "Story not found.");
                return;
            }

            string format = Get(fields, "StyleSheet", "PLAIN");
            string text = Selection.RenderStory(story, format);
            if (text == null)
            {
                ReplyError(header, "Unknown style sheet: " + format + ".");
                return;
            }

            List<string> parts = new List<string> { text };
            HashSet<string> seen = new HashSet<string> { story.Rid };
            if (Get(fields, "ShowChain", "0") == "1")
            {
                Story previous = FindEntitledStory(story.Follows);
                while (previous != null && seen.Add(previous.Rid))
                {
                    parts.Add(Selection.RenderStory(previous, format));
                    previous = FindEntitledStory(previous.Follows);
                }
            }
            Reply(header, string.Join("\n\n", parts));
        }

        private void UpdateProfile(QuipHeader header, string command)
        {
            Profile.Update update = Profile.ParseUpdate(command);
            if (update == null)
            {
                ReplyError(header, "Bad profile command.");
                return;
            }
            if (update.Filter.Length > m_Data.FilterMaxLength)
            {
                ReplyError(header, "Filter string is too long.");
                return;
            }
            if (update.ID < 1 || update.ID > m_Account.ProfilesAllowed)
            {
                ReplyError(header, "No more profiles allowed.");
                return;
            }

            SortedDictionary<int, Profile> profiles = m_State.ProfilesOf(m_Account.Number);
            Profile profile;
            bool isNew = !profiles.TryGetValue(update.ID, out profile);
            if (isNew)
            {
                profile = new Profile { ID = update.ID };
                profiles[update.ID] = profile;
            }
            profile.Command = command;
            profile.Active = update.Active;
            profile.Selection = update.Selection;
            if (!profile.Active)
            {
                profile.Collected.Clear();
            }
            if (update.Active && update.Streaming)
            {
                StartStreaming(profile, header.ChannelID);
            }
            else
            {
                StopStreaming(profile);
            }
            Reply(header, isNew ? "ADD_OK" : "CHANGE_OK");
        }

        private void DeleteProfile(QuipHeader header, string command)
        {
            SortedDictionary<int, Profile> profiles = m_State.ProfilesOf(m_Account.Number);
            int id = FirstNumber(command);
            if (!profiles.Remove(id))
            {
                ReplyError(header, "Unknown profile.");
                return;
            }
            Reply(header, "DELETE_OK");
        }

        private void ListProfiles(QuipHeader header)
        {
            List<string> reply = new List<string>();
            reply.Add("MAX=" + m_Account.ProfilesAllowed);
            foreach (Profile profile in m_State.ProfilesOf(m_Account.Number).Values)
            {
                reply.Add(profile.Command + (profile.Active ? " A" : " I"));
            }
            Reply(header, string.Join("\n", reply));
        }

        /// <summary>
        /// !id| i (suspend), !id 80 DI and !!id 80 DI (stream and drain, !! with backfill),
        /// !id 0 0 (stop streaming).
        /// </summary>
        private void ControlProfile(QuipHeader header, string command)
        {
            int id = FirstNumber(command);
            Profile profile;
            m_State.ProfilesOf(m_Account.Number).TryGetValue(id, out profile);
            string rest = new string(command.SkipWhile(c => c == '!').SkipWhile(char.IsDigit).ToArray());

            if (rest.Replace(" ", "") == "|i")
            {
                if (profile == null)
                {
                    ReplyError(header, "Unknown profile.");
                    return;
                }
                profile.Active = false;
                profile.Collected.Clear();
                StopStreaming(profile);
                Reply(header, "INACTIVE_OK");
            }
            else if (rest.Trim() == "80 DI")
            {
                if (profile == null)
                {
                    return;
                }
                // A streaming profile is not suspended: it collects from now on.
                profile.Active = true;
                StartStreaming(profile, header.ChannelID);
                if (command.StartsWith("!!"))
                {
                    Backfill(profile);
                }
                SendCollected(profile);
            }
            else if (rest.Trim() == "0 0")
            {
                if (profile != null)
                {
                    StopStreaming(profile);
                }
            }
            else
            {
                ReplyError(header, "Unknown request.");
            }
        }

        private static int FirstNumber(string text)
        {
            string digits = new string(text.SkipWhile(c => !char.IsDigit(c)).TakeWhile(char.IsDigit).ToArray());
            return digits.Length == 0 ? -1 : int.Parse(digits);
        }

        private void StartStreaming(Profile profile, int channel)
        {
            profile.Streaming = true;
            profile.StreamChannel = channel;
        }

        private static void StopStreaming(Profile profile)
        {
            profile.Streaming = false;
        }

        /// <summary>
        /// Puts the newest matching stories of the archive, at most MaxBackfill, ahead of what
        /// the profile has collected.
        /// </summary>
        private void Backfill(Profile profile)
        {
            List<Story> newest = new List<Story>();
            for (int i = m_Data.Stories.Count - 1; i >= 0 && newest.Count < MaxBackfill; i--)
            {
                Story story = m_Data.Stories[i];
                if (!profile.Collected.Contains(story) && profile.Selection.Matches(story, m_Account, m_Data))
                {
                    newest.Add(story);
                }
            }
            newest.Reverse();
            profile.Collected.InsertRange(0, newest);
        }

        /// <summary>
        /// The collected headlines, oldest first, on the profile's remembered channel; nothing
        /// when there are none.
        /// </summary>
        private void SendCollected(Profile profile)
        {
            if (profile.Collected.Count == 0)
            {
                return;
            }
            string text = string.Join("\n", profile.Collected.Select(s => profile.Selection.HeadlineLine(s)));
            profile.Collected.Clear();
            Send(profile.StreamChannel, m_Account.Number, text, false);
        }
    }
}
