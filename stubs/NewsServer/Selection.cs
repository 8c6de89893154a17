// Stand-in for the news server, written from shared/PROTOCOL.md; it is not the real server.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace DorraNo.IxlaNex.Stubs.NewsServer
{
    /// <summary>
    /// What a profile or a search asks for (PROTOCOL.md §7) and how its headlines are written (§6).
    /// </summary>
    internal class Selection
    {
        /// <summary>
        /// Each inner list is one requirement: terms joined by OR, any of which may match. Every
        /// requirement must match. Empty means the filter takes everything.
        /// </summary>
        private List<List<Regex>> m_Requirements = new List<List<Regex>>();

        public bool IncludeWires;
        public List<string> WireCodes = new List<string>();
        public int Relevance = -1;
        public bool SuppressHLineOnly;
        /// <summary>
        /// 0 none, 1 codes only, 2 tickers only, 3 tickers and codes.
        /// </summary>
        public int MetaData;
        public DateTime? Since;
        public DateTime? Before;

        public void SetFilter(string filter)
        {
            m_Requirements.Clear();
            bool joinNext = false;
            foreach (string word in NewsData.Words(filter.Replace('(', ' ').Replace(')', ' ').Replace('|', ' ')))
            {
                if (word == "OR")
                {
                    joinNext = m_Requirements.Count > 0;
                    continue;
                }

                if (word == "*")
                {
                    // A lone * takes everything, also as an alternative.
                    if (joinNext)
                    {
                        m_Requirements.RemoveAt(m_Requirements.Count - 1);
                    }
                    joinNext = false;
                    continue;
                }

                Regex term = new Regex("^" + Regex.Escape(word).Replace("\\*", ".*") + "$",
                    RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);
                if (joinNext)
                {
                    m_Requirements[m_Requirements.Count - 1].Add(term);
                }
                else
                {
                    m_Requirements.Add(new List<Regex> { term });
                }
                joinNext = false;
            }
        }

        /// <summary>
        /// Two-character codes run together, as the client writes them ("DJRT").
        /// </summary>
        public void SetWireCodes(string codes, bool include)
        {
            string all = codes.Replace(" ", "");
            IncludeWires = include;
            WireCodes.Clear();
            for (int i = 0; i + 2 <= all.Length; i += 2)
            {
                WireCodes.Add(all.Substring(i, 2));
            }
        }

        public bool Matches(Story story, Account account, NewsData data)
        {
            string[] wires = data.WireAndParent(story);
            if (!data.IsEntitled(account, wires[0], wires[1]))
            {
                return false;
            }

            if (WireCodes.Count > 0)
            {
                bool listed = WireCodes.Contains(wires[0]) || (wires[1].Length > 0 && WireCodes.Contains(wires[1]));
                if (listed != IncludeWires)
                {
                    return false;
                }
            }

            if (Relevance >= 0 && story.Relevance < Relevance)
            {
                return false;
            }

            if (SuppressHLineOnly && story.HeadlineOnly)
            {
                return false;
            }

            if ((Since.HasValue && story.Published < Since.Value) || (Before.HasValue && story.Published >= Before.Value))
            {
                return false;
            }

            if (m_Requirements.Count == 0)
            {
                return true;
            }

            List<string> words = new List<string>();
            foreach (string word in NewsData.Words(story.Headline))
            {
                words.Add(word.Trim('.', ',', ';', ':', '!', '?', '"', '\'', '(', ')'));
            }
            words.AddRange(Regex.Split(story.Headline, @"[^\p{L}\p{N}]+"));
            words.AddRange(Names(story.Tickers));
            words.AddRange(Names(story.Codes));
            return m_Requirements.All(alternatives => alternatives.Any(term => words.Any(w => term.IsMatch(w))));
        }

        /// <summary>
        /// "IBM:9" gives "IBM".
        /// </summary>
        private static IEnumerable<string> Names(string[] valued)
        {
            return valued.Select(v => v.Split(':')[0]);
        }

        /// <summary>
        /// rid, published, display time (the published time here), wire code, relevance,
        /// headline, synopsis, tickers, valued tickers, codes, valued codes; tab-separated.
        /// </summary>
        public string HeadlineLine(Story story)
        {
            bool tickers = MetaData == 2 || MetaData == 3;
            bool codes = MetaData == 1 || MetaData == 3;
            string published = story.Published.ToString("yyyyMMddHHmmss");
            return string.Join("\t", new string[]
            {
                story.Rid,
                published,
                published,
                story.Wire,
                story.Relevance.ToString(),
                story.Headline,
                story.Synopsis,
                tickers ? string.Join(" ", Names(story.Tickers)) : "",
                tickers ? string.Join(" ", story.Tickers) : "",
                codes ? string.Join(" ", Names(story.Codes)) : "",
                codes ? string.Join(" ", story.Codes) : ""
            });
        }

        /// <summary>
        /// The story in PLAIN, HTML or XMLNEWS (any case); null for another format.
        /// </summary>
        public static string RenderStory(Story story, string format)
        {
            string[] paragraphs = story.Body.Split('\n');
            StringBuilder sb = new StringBuilder();
            switch (format.ToUpperInvariant())
            {
                case "PLAIN":
                    sb.Append(story.Headline);
                    if (!story.HeadlineOnly)
                    {
                        sb.Append("\n\n").Append(story.Body);
                    }
                    break;
                case "HTML":
                    sb.Append("<html><head><title>").Append(Escape(story.Headline)).Append("</title></head><body>");
                    sb.Append("<h1>").Append(Escape(story.Headline)).Append("</h1>");
                    foreach (string p in paragraphs.Where(p => p.Length > 0))
                    {
                        sb.Append("<p>").Append(Escape(p)).Append("</p>");
                    }
                    sb.Append("</body></html>");
                    break;
                case "XMLNEWS":
                    sb.AppendFormat("<story rid=\"{0}\" wire=\"{1}\" published=\"{2}\">", Escape(story.Rid),
                        Escape(story.Wire), story.Published.ToString("yyyyMMddHHmmss"));
                    sb.Append("<headline>").Append(Escape(story.Headline)).Append("</headline>");
                    sb.Append("<body>").Append(Escape(story.Body)).Append("</body></story>");
                    break;
                default:
                    return null;
            }
            return sb.ToString();
        }

        private static string Escape(string text)
        {
            return text.Replace("&", "&amp;").Replace("<", "&lt;").Replace(">", "&gt;").Replace("\"", "&quot;");
        }
    }
}
