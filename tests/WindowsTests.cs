/*
 * Checks MYSQL calls that go through Win32 functions: the timer that closes a box captioned 提示,
 * the network status, window animation, and the hint and error paths of the Excel export. The
 * timing tests arm StartKiller and require the call to end within 2.5 to 6 s. That shows the box
 * was closed by the killer after about 3 s, and not by the 10 s fallback in Boxes.ClosedAfter.
 */
using System;
using System.Diagnostics;
using System.Windows.Forms;
using Xunit;

namespace brivatro.Tests
{
    /// <summary>Helpers that run through the user32 and wininet stand-in (stubs/win32.c).</summary>
    public class WindowsTests
    {
        /// <summary>Arms StartKiller as XXTZ does, then times the call; a box left open is closed after 10 s.</summary>
        static long MillisecondsWithKiller(Action call)
        {
            // Each call arms a fresh killer on a new instance. It has to be armed before the call
            // under test shows its box.
            new MYSQL().StartKiller();
            Stopwatch watch = Stopwatch.StartNew();
            // A null caption means the fallback timer had nothing to close, so any box was closed
            // by the killer.
            Assert.Null(Boxes.ClosedAfter(10000, call));
            return watch.ElapsedMilliseconds;
        }

        [Fact]
        public void StartKiller_ClosesABoxCaptionedTiShiAfterAboutThreeSeconds()
        {
            long elapsed = MillisecondsWithKiller(() => MessageBox.Show("test", "提示"));
            Assert.InRange(elapsed, 2500, 6000);
        }

        [Fact]
        public void GetNetConStatus_IsZeroWhenAnInterfaceIsUp()
        {
            Assert.Equal(0, MYSQL.GetNetConStatus());
        }

        [Fact]
        public void AnimateWindow_HidesAndShowsAForm()
        {
            using (Form form = new Form { Text = "animate" })
            {
                form.Show();
                // Processes pending messages so that the window is mapped before xwininfo is asked
                // about it.
                Application.DoEvents();
                Assert.Equal("IsViewable", MapState(form.Handle));
                // AW_HIDE must unmap the window and AW_ACTIVATE must map it again, and each call
                // must return true.
                Assert.True(MYSQL.AnimateWindow(form.Handle, 200, MYSQL.AW_HIDE));
                Assert.NotEqual("IsViewable", MapState(form.Handle));
                Assert.True(MYSQL.AnimateWindow(form.Handle, 200, MYSQL.AW_ACTIVATE));
                Assert.Equal("IsViewable", MapState(form.Handle));
            }
        }

        static string MapState(IntPtr window)
        {
            // Asks the X server for the state of the window identified by its handle.
            ProcessStartInfo start = new ProcessStartInfo("xwininfo", "-id " + window) { UseShellExecute = false, RedirectStandardOutput = true };
            using (Process process = Process.Start(start))
            {
                string output = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                // Takes the text after "Map State: " (11 characters) up to the end of that line,
                // for example IsViewable or IsUnMapped.
                int at = output.IndexOf("Map State: ", StringComparison.Ordinal);
                return output.Substring(at + 11).Split('\n')[0].Trim();
            }
        }

        [Fact]
        public void ExplortEXcel_OnAnEmptyGrid_ShowsItsHint()
        {
            // An empty grid makes both export methods show their hint box. The killer closes it,
            // so each call takes about 3 s.
            Assert.InRange(MillisecondsWithKiller(() => MYSQL.ExplortEXcel("export", new DataGridView())), 2500, 6000);
            Assert.InRange(MillisecondsWithKiller(() => MYSQL.ExplortEXcel_SaveFileName("export.xlsx", new DataGridView())), 2500, 6000);
        }

        [Fact]
        public void ExplortEXcel_WhenItsSaveDialogIsCancelled_ExportsNothing()
        {
            DataGridView grid = new DataGridView();
            grid.Columns.Add("a", "A");
            grid.Rows.Add("1");
            string dialog = null;
            // The dialog is closed, so cancelled, after 1 s; a box that the export still shows is
            // closed after 3 s.
            Assert.Null(Boxes.ClosedAfter(3000, () => dialog = Boxes.ClosedAfter(1000, () => MYSQL.ExplortEXcel("export.xlsx", grid))));
            // A caption here shows that a dialog was open at 1 s and was closed there, which
            // counts as a cancel. The outer null shows that nothing was still open at 3 s.
            Assert.NotNull(dialog);
        }

        [Fact]
        public void ExplortEXcel_SaveFileName_ReportsThatExcelCannotBeCreated()
        {
            DataGridView grid = new DataGridView();
            grid.Columns.Add("a", "A");
            grid.Rows.Add("1");
            // Excel cannot be created here, so the export shows a box. Timing the call against the
            // killer's window shows that box closing after about 3 s.
            Assert.InRange(MillisecondsWithKiller(() => MYSQL.ExplortEXcel_SaveFileName("export.xlsx", grid)), 2500, 6000);
        }
    }
}
