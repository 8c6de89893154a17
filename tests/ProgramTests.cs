using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using Xunit;
using AlertGui = DorraNo.IxlaNex.SDK.Samples.SimpleAlertGUI;
using Shared = DorraNo.IxlaNex.SDK.Samples.Shared;
using Tabs = DorraNo.IxlaNex.SDK.Samples.SimpleTabs;

namespace DorraNo.IxlaNex.API.News.Tests
{
    /// <summary>
    /// One test per program job of JOBS.md: the console programs run as processes in a folder
    /// holding their LoginInfo.txt and FilterInfo.txt, the windows in-process on a UI thread.
    /// </summary>
    public class ProgramTests
    {
        /// <summary>
        /// A temp folder with LoginInfo.txt for the stand-in, and FilterInfo.txt when given.
        /// </summary>
        internal static string Folder(int port, string password, string filterInfo)
        {
            string dir = Path.Combine(Path.GetTempPath(), "ixlanex-prog-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            File.WriteAllText(Path.Combine(dir, "LoginInfo.txt"), "UserName=demo\nPassword=" + password +
                "\nServerName=127.0.0.1\nServerPort=" + port + "\nDirectConnection=True\n");
            if (filterInfo != null)
            {
                File.WriteAllText(Path.Combine(dir, "FilterInfo.txt"), filterInfo);
            }
            return dir;
        }

        private static string Exe(string project, string name)
        {
            return Path.Combine(StandIn.Root, project, "bin", "Release", "net48", name);
        }

        private static Process Start(string file, string args, string dir)
        {
            ProcessStartInfo psi = new ProcessStartInfo(file, args);
            psi.UseShellExecute = false;
            psi.RedirectStandardInput = true;
            psi.RedirectStandardOutput = true;
            psi.WorkingDirectory = dir;
            return Process.Start(psi);
        }

        /// <summary>
        /// Runs a console program to its last line, "Press any key to end." (ReadKey returns at once
        /// on redirected input), and returns what it printed. Mono 6.8 now and then hangs at exit
        /// after Main has returned, even for a program of a few lines, so such a process is killed.
        /// </summary>
        private static string RunToEnd(string exe, string dir)
        {
            using (Process p = Start("mono", "\"" + exe + "\"", dir))
            {
                p.StandardInput.Close();
                StringBuilder output = new StringBuilder();
                Task reading = Task.Run(() =>
                {
                    string line;
                    while ((line = p.StandardOutput.ReadLine()) != null && !output.AppendLine(line).ToString().Contains("Press any key to end.")) { }
                });
                bool ended = reading.Wait(15000);
                if (!p.WaitForExit(5000)) { p.Kill(); }
                Assert.True(ended, exe + " did not end");
                return output.ToString();
            }
        }

        /// <summary>
        /// Stores "Alert For Demo" with backfill on, through the library, as an earlier run would.
        /// </summary>
        internal static void StoreAlert(StandIn server, string filter)
        {
            IxlaNexSession session = server.Connect();
            List<IAlert> alerts;
            IAlert alert = ServiceTests.RetrievedAlertMgr(session, out alerts).CreateAlertObject("Alert For Demo");
            alert.FilterString = filter;
            alert.BackFillEnabled = true;
            Assert.Null(ServiceTests.Update(alert));
            session.Stop();
        }

        internal static List<Shared.Headline> Rows(DataGridView grid)
        {
            return grid.Rows.Cast<DataGridViewRow>().Select(r => (Shared.Headline)r.DataBoundItem).ToList();
        }

