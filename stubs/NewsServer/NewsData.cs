// Stand-in for the news server, written from shared/PROTOCOL.md; it is not the real server.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace DorraNo.IxlaNex.Stubs.NewsServer
{
    internal class Account
    {
        public string User;
        public string Password;
        public int Number;
        public int AccessLevel;
        public int DaysToExpire;
        public int ProfilesAllowed;
        public List<string> WireCodes = new List<string>();
    }

    internal class Wire
    {
        public string Code;
        public string Parent;
        public string Description;
        public string Provider;
        public string Service;
        public string DisplayCode;
        public string ExtDisplayCode;
    }

    internal class TopicCode
    {
        public string Code;
        public string Parent;
        public string Description;
    }

    internal class Story
    {
        public string Rid;
        public DateTime Published;
        public string Wire;
        public int Relevance;
        public string Headline;
        public string Synopsis;
        public string[] Tickers;
        public string[] Codes;
        public string Follows;
        public string Body;

        public bool HeadlineOnly { get { return Body.Length == 0; } }

        /// <summary>
        /// Reads STORY|rid|minutes|wire|relevance|headline|synopsis|tickers|codes|follows|body; the
        /// minutes count back from now. Returns null for a line of another form.
        /// </summary>
        public static Story Parse(string line)
        {
            string[] f = line.Split(new char[] { '|' }, 11);
            if (f.Length != 11 || f[0].Trim() != "STORY" || f[1].Trim().Length == 0)
            {
                return null;
            }

            int minutes = 0;
            int relevance;
            if ((f[2].Trim().Length > 0 && !int.TryParse(f[2].Trim(), out minutes)) || !int.TryParse(f[4].Trim(), out relevance))
            {
                return null;
            }

            Story story = new Story();
            story.Rid = f[1].Trim();
            story.Published = DateTime.Now.AddMinutes(minutes);
            story.Wire = f[3].Trim();
            story.Relevance = Math.Max(0, Math.Min(9, relevance));
            story.Headline = f[5].Trim();
            story.Synopsis = f[6].Trim();
            story.Tickers = NewsData.Words(f[7]);
            story.Codes = NewsData.Words(f[8]);
            story.Follows = f[9].Trim();
            story.Body = f[10].Trim().Replace("\\n", "\n");
            return story;
        }
    }

    /// <summary>
    /// Everything the data file holds, plus the stories published on standard input.
    /// </summary>
    internal class NewsData
    {
        public int FilterMaxLength = 256;
        public int HistoricalDepth = 30;
        public string TimeZoneName = "";
        public List<Account> Accounts = new List<Account>();
        public List<Wire> Wires = new List<Wire>();
        public List<TopicCode> Codes = new List<TopicCode>();

        /// <summary>
        /// Oldest first.
        /// </summary>
        public List<Story> Stories = new List<Story>();

        public static string[] Words(string text)
        {
            return text.Split(new char[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
        }

        public static NewsData Load(string path)
        {
            NewsData data = new NewsData();
            int lineNumber = 0;
            foreach (string raw in File.ReadAllLines(path, Encoding.UTF8))
            {
                lineNumber++;
                string line = raw.Trim();
                if (line.Length == 0 || line.StartsWith("#"))
                {
                    continue;
                }

                string[] f = line.Split('|');
                switch (f[0])
                {
                    case "SERVER":
                        data.FilterMaxLength = int.Parse(f[1]);
                        data.HistoricalDepth = int.Parse(f[2]);
                        data.TimeZoneName = f[3];
                        break;
                    case "WIRE":
                        data.Wires.Add(new Wire
                        {
                            Code = f[1], Parent = f[2], Description = f[3], Provider = f[4],
                            Service = f[5], DisplayCode = f[6], ExtDisplayCode = f[7]
                        });
                        break;
                    case "CODE":
                        data.Codes.Add(new TopicCode { Code = f[1], Parent = f[2], Description = f[3] });
                        break;
                    case "ACCOUNT":
                        data.Accounts.Add(new Account
                        {
                            User = f[1], Password = f[2], Number = int.Parse(f[3]), AccessLevel = int.Parse(f[4]),
                            DaysToExpire = int.Parse(f[5]), ProfilesAllowed = int.Parse(f[6]),
                            WireCodes = new List<string>(Words(f[7]))
                        });
                        break;
                    case "STORY":
                        Story story = Story.Parse(line);
                        if (story == null)
                        {
                            throw new FormatException(string.Format("{0} line {1}: bad story line.", path, lineNumber));
                        }
                        data.AddStory(story);
                        break;
                    default:
                        throw new FormatException(string.Format("{0} line {1}: unknown record {2}.", path, lineNumber, f[0]));
                }
            }
            return data;
        }

        /// <summary>
        /// Keeps the archive ordered by publish time; a story of the same time goes after the
        /// ones already there.
        /// </summary>
        public void AddStory(Story story)
        {
            int i = Stories.Count;
            while (i > 0 && Stories[i - 1].Published > story.Published)
            {
                i--;
            }
            Stories.Insert(i, story);
        }

        public Account FindAccount(string user)
        {
            return Accounts.FirstOrDefault(a => a.User == user);
        }

        public Account FindAccount(int number)
        {
            return Accounts.FirstOrDefault(a => a.Number == number);
        }

        public Wire FindWire(string code)
        {
            return Wires.FirstOrDefault(w => w.Code == code);
        }

        /// <summary>
        /// The newest story with that resource ID.
        /// </summary>
        public Story FindStory(string rid)
        {
            return Stories.LastOrDefault(s => s.Rid == rid);
        }

        /// <summary>
        /// The story's wire code and its parent's code (empty when it has none).
        /// </summary>
        public string[] WireAndParent(Story story)
        {
            Wire wire = FindWire(story.Wire);
            return new string[] { story.Wire, wire == null ? "" : wire.Parent };
        }

        public bool IsEntitled(Account account, string wireCode, string parentCode)
        {
            return account.WireCodes.Contains(wireCode) || (parentCode.Length > 0 && account.WireCodes.Contains(parentCode));
        }
    }
}
