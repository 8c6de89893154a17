/*
 * Tests rules of the sample programs that need no server: how FilterInfo reads its DateRange line,
 * LoginInfo's save and retrieve, and WiresSelectionWnd's conversion between wire codes and checked
 * wires. FilterInfo and LoginInfo use fixed file names in the working folder. The file tests
 * therefore run in a fresh temp folder that is made current for the duration of the call. The
 * window test runs on the shared UiThread loop.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Xunit;
using DorraNo.IxlaNex.SDK.Samples.Shared;
using DorraNo.IxlaNex.SDK.Samples.SimpleSearchConsole;

namespace DorraNo.IxlaNex.API.News.Tests
{
    /// <summary>
    /// Rules the program jobs rest on: SimpleSearchConsole's date ranges, the saved login and the
    /// wire selection dialog.
    /// </summary>
    public class ProgramRulesTests
    {
        /// <summary>
        /// Reads FilterInfo.txt with the given text, from the working folder as SimpleSearchConsole does.
        /// </summary>
        private static FilterInfo Read(string text)
        {
            return InNewFolder(() =>
            {
                File.WriteAllText("FilterInfo.txt", text);
                FilterInfo filterInfo = new FilterInfo();
                filterInfo.Retrieve();
                return filterInfo;
            });
        }

        private static T InNewFolder<T>(Func<T> work)
        {
            // A new GUID on each call gives every run its own folder, so files from one call are
            // never read by another.
            string dir = Path.Combine(Path.GetTempPath(), "ixlanex-folder-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            string before = Environment.CurrentDirectory;
            // The current directory belongs to the whole process. It is restored in the finally
            // block even if work throws, but the temp folder is left behind.
            Environment.CurrentDirectory = dir;
            try
            {
                return work();
            }
            finally
            {
                Environment.CurrentDirectory = before;
            }
        }

        [Fact]
        public void SavedLoginInfoHoldsNoClearPasswordAndIsReadBack()
        {
            string[] read = InNewFolder(() =>
            {
                LoginInfo saved = new LoginInfo();
                saved.Password = "demo123";
                saved.ProxyPassword = "proxy456";
                saved.Save();
                string text = File.ReadAllText("LoginInfo.txt");
                LoginInfo again = new LoginInfo();
                again.Retrieve();
                return new[] { text, again.Password, again.ProxyPassword };
            });
            // The file must not show either password, yet Retrieve gives both back, so what Save
            // writes can be turned back into the originals.
            Assert.DoesNotContain("demo123", read[0]);
            Assert.DoesNotContain("proxy456", read[0]);
            Assert.Equal("demo123", read[1]);
            Assert.Equal("proxy456", read[2]);
        }

        [Theory]
        [InlineData("DateRange=Before:2026-12-01", "Before 2026-12-01")]
        [InlineData("DateRange=After:2026-12-01", "Since 2026-12-01")]
        [InlineData("DateRange=From:2026-12-01;To:2026-12-05", "Range 2026-12-01 2026-12-05")]
        public void SearchTimeModeFollowsTheDateRange(string line, string expected)
        {
            // The leading line checks that a // comment line does not stop the DateRange line from
            // being read.
            FilterInfo f = Read("// a comment\n" + line + "\n");

            // The order SearchConsole applies them in.
            string mode = f.IsBefore ? "Before " + f.Before.ToString("yyyy-MM-dd")
                : f.IsSince ? "Since " + f.Since.ToString("yyyy-MM-dd")
                : f.IsInRange ? "Range " + f.Since.ToString("yyyy-MM-dd") + " " + f.Before.ToString("yyyy-MM-dd")
                : "none";
            Assert.Equal(expected, mode);
        }

        [Fact]
        public void PreviousHoursAndARefusedDateCountBackFromNow()
        {
            FilterInfo hours = Read("DateRange=PreviousXHours:6\n");
            Assert.True(hours.IsSince);
            // Six hours is 360 minutes; the window from 359 to 361 allows for the time between
            // Retrieve and this check.
            Assert.InRange((DateTime.Now - hours.Since).TotalMinutes, 359, 361);

            // A date that does not parse keeps the last 15 minutes; the filter is still read.
            FilterInfo refused = Read("DateRange=Before:someday\nFilterString=IBM OR MSFT\n");
            Assert.False(refused.IsBefore);
            Assert.True(refused.IsSince);
            // 14 to 16 gives a minute either side of the 15-minute default.
            Assert.InRange((DateTime.Now - refused.Since).TotalMinutes, 14, 16);
            Assert.Equal("IBM OR MSFT", refused.FilterString);
        }

        [Fact]
        public void WireSelectionReadsIncludedAndExcludedCodesBothWays()
        {
            WireInfo dj = new WireInfo("DJ", "Dow Jones News", "Dow Jones", "News", "DJ", "DJN");
            dj.Children.Add(new WireInfo("DN", "Dow Jones Newswires", "Dow Jones", "Newswires", "DN", "DJNW"));
            dj.Children.Add(new WireInfo("DF", "Dow Jones Forex", "Dow Jones", "Forex", "DF", "DJFX"));
            WireInfo rt = new WireInfo("RT", "Reuters News", "Reuters", "News", "RT", "RTN");
            rt.Children.Add(new WireInfo("RF", "Reuters Financial", "Reuters", "Financial", "RF", "RTF"));
            // Two wires with services and one without, listed in the order the expected code
            // strings follow.
            List<IWireInfo> wires = new List<IWireInfo> { dj, rt, new WireInfo("BW", "Business Wire", "Business Wire", "Press Releases", "BW", "BW") };

            // On the test run's UI thread, which must be the first to use WinForms under Mono.
            string[] read = UiThread.Loop.Do(() =>
            {
                using (WiresSelectionWnd wnd = new WiresSelectionWnd(wires))
                {
                    // An excluded service unchecks its wire, which then includes its other services.
                    wnd.ExcludedWireCodes = "DF";
                    // With DF excluded, DJ is unchecked, so the included codes list its remaining
                    // service DN, then the whole wires RT and BW, giving "DNRTBW DF False".
                    string excluded = wnd.IncludedWireCodes + " " + wnd.ExcludedWireCodes + " " + wnd.AllWiresIncluded;
                    // An included wire brings its services; unknown codes are skipped.
                    wnd.IncludedWireCodes = "RTXX";
                    // Including only RT makes its service RF implied, so the included codes are
                    // just "RT". The excluded codes list the unchecked DN, DF and BW, and XX
                    // matches no wire and is dropped.
                    string included = wnd.IncludedWireCodes + " " + wnd.ExcludedWireCodes + " " + wnd.AllWiresIncluded;
                    // Clearing the exclusions checks every wire again, so AllWiresIncluded becomes
                    // True.
                    wnd.ExcludedWireCodes = "";
                    return new[] { excluded, included, wnd.AllWiresIncluded.ToString() };
                }
            });
            Assert.Equal(new[] { "DNRTBW DF False", "RT DNDFBW False", "True" }, read);
        }
    }
}
