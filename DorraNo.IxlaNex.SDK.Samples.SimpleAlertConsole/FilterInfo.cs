/*
 * Reads an alert filter from FilterInfo.txt in the working directory and keeps it in FilterString,
 * which starts as "*". If the file is missing or any read fails, the exception is swallowed and
 * the current value stays.
 */
using System;
using System.IO;
using System.Linq;

namespace DorraNo.IxlaNex.SDK.Samples.SimpleAlertConsole
{
  class FilterInfo : IFilterInfo
  {
    #region Constants

    private static string FileName = "FilterInfo.txt";

    #endregion

    #region Variables

    private string m_FilterString = "*";

    #endregion

    #region Properties

    /// <summary>
    /// Set by Retrieve, or directly by callers.
    /// </summary>
    public string FilterString
    {
      get { return m_FilterString; }
      set { m_FilterString = value; }
    }

    #endregion

    #region Methods
    public void Retrieve()
    {
      try
      {
        // The whole file is read at once, so the parse below works on an in-memory copy.
        string text = File.ReadAllText(FileName);

        using (StringReader sr = new StringReader(text))
        {
          String line;

          // Read lines from the file until the filter string is found or the end of the file is reached.
          while ((line = sr.ReadLine()) != null)
          {
            // Lines starting with "//" and empty lines are skipped.
            if((line.StartsWith("//") == false) && (String.IsNullOrEmpty(line) == false))
            {
              if (line.StartsWith("FilterString="))
              {
                var split = line.Split(new char[] { '=' });
                // Takes the text between the first and second '=', trimmed: "FilterString= abc "
                // gives "abc", and "FilterString=a=b" gives "a". Only the first matching line
                // counts.
                FilterString = split[1].Trim();
                break;
              }
            }
          }
        }
      }
      catch
      {
      }
    }
    #endregion
    }
}
