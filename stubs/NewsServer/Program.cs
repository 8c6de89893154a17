// Stand-in for the news server, written from shared/PROTOCOL.md; it is not the real server.
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace DorraNo.IxlaNex.Stubs.NewsServer
{
    /// <summary>
    /// What all connections share. Every access holds Lock.
    /// </summary>
    internal class ServerState
    {
        public readonly object Lock = new object();
        public NewsData Data;
        /// <summary>
        /// The logged-in connection of each user.
        /// </summary>
        public Dictionary<string, Connection> Sessions = new Dictionary<string, Connection>();
        /// <summary>
        /// Account number to its profiles by ID, kept for as long as the server runs.
        /// </summary>
        public Dictionary<int, SortedDictionary<int, Profile>> Profiles = new Dictionary<int, SortedDictionary<int, Profile>>();

        public SortedDictionary<int, Profile> ProfilesOf(int accountNumber)
        {
            SortedDictionary<int, Profile> profiles;
            if (!Profiles.TryGetValue(accountNumber, out profiles))
            {
                profiles = new SortedDictionary<int, Profile>();
                Profiles[accountNumber] = profiles;
            }
            return profiles;
        }

        /// <summary>
        /// Adds the story to the archive; every active profile it matches collects it.
        /// </summary>
        public int Publish(Story story)
        {
            int collectors = 0;
            lock (Lock)
            {
                Data.AddStory(story);
                foreach (KeyValuePair<int, SortedDictionary<int, Profile>> entry in Profiles)
                {
                    Account account = Data.FindAccount(entry.Key);
                    foreach (Profile profile in entry.Value.Values)
                    {
                        if (profile.Active && profile.Selection.Matches(story, account, Data))
                        {
                            profile.Collected.Add(story);
                            collectors++;
                        }
                    }
                }
            }
            return collectors;
        }
    }

    internal class Program
    {
        static int Main(string[] args)
        {
            int port;
            if (args.Length != 2 || !int.TryParse(args[0], out port))
            {
                Console.Error.WriteLine("usage: mono NewsServer.exe <port> <data file>");
                return 2;
            }

            ServerState state = new ServerState();
            state.Data = NewsData.Load(args[1]);
            TcpListener listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            Console.WriteLine("NewsServer listening on 127.0.0.1:{0} ({1} accounts, {2} wires, {3} stories)",
                port, state.Data.Accounts.Count, state.Data.Wires.Count, state.Data.Stories.Count);

            Thread input = new Thread(() => ReadStandardInput(state));
            input.IsBackground = true;
            input.Start();

            while (true)
            {
                TcpClient client = listener.AcceptTcpClient();
                Connection connection = new Connection(state, client);
                Thread thread = new Thread(connection.Run);
                thread.IsBackground = true;
                thread.Start();
            }
        }

        /// <summary>
        /// Publishes each story line typed; at the end of the input the thread simply ends and the
        /// server goes on listening.
        /// </summary>
        static void ReadStandardInput(ServerState state)
        {
            string line;
            while ((line = Console.In.ReadLine()) != null)
            {
                // Other lines are left alone: with standard input closed, Mono may hand its
                // descriptor to a file it opens, and that file is read here.
                line = line.Trim();
                if (!line.StartsWith("STORY"))
                {
                    continue;
                }

                Story story = Story.Parse(line);
                if (story == null)
                {
                    Console.WriteLine("Not a story line (STORY|rid|minutes|wire|relevance|headline|synopsis|tickers|codes|follows|body): {0}", line);
                    continue;
                }

                int collectors = state.Publish(story);
                Console.WriteLine("Published {0} {1} [{2}] {3}; collected by {4} profile(s)", story.Rid,
                    story.Published.ToString("yyyyMMddHHmmss"), story.Wire, story.Headline, collectors);
            }
        }
    }
}
