/*
 * Tests the ePerformance widget form by calling its event handlers directly: the express button
 * with and without presenters, hiding and showing, and clicks and drags on its icon.
 * LaunchReceiver is a form whose WndProc records the WParam of message 0x903, so the click test
 * can see what the widget posts to the framework's window. Scratch.Eventually pumps this thread's
 * messages, which lets that posted message arrive before the check.
 */
using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using Alririo.Empowering.ePerformance.Presenters;
using Alririo.Empowering.ePerformance.Widget;
using Xunit;

namespace Alririo.Empowering.ePerformance.Tests
{
    /// <summary>Stands where the framework's main window stands: it records WM_ETFLAUNCH.</summary>
    class LaunchReceiver : Form
    {
        /// <summary>
        /// -1 until the message arrives, so a recorded 0 or 5000 is distinguishable from nothing.
        /// </summary>
        public int LaunchedWith = -1;

        public LaunchReceiver()
        {
            // Given the title of the framework's main window that this form stands in for.
            Text = "Alririo Empowering Technology";
        }

        protected override void WndProc(ref Message m)
        {
            // Records the WParam, then passes every message on to the base handler.
            if (m.Msg == 0x903)
                LaunchedWith = m.WParam.ToInt32();
            base.WndProc(ref m);
        }
    }

    public class WidgetTests
    {
        static string text(Form form, string name)
        {
            // Looks only at the form's direct children; the named control must exist or indexing
            // [0] throws.
            return form.Controls.Find(name, false)[0].Text;
        }

        // Alone, with no presenters, the widget shows its introduction and its button does nothing.
        [Fact]
        public void AloneItShowsItsIntroductionAndTheButtonDoesNothing()
        {
            using (ePerformanceWidget widget = new ePerformanceWidget())
            {
                widget.Show();
                Assert.Equal("Free memory and clean up disk junk with one click.", text(widget, "label"));
                // Handlers are called directly with a null sender; without presenters the figure
                // stays "---".
                widget.expressOpt(null, EventArgs.Empty);
                Assert.Equal("---", text(widget, "releasedDiskSize"));
                Assert.True(widget.Controls.Find("label", false)[0].Visible);
            }
        }

        // The button frees memory and empties only the express items; hiding resets the figures.
        [Fact]
        public void ExpressOptimisationShowsWhatItFreedAndHidingResets()
        {
            DiskFixture.Fill();
            DiskPresenter disk = new DiskPresenter();
            using (ePerformanceWidget widget = new ePerformanceWidget())
            {
                widget.Memory = new MemoryPresenter();
                widget.Disk = disk;
                widget.Show();
                widget.expressOpt(null, EventArgs.Empty);

                // Content 1500 + TMPDIR 500 + Trash 3072 bytes; the cookies are not an express item.
                Assert.Equal("4.95 KB", text(widget, "releasedDiskSize"));
                // Released memory is shown in bytes and is never negative.
                Assert.EndsWith(" B", text(widget, "releasedMemSize"));
                Assert.False(text(widget, "releasedMemSize").StartsWith("-"));
                Assert.Equal(2, disk.InternetCookiesNumber);
                Assert.Empty(Directory.GetFiles(Scratch.Cache("Content")));

                // Nothing is left to empty, so the second run reports 0.00 B.
                widget.expressOpt(null, EventArgs.Empty);
                Assert.Equal("0.00 B", text(widget, "releasedDiskSize"));

                // Hiding resets both figures to "---"; showing again brings back the introduction
                // and hides the memory figure.
                widget.Hide();
                Assert.Equal("---", text(widget, "releasedDiskSize"));
                Assert.Equal("---", text(widget, "releasedMemSize"));
                widget.Show();
                Assert.True(widget.Controls.Find("label", false)[0].Visible);
                Assert.False(widget.Controls.Find("releasedMemSize", false)[0].Visible);
            }
        }

        // A click posts WM_ETFLAUNCH with 5000 to the framework's window; a drag moves the widget and posts nothing.
        [Fact]
        public void AClickLaunchesTheFrameworkPageAndADragMovesTheWidget()
        {
            using (LaunchReceiver framework = new LaunchReceiver())
            using (ePerformanceWidget widget = new ePerformanceWidget())
            {
                framework.Show();
                widget.Show();
                Point start = widget.Location;
                // Press at (10, 10), then move to (40, 30): the widget moves by (30, 20).
                widget.mouseDownOnAPIcon(null, new MouseEventArgs(MouseButtons.Left, 1, 10, 10, 0));
                widget.mouseMoveOnAPIcon(null, new MouseEventArgs(MouseButtons.Left, 0, 40, 30, 0));
                widget.callAP(null, EventArgs.Empty);
                Assert.Equal(new Point(start.X + 30, start.Y + 20), widget.Location);
                // After a drag, the release posts nothing within one second.
                Assert.False(Scratch.Eventually(() => framework.LaunchedWith != -1, 1));

                widget.mouseDownOnAPIcon(null, new MouseEventArgs(MouseButtons.Left, 1, 10, 10, 0));
                // A press without a move followed by callAP counts as a click and posts 5000.
                widget.callAP(null, EventArgs.Empty);
                Assert.True(Scratch.Eventually(() => framework.LaunchedWith == 5000));
            }
        }
    }
}