        [Fact]
        public void Job1_WireSourcesConsoleListsEntitledWiresOrTheLoginError()
        {
            using (StandIn server = new StandIn())
            {
                string exe = Exe("DorraNo.IxlaNex.SDK.Samples.SimpleWireSourcesDisplayConsole", "SimpleWireSourcesDisplayConsole.exe");
                string output = RunToEnd(exe, Folder(server.Port, "demo123", null));
                Assert.Contains("1) Dow Jones News - Dow Jones - News - DJ\n" +
                    "\t1) Dow Jones Newswires - Dow Jones - Newswires - DN\n" +
                    "\t2) Dow Jones Forex - Dow Jones - Forex - DF\n" +
                    "2) Reuters News - Reuters - News - RT\n" +
                    "\t1) Reuters Financial - Reuters - Financial - RF\n" +
                    "3) Business Wire - Business Wire - Press Releases - BW\n", output);
                Assert.DoesNotContain("4)", output);

                output = RunToEnd(exe, Folder(server.Port, "wrong", null));
                Assert.Contains("ERROR 102: Invalid password.", output);
                Assert.DoesNotContain("entitled wires", output);
            }
        }

        [Fact]
        public void Job2_SearchConsolePagesThroughEveryPageToConsoleAndFiles()
        {
            using (StandIn server = new StandIn())
            {
                // 70 matches: more than the 64 a page holds, so a second page must be fetched.
                for (int i = 1; i <= 70; i++)
                {
                    server.Publish(string.Format("STORY|PG{0:D2}|0|DN|5|Paging story {0}|Syn {0}.|IBM:9|TEC:5||Body.", i));
                }
                while (!server.Output.Take().Contains("PG70")) { }
                string dir = Folder(server.Port, "demo123", "// only the published stories\nFilterString=Paging\nDateRange=PreviousXHours:1\n");

                string output = RunToEnd(Exe("DorraNo.IxlaNex.SDK.Samples.SimpleSearchConsole", "SimpleSearchConsole.exe"), dir);

                Assert.StartsWith("Published            Code  Headline\n" + new string('-', 79) + "\n", output);
                List<string> lines = output.Split('\n').Where(l => l.Contains("  DJNW  Paging story ")).ToList();
                Assert.Equal(70, lines.Count);
                Assert.Equal(70, lines.Distinct().Count());
                string[] files = Directory.GetFiles(dir, "PG*.txt", SearchOption.AllDirectories);
                Assert.Equal(70, files.Length);
                Assert.All(files, f => Assert.Equal(DateTime.Now.ToString("yyyy-MM-dd"), Path.GetFileName(Path.GetDirectoryName(f))));
                string first = File.ReadAllText(files.Single(f => Path.GetFileName(f).StartsWith("PG01 ")));
                Assert.Equal("PG01\n\nPaging story 1\n\nSyn 1.\n\nIBM\n", first.Replace("\r", ""));
            }
        }

        [Fact]
        public void Job3_AlertConsoleStreamsTheFilteredAlertUntilEscape()
        {
            using (StandIn server = new StandIn())
            {
                StoreAlert(server, "*");
                string dir = Folder(server.Port, "demo123", "// the file's filter replaces the stored *\nFilterString=IBM\n");
                string exe = Exe("DorraNo.IxlaNex.SDK.Samples.SimpleAlertConsole", "SimpleAlertConsole.exe");
                // SimpleAlertConsole polls Console.KeyAvailable, which needs a terminal: script gives it a pty.
                using (Process p = Start("script", "-qfec \"mono '" + exe + "'\" /dev/null", dir))
                {
                    List<string> seen = new List<string>();
                    new Thread(() =>
                    {
                        string l;
                        while ((l = p.StandardOutput.ReadLine()) != null) { lock (seen) { seen.Add(l); } }
                    }) { IsBackground = true }.Start();
                    Func<string, bool> printed = text => { lock (seen) { return seen.Any(l => l.Contains(text)); } };
                    try
                    {
                        for (int i = 0; i < 30 && !printed("DJNW  IBM raises full-year outlook after strong cloud q..."); i++) { Thread.Sleep(500); }
                        // Mono's console takes the first keys as the terminal's answer to the cursor
                        // query it sends at start, so Esc is repeated until the streaming ends.
                        for (int i = 0; i < 30 && !printed("Press any key to end."); i++)
                        {
                            p.StandardInput.Write("\u001b");
                            p.StandardInput.Flush();
                            Thread.Sleep(500);
                        }
                        p.StandardInput.Write("q");
                        p.StandardInput.Flush();
                        // Mono's rare hang at exit is left to the kill below.
                        p.WaitForExit(5000);
                    }
                    finally
                    {
                        if (!p.HasExited) { p.Kill(); }
                    }
                    Assert.Contains(seen, l => l.Contains("DJNW  IBM raises full-year outlook after strong cloud q..."));
                    Assert.Contains(seen, l => l.Contains("Press any key to end."));
                    Assert.Contains(seen, l => l.Contains("DJNW  IBM to buy software maker for $2 billion"));
                    Assert.DoesNotContain(seen, l => l.Contains("Microsoft and OpenAI"));
                }
            }
        }

