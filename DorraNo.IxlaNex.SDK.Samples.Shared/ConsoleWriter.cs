/*
 * Prints news headlines to the console as a fixed-width table. Start writes the column header
 * once, and each call to HandleHeadlines prints one row per headline in the batch. Batches that
 * carry an error print nothing.
 */
using System;
using System.Collections.Generic;
using DorraNo.IxlaNex.API.News;


namespace DorraNo.IxlaNex.SDK.Samples.Shared
{
    /// <summary>
    /// This is a demo class for demonstration purpose, and is to write
    /// headline information into the console.
    /// </summary>
    public class ConsoleWriter : IHeadlineHandler
    {
        public bool Start()
        {
            this.WriteHeader();
            return true;
        }

        public bool ShutDown()
        {
            return true;
        }

        public void HandleHeadlines(object sender, HeadlineEventArgs e)
        {
            if (e.Error == null)
            {
                foreach (IHeadline hlInfo in e.Headlines)
                {
                    DisplayHeadline(hlInfo);
                }
            }
        }

        private void WriteHeader()
        {
            // The header widths match the rows: "Published" padded to 20 plus a space is 21
            // characters, the same as date (10), space, time (8) and two spaces. "Code" padded to
            // 5 plus a space is 6 characters, the same as the wire ID (4) and two spaces.
            Console.WriteLine(String.Format("{0} {1} {2}", "Published".PadRight(20),
                "Code".PadRight(5), "Headline"));
            Console.WriteLine("-".PadRight(79, '-'));
        }

        private void DisplayHeadline(IHeadline headline)
        {
            string headlineText = headline.HeadlineText.Trim();
            int maxLength = 52;
            string ellipsis = "...";
            if (headlineText.Length > maxLength)
            {
                // This keeps the text at 52 characters including the ellipsis, so a 60-character
                // headline becomes its first 49 characters plus "...".
                headlineText = String.Concat(headlineText.Substring(0, maxLength - ellipsis.Length), ellipsis);
            }
            Console.WriteLine(String.Format("{0} {1}  {2}  {3}",
                            headline.PublishedDateTime.ToShortDateString().PadRight(10),
                            headline.PublishedDateTime.ToShortTimeString().PadLeft(8),
                            headline.ExtDisplayWireID.PadRight(4),
                            headlineText));
        }
    }
}
