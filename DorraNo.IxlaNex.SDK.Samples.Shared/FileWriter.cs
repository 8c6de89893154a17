/*
 * Saves headlines from an event batch as text files, one per headline, grouped in a folder per
 * publication day. HandleHeadlines is the event entry point and passes each headline to
 * WriteStoryToFile; Start and ShutDown do no work and return true. m_OutputRoot is put in front of
 * every path and is never set here, so folders are made relative to the working directory.
 */
namespace DorraNo.IxlaNex.SDK.Samples.Shared
{
    using System;
    using System.Collections.Generic;
    using DorraNo.IxlaNex.API.News;
    using System.IO;
    using System.Text;

    public class FileWriter : IHeadlineHandler
    {
        private string m_OutputRoot = string.Empty;

        public bool Start()
        {
            return true;
        }

        public bool ShutDown()
        {
            return true;
        }

        public void HandleHeadlines(object sender, HeadlineEventArgs e)
        {
            // A batch carrying an error is dropped whole; nothing is written and the error goes no
            // further.
            if (e.Error == null)
            {
                foreach (IHeadline headline in e.Headlines)
                {
                    this.WriteStoryToFile(headline);
                }
            }
        }

        /// <summary>
        /// The path is yyyy-MM-dd/ResourceID HH-mm-ss-fff.txt. WriteAllText replaces any existing
        /// file with the same name.
        /// </summary>
        private void WriteStoryToFile(IHeadline headline)
        {
            string path = headline.PublishedDateTime.ToString("yyyy-MM-dd") + "/";
            if (!Directory.Exists(this.m_OutputRoot + path))
            {
                Directory.CreateDirectory(this.m_OutputRoot + path);
            }
            // For ResourceID ABC published at 14:05:09.123 the name is "ABC 14-05-09-123.txt".
            string fileName = headline.ResourceID + " " + headline.PublishedDateTime.ToString("HH-mm-ss-fff") + ".txt";
            // Content is resource ID, trimmed headline, synopsis and tickers, separated by blank
            // lines.
            StringBuilder builder = new StringBuilder();
            builder.AppendLine(headline.ResourceID);
            builder.AppendLine();
            builder.AppendLine(headline.HeadlineText.Trim());
            builder.AppendLine();
            builder.AppendLine(headline.Synopsis);
            builder.AppendLine();
            builder.AppendLine(headline.ExchangeTickerSymbols);
            File.WriteAllText(this.m_OutputRoot + path + fileName, builder.ToString());
        }
    }
}
