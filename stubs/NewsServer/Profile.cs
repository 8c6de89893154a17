// Stand-in for the news server, written from shared/PROTOCOL.md; it is not the real server.
using System;
using System.Collections.Generic;

namespace DorraNo.IxlaNex.Stubs.NewsServer
{
    /// <summary>
    /// A stored alert profile of one account (PROTOCOL.md §3).
    /// </summary>
    internal class Profile
    {
        public int ID;
        /// <summary>
        /// The last update command, exactly as received.
        /// </summary>
        public string Command;
        public bool Active;
        public bool Streaming;
        /// <summary>
        /// Where a streaming profile's headlines go, on whichever connection its account drains.
        /// </summary>
        public int StreamChannel;
        public Selection Selection;
        public List<Story> Collected = new List<Story>();

        /// <summary>
        /// What an update command (Alert.BuildUpdateCommand) says, read the way Alert.Parse reads
        /// it: &amp;level filter !!id|I 80 DI (A1 H1 T1 P1 B3 R5 ] codes "uid".
        /// </summary>
        internal class Update
        {
            public int ID = -1;
            public string Filter = "";
            public bool Active = true;
            public bool Streaming;
            public Selection Selection = new Selection();
        }

        /// <summary>
        /// Returns null when the command has no "!id" part before a quoted UID.
        /// </summary>
        public static Update ParseUpdate(string command)
        {
            int quoteEnd = command.LastIndexOf('"');
            int quoteStart = quoteEnd > 0 ? command.LastIndexOf('"', quoteEnd - 1) : -1;
            int bang = quoteStart > 0 ? command.LastIndexOf('!', quoteStart - 1) : -1;
            if (bang < 1)
            {
                return null;
            }
            if (command[bang - 1] == '!')
            {
                bang--;
            }

            Update update = new Update();
            // First part: "&<level> <filter>".
            string first = command.Substring(0, bang).Trim();
            int space = first.IndexOf(' ');
            update.Filter = space < 0 ? "" : first.Substring(space + 1).Trim();

            // Second part: "!!id|I 80 DI (flags ] codes".
            string second = command.Substring(bang, quoteStart - bang).Trim();
            int i = second.StartsWith("!!") ? 2 : 1;
            int digits = i;
            while (digits < second.Length && char.IsDigit(second[digits]))
            {
                digits++;
            }
            if (digits == i)
            {
                return null;
            }
            update.ID = int.Parse(second.Substring(i, digits - i));
            string rest = second.Substring(digits);
            if (rest.StartsWith("|"))
            {
                rest = rest.Substring(1);
            }
            update.Active = !rest.StartsWith("I");
            update.Streaming = rest.Contains(" 80 DI");

            Selection sel = update.Selection;
            sel.SetFilter(update.Filter);
            int sign = second.LastIndexOfAny(new char[] { '[', ']' });
            if (sign >= 0)
            {
                sel.SetWireCodes(second.Substring(sign + 1), second[sign] == '[');
            }
            else
            {
                sign = second.Length;
            }

            int paren = second.IndexOf('(');
            if (paren >= 0 && paren < sign)
            {
                string flags = second.Substring(paren + 1, sign - paren - 1);
                foreach (string flag in NewsData.Words(flags))
                {
                    if (flag == "H1")
                    {
                        sel.SuppressHLineOnly = true;
                    }
                    else if (flag.Length == 2 && flag[0] == 'B' && char.IsDigit(flag[1]))
                    {
                        sel.MetaData = flag[1] == '7' ? 2 : flag[1] - '0';
                    }
                    else if (flag == "R+")
                    {
                        sel.Relevance = 0;
                    }
                    else if (flag.Length == 2 && flag[0] == 'R' && char.IsDigit(flag[1]))
                    {
                        sel.Relevance = flag[1] - '0';
                    }
                }
            }
            return update;
        }
    }
}