        [Fact]
        public void Job4_AlertGuiStreamsBackfillsIntoTheGridAndCloseDeletesTheAlert()
        {
            using (StandIn server = new StandIn())
            {
                LogLines log = new LogLines();
                IxlaNexSession session = server.Connect(log);
                session.EventLoggerConfig.LogLvl = LogLevel.Info;
                UiThread ui = UiThread.Loop;
                int ends = ui.Ends;
                ui.Do(() => new AlertGui.AlertMgrRetrievalWnd(session).Show());
                Form main = ui.Wait(() => Application.OpenForms.OfType<AlertGui.MainWnd>().FirstOrDefault());
                DataGridView grid = ui.Do(() =>
                {
                    UiThread.Find<TextBox>(main, "m_txtFilterString").Text = "IBM";
                    UiThread.Find<CheckBox>(main, "m_chkBackFills").Checked = true;
                    UiThread.Find<Button>(main, "m_btnStartStreaming").PerformClick();
                    return UiThread.Find<DataGridView>(main, "m_Headlines");
                });
                ui.Until(() => grid.RowCount > 0, "backfilled rows");
                List<Shared.Headline> rows = ui.Do(() => Rows(grid));
                Assert.Contains(rows, h => h.RID() == "ST1001");
                Assert.All(rows, h => Assert.Contains("IBM", h.HeadlineText));

                ui.Do(() => UiThread.Find<Button>(main, "m_btnClose").PerformClick());
                Assert.True(ui.EndsAfter(ends), "Close did not end the message loop");
                // Close deletes the alert and stops the session at once. The program's process ends
                // then, but this one lives on, so the session's shutdown may reach the server
                // first: the delete is awaited on the socket, and the server's part is ServiceTests'.
                while (!log.Lines.Take().EndsWith("Payload[K 1|]")) { }
            }
        }

