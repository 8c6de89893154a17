using System;
using System.IO;
using System.Linq;

namespace DorraNo.IxlaNex.SDK.Samples.SimpleSearchConsole
{
    interface IFilterInfo
    {
        string FilterString { get; set; }
        uint HeadlineLimit { get; set; }
        
        bool IsBefore { get; set; }
        bool IsSince { get; set; }
        bool IsInRange { get; set; }

        DateTime Before { get; set; }
	    DateTime Since { get; set; }

        void Retrieve();
    }

    class FilterInfo : IFilterInfo
    {
        private string m_FilterString = "*";
        /// <summary>
        /// Not read from the file, and never read by SearchConsole.
        /// </summary>
        private uint m_HeadlineLimit = 8;
        private bool m_IsSince = true;
        private bool m_IsBefore = false;
        private bool m_IsInRange = false;
        private DateTime m_Before = DateTime.MinValue;
        /// <summary>
        /// Taken when the object is built, so the default window ends at construction time.
        /// </summary>
        private DateTime m_Since = DateTime.Now.AddMinutes(-15);

        /// <summary>
        /// Gets the name of the file that contains
        /// search filter information.
        /// </summary>
        private static string FileName { get { return "FilterInfo.txt"; } }

        /// <summary>
        /// Gets and sets the search filter string.
        /// </summary>
        public string FilterString
        {
            get { return m_FilterString; }
            set { m_FilterString = value; }
        }

        /// <summary>
        /// Gets and sets the maximum number of results
        /// that will be returned by the search.
        /// </summary>
        public uint HeadlineLimit
        {
            get { return m_HeadlineLimit; }
            set { m_HeadlineLimit = value; }
        }

        /// <summary>
        /// Gets and sets a value that determines if
        /// the search will use the Before parameter.
        /// </summary>
        public bool IsBefore
        {
            get { return m_IsBefore; }
            set { m_IsBefore = value; }
        }

        /// <summary>
        /// Gets and sets a value that determines if
        /// the search will use the Since parameter.
        /// </summary>
        public bool IsSince
        {
            get { return m_IsSince; }
            set { m_IsSince = value; }
        }

        /// <summary>
        /// Gets and sets a value that determines if
        /// the search will use the Before and
        /// Since parameters.
        /// </summary>
        public bool IsInRange
        {
            get { return m_IsInRange; }
            set { m_IsInRange = value; }
        }

        /// <summary>
        /// Gets and sets the Before date.
        /// </summary>
        public DateTime Before
        {
            get { return m_Before; }
            set { m_Before = value; }
        }

        /// <summary>
        /// Gets and sets the Since date.
        /// </summary>
        public DateTime Since
        {
            get { return m_Since; }
            set { m_Since = value; }
        }

        /// <summary>
        /// Attempts to read search filter information.
        /// </summary>
        public void Retrieve()
        {
            try
            {
                // A missing or unreadable file, or any error while parsing, is swallowed by the
                // outer catch, which keeps the defaults and any values already read.
                string theFileContents = File.ReadAllText(FileName);
                StringReader srFileContentParser = new StringReader(theFileContents);
                string aLine;

                while ((aLine = srFileContentParser.ReadLine()) != null)
                {
                    // Lines starting with "//" and empty lines are skipped.
                    if (!aLine.StartsWith("//") &&
                        !string.IsNullOrEmpty(aLine))
                    {
                        if (aLine.StartsWith("FilterString="))
                        {
                            string[] filterStringSplit = aLine.Split(new char[] { '=' }, 2);
                            // Everything after the first "=" is the filter, "=" signs included.
                            FilterString = filterStringSplit[1].Trim();
                        }
                        else if (aLine.StartsWith("DateRange="))
                        {
                            string[] dateRangeSplit = aLine.Split(new char[] { '=' });
                            // Each ';' part is split at its first ':' only, so a time keeps its
                            // colons: "From:2020-01-01 10:30;To:2020-01-02" gives From,
                            // 2020-01-01 10:30, To and 2020-01-02.
                            string[] timeRangeSplit = dateRangeSplit[1].Split(';').SelectMany(part => part.Split(new char[] { ':' }, 2)).ToArray();

                            if (timeRangeSplit[0] == "Before")
                            {
                                try
                                {
                                    Before = DateTime.Parse(timeRangeSplit[1]);
                                    // IsSince stays true from its default, but SearchConsole
                                    // checks IsBefore first, so Before still wins.
                                    IsBefore = true;
                                }
                                catch
                                {
                                    Console.WriteLine("Error in Before: Date format");
                                }
                            }
                            else if (timeRangeSplit[0] == "After")
                            {
                                try
                                {
                                    Since = DateTime.Parse(timeRangeSplit[1]);
                                    IsSince = true;
                                }
                                catch
                                {
                                    Console.WriteLine("Error in After: Date format");
                                }
                            }
                            else if (timeRangeSplit[0] == "PreviousXHours")
                            {
                                try
                                {
                                    // "PreviousXHours:6" sets Since to six hours before now.
                                    Since = DateTime.Now.AddHours(-Convert.ToInt32(timeRangeSplit[1]));
                                    IsSince = true;
                                }
                                catch
                                {
                                    Console.WriteLine("Error in PreviousXHours: Number format");
                                }
                            }
                            else
                            {
                                // Any other keyword is read as a range: the part at index 1 is
                                // Since and the part at index 3 is Before, as in "From:a;To:b".
                                try
                                {
                                    Since = DateTime.Parse(timeRangeSplit[1]);
                                    Before = DateTime.Parse(timeRangeSplit[3]);
                                    IsInRange = true;
                                    // IsSince is cleared because SearchConsole would otherwise
                                    // pick Since before reaching the range.
                                    IsSince = false;
                                }
                                catch
                                {
                                    Console.WriteLine("Error in From: or To: Date format");
                                }
                            }
                        }
                    }
                }
            }
            catch
            {


            }
        }
    }
}
