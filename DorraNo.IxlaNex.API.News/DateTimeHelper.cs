/*
 * Parses a fixed-width digit string laid out as year, month, day, hour and minute into a DateTime
 * with zero seconds, returning false instead of throwing for null, short, non-digit or
 * out-of-range input.
 */
using System;

namespace DorraNo.IxlaNex.API.News
{
    internal class DateTimeHelper
    {
        public static bool TryParse(string s, out DateTime dt)
        {
            dt = DateTime.MinValue;
            if (s == null)
            {
                return false;
            }
            // Only the first 12 characters are read, so a longer digit string such as a 14-digit
            // one with seconds passes and its trailing digits are ignored.
            if (s.Length < 12)
            {
                // 12 = yyyyMMddHHmm
                return false;
            }
            foreach (var c in s)
            {
                if (!char.IsDigit(c))
                {
                    return false;
                }
            }
            try
            {
                // A month of 13 or a minute of 60 passes the digit check but makes this
                // constructor throw, which the catch below turns into false.
                dt = new DateTime(
                    int.Parse(s.Substring(0, 4)),  // yyyy
                    int.Parse(s.Substring(4, 2)),  // MM
                    int.Parse(s.Substring(6, 2)),  // dd
                    int.Parse(s.Substring(8, 2)),  // HH
                    int.Parse(s.Substring(10, 2)), // mm
                    0);
            }
            catch (ArgumentOutOfRangeException)
            {
                // A month, day, hour or minute out of range is no date.
                return false;
            }
            return true;
        }
    }
}