        [Fact]
        public void Job5_TabsStreamTheStoredAlertAtOnceAndANewSearchFindsHeadlines()
        {
            using (StandIn server = new StandIn())
            {
                StoreAlert(server, "IBM");
                IxlaNexSession session = server.Connect();
                UiThread ui = UiThread.Loop;
                int ends = ui.Ends;
                ui.Do(() => new Tabs.AlertMgrRetrievalWnd(session).Show());
                Form main = ui.Wait(() => Application.OpenForms.OfType<Tabs.MainWnd>().FirstOrDefault());
                TabControl tabs = ui.Do(() => UiThread.Find<TabControl>(main, "m_tabPages"));
                Assert.Equal("Alert For Demo", ui.Do(() => tabs.TabPages.Cast<TabPage>().Single().Text));
                DataGridView alertGrid = ui.Do(() => UiThread.Find<DataGridView>(tabs.TabPages[0], "m_Headlines"));
                ui.Until(() => alertGrid.RowCount > 0, "the stored alert's rows");
                Assert.All(ui.Do(() => Rows(alertGrid)), h => Assert.Contains("IBM", h.HeadlineText));

                TabPage page = ui.Do(() =>
                {
                    UiThread.Find<Button>(main, "m_btnNewSearch").PerformClick();
                    return tabs.TabPages[1];
                });
                // The headline-limit check refuses a limit beyond 16 bits with a message and
                // starts no search, so Search stays enabled.
                string refusal = ui.Do(() =>
                {
                    UiThread.Find<TextBox>(page, "m_txtLimit").Text = "65536";
                    UiThread.Find<Button>(page, "m_btnSearch").PerformClick();
                    Form box = Application.OpenForms.OfType<Shared.MessageBoxWnd>().Single();
                    string text = UiThread.Find<Label>(box, "m_txtMessage").Text + UiThread.Find<Button>(page, "m_btnSearch").Enabled;
                    box.Close();
                    return text;
                });
                Assert.Equal("Headline limit must be an integer.True", refusal);

                DataGridView searchGrid = ui.Do(() =>
                {
                    UiThread.Find<TextBox>(page, "m_txtLimit").Text = "64";
                    UiThread.Find<TextBox>(page, "m_txtFilterString").Text = "Microsoft";
                    UiThread.Find<Button>(page, "m_btnSearch").PerformClick();
                    return UiThread.Find<DataGridView>(page, "m_Headlines");
                });
                ui.Until(() => searchGrid.RowCount > 0, "search rows");
                List<Shared.Headline> rows = ui.Do(() => Rows(searchGrid));
                Assert.Equal("ST1002", rows[0].RID());
                Assert.All(rows, h => Assert.Contains("Microsoft", h.HeadlineText));

                ui.Do(() => UiThread.Find<Button>(main, "m_btnExit").PerformClick());
                Assert.True(ui.EndsAfter(ends), "Exit did not end the message loop");
            }
        }
    }

    /// <summary>
    /// The one WinForms message loop of the test run, on its own STA thread; Do runs code on it.
    /// Mono posts Application.Exit's quit to the first thread that ran a loop, so the windows of
    /// every test live on this thread, and the loop is run again each time a window ends it.
    /// </summary>
    public sealed class UiThread
    {
        public static readonly UiThread Loop = new UiThread();

        private Control m_Marshal;
        private int m_Ends;

        private UiThread()
        {
            // The library hops from queue to queue on pool threads, and a pool that grows slowly
            // would let the session's stop overtake the alert's delete.
            ThreadPool.SetMinThreads(32, 32);
            ManualResetEvent ready = new ManualResetEvent(false);
            Thread thread = new Thread(() =>
            {
                m_Marshal = new Control();
                IntPtr handle = m_Marshal.Handle;
                ready.Set();
                while (true)
                {
                    Application.Run();
                    Interlocked.Increment(ref m_Ends);
                }
            });
            thread.SetApartmentState(ApartmentState.STA);
            thread.IsBackground = true;
            thread.Start();
            ready.WaitOne();
        }

        /// <summary>
        /// How often a window has ended the loop so far.
        /// </summary>
        public int Ends { get { return m_Ends; } }

        /// <summary>
        /// Whether a window ends the loop again within 15 seconds.
        /// </summary>
        public bool EndsAfter(int ends)
        {
            for (int i = 0; i < 150 && m_Ends == ends; i++) { Thread.Sleep(100); }
            return m_Ends > ends;
        }

        public T Do<T>(Func<T> f)
        {
            return (T)m_Marshal.Invoke(f);
        }

        public void Do(Action a)
        {
            m_Marshal.Invoke(a);
        }

        /// <summary>
        /// Polls on the UI thread until the probe gives something, for at most 15 seconds.
        /// </summary>
        public T Wait<T>(Func<T> probe) where T : class
        {
            for (int i = 0; i < 150; i++)
            {
                T found = Do(probe);
                if (found != null) { return found; }
                Thread.Sleep(100);
            }
            Assert.Fail("nothing came in time: " + typeof(T).Name);
            return null;
        }

        public void Until(Func<bool> condition, string what)
        {
            Wait(() => condition() ? what : null);
        }

        public static T Find<T>(Control root, string name) where T : Control
        {
            return (T)root.Controls.Find(name, true).First(c => c is T);
        }
    }
}
