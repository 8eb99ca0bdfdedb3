/*
 * Drives the ePerformance plug-in the way a host would. Each test gets a new plug-in whose page
 * sits in a shown form, with the disk fixture filled first, and works it through its function
 * buttons and the named child controls of its views. Small helpers find a view by type, press a
 * function button by its text, and read or click a child control by name. The tests check the
 * identity and tooltip, the images and the drag cursor as the X server shows it, page switching,
 * each page's figures and actions, the registry switches, help launching and the widget's life
 * cycle. Figures that appear only after work is done are checked through Scratch.Eventually rather
 * than at once.
 */
using System;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using Alririo.Empowering.ePerformance.Plugin;
using Alririo.Empowering.ePerformance.Plugin.Views;
using Alririo.Empowering.ePerformance.Widget;
using Alririo.Empowering.Framework.Interface;
using Alririo.Empowering.Shared;
using Xunit;

namespace Alririo.Empowering.ePerformance.Tests
{
    /// <summary>The plug-in as a host joins it: its page in a window, its function buttons clicked.</summary>
    public class PluginTests : IDisposable
    {
        readonly ePerformancePlugin plugin;
        readonly Form host = new Form();

        /// <summary>
        /// The fixture is filled before the plug-in is made, so the figures the pages read are the
        /// ones the disk and express tests expect. The page is in a shown form before ShowPage is
        /// called.
        /// </summary>
        public PluginTests()
        {
            DiskFixture.Fill();
            plugin = new ePerformancePlugin();
            host.Controls.Add(plugin.AppPage);
            host.Show();
            plugin.ShowPage();
        }

        /// <summary>
        /// Closes any widget a test opened before the form that holds the page is disposed.
        /// </summary>
        public void Dispose()
        {
            plugin.CloseWidget();
            host.Dispose();
        }

        T page<T>() where T : Control
        {
            // Single throws when no direct child, or more than one, is of type T, so each view
            // type must appear exactly once on the page.
            return plugin.AppPage.Controls.OfType<T>().Single();
        }

        void enter(string pageName)
        {
            // The function buttons are RadioButtons matched by their Text. PerformClick on a
            // RadioButton checks it and raises Click.
            plugin.AppFuncBtns.Cast<RadioButton>().Single(b => b.Text == pageName).PerformClick();
        }

        static string text(Control page, string name)
        {
            // With false, Find searches only direct children, and [0] throws when no control has
            // that name.
            return page.Controls.Find(name, false)[0].Text;
        }

        static void click(Control page, string name)
        {
            ((Button)page.Controls.Find(name, false)[0]).PerformClick();
        }

        // The identity the host reads.
        [Fact]
        public void ItNamesItselfAndItsFeatures()
        {
            Assert.Equal("Alririo ePerformance Management", plugin.AppName);
            Assert.Equal("Alririo ePerformance Management,1.0.0", plugin.Version[0]);
            Assert.Equal(5000, plugin.ID);
            Assert.Equal(new[] { AppFeature.WIDGET, AppFeature.MODELIZATION }, plugin.AppFeatures.ToArray());
        }

        // The tooltip carries the free memory, and a timer asks the host to read it again.
        [Fact]
        public void TheTooltipShowsFreeMemoryAndIsRefreshed()
        {
            int updates = 0;
            plugin.OnUpdateApp += delegate { updates++; };
            // The pattern needs whole megabytes and one decimal, as in "... free memory: 1536.0
            // MB".
            Assert.Matches(new Regex(@"^Alririo ePerformance Management - free memory: \d+\.\d MB$"), plugin.Tooltip);
            // A timer raises the update, so the count is awaited rather than checked at once.
            Assert.True(Scratch.Eventually(() => updates > 0, 7));
        }

        // The images come from the plug-in's resources; without a cursor file the hand is
        // used, and a cursor file under the base folder is the cursor that a control wears.
        [Fact]
        public void ImagesComeFromTheResourcesAndTheCursorFromItsFileElseTheHand()
        {
            Assert.Equal(48, plugin.AppIcon.Width);
            Assert.Equal(48, plugin.AppHoverImage[0].Width);
            Assert.Equal(160, plugin.AppHoverTextImage.Width);
            Assert.Equal(48, plugin.AppFormImage.Width);
            Assert.Equal(160, plugin.AppFormTextImage.Width);
            // BaseFolder is pointed at a folder under XDG_DATA_HOME whose ePerformance folder is
            // cleared first. With no cursor file there, Assert.Same expects the shared
            // Cursors.Hand instance.
            string baseFolder = Path.Combine(Environment.GetEnvironmentVariable("XDG_DATA_HOME"), "cursor");
            Scratch.Clear(Path.Combine(baseFolder, "ePerformance"));
            RegControl.RegSetValue(@"HKLM\SOFTWARE\Alririo\Empowering Technology 2.0\Framework\BaseFolder", baseFolder);
            Assert.Same(Cursors.Hand, plugin.AppDNDCursor);

            File.WriteAllBytes(Path.Combine(baseFolder, "ePerformance", "ePerformance.cur"), monochromeCursor());
            // A new plug-in reads the cursor after the file exists.
            Cursor cursor = new ePerformancePlugin().AppDNDCursor;
            Assert.NotSame(Cursors.Hand, cursor);
            Control icon = new Control { Size = new System.Drawing.Size(48, 48), Cursor = cursor };
            host.Controls.Add(icon);
            icon.BringToFront();
            // The pointer is moved to the middle of the 48x48 control, which is in front of the
            // page, so X shows that control's cursor. The reading must then give the file's size,
            // hotspot and colours.
            Cursor.Position = icon.PointToScreen(new System.Drawing.Point(24, 24));
            Assert.True(Scratch.Eventually(() => shownCursor() == "32x32 hot 5,9 top ffffffff bottom ff000000"));
        }

        // A cursor file of one 32x32 image, one bit a pixel, hotspot (5, 9): white above, black below.
        static byte[] monochromeCursor()
        {
            MemoryStream file = new MemoryStream();
            BinaryWriter write = new BinaryWriter(file);
            foreach (short value in new short[] { 0, 2, 1, 0x2020, 0, 5, 9, 304, 0, 22, 0, 40, 0, 32, 0, 64, 0, 1, 1 })
                write.Write(value);
            write.Write(new byte[24]);
            write.Write(new byte[] { 0, 0, 0, 0, 255, 255, 255, 0 });
            write.Write(new byte[64]);
            write.Write(Enumerable.Repeat((byte)255, 64).ToArray());
            write.Write(new byte[128]);
            return file.ToArray();
        }

        [DllImport("libX11.so.6")]
        static extern IntPtr XOpenDisplay(IntPtr name);
        [DllImport("libX11.so.6")]
        static extern int XCloseDisplay(IntPtr display);
        [DllImport("libXfixes.so.3")]
        static extern IntPtr XFixesGetCursorImage(IntPtr display);

        // The cursor that the X server shows: size, hotspot, and its top-left and bottom-left pixels.
        static string shownCursor()
        {
            // With no name, XOpenDisplay uses the DISPLAY variable.
            IntPtr display = XOpenDisplay(IntPtr.Zero);
            IntPtr image = XFixesGetCursorImage(display);
            // These offsets follow XFixesCursorImage on a 64-bit system: x and y at 0 and 2, width
            // and height at 4 and 6, and the hotspot at 8 and 10. The 8-byte serial comes next,
            // then the pixel pointer at 24.
            int width = Marshal.ReadInt16(image, 4), height = Marshal.ReadInt16(image, 6);
            IntPtr pixels = Marshal.ReadIntPtr(image, 24);
            string shown = string.Format("{0}x{1} hot {2},{3} top {4:x8} bottom {5:x8}", width, height,
                Marshal.ReadInt16(image, 8), Marshal.ReadInt16(image, 10),
                (uint)Marshal.ReadInt64(pixels), (uint)Marshal.ReadInt64(pixels, 8 * width * (height - 1)));
            XCloseDisplay(display);
            return shown;
        }

        // Each function button enters its page; ShowPage goes back to Express.
        [Fact]
        public void FunctionButtonsSwitchPagesAndShowPageResets()
        {
            // Express is the page left visible by the ShowPage in the constructor.
            Assert.True(page<ExpressView>().Visible);
            enter("Disk");
            Assert.True(page<DiskView>().Visible);
            Assert.False(page<ExpressView>().Visible);
            enter("Speed");
            Assert.False(page<DiskView>().Visible);
            // There are four function buttons, and only the last, Speed, is checked after entering
            // it.
            Assert.Equal(new[] { false, false, false, true }, plugin.AppFuncBtns.Cast<RadioButton>().Select(b => b.Checked).ToArray());
            // A second ShowPage returns to Express and checks the first button again.
            plugin.ShowPage();
            Assert.True(page<ExpressView>().Visible);
            Assert.False(page<SpeedView>().Visible);
            Assert.True(((RadioButton)plugin.AppFuncBtns[0]).Checked);
        }

        // The express optimisation empties the express items; the advanced button leads to the Memory page.
        [Fact]
        public void ExpressOptimisationEmptiesTheExpressItemsAndAdvancedGoesToMemory()
        {
            ExpressView express = page<ExpressView>();
            // The junk figure fills in later; 4.95 KB is the total the filled fixture gives, the
            // same figure the widget test expects.
            Assert.True(Scratch.Eventually(() => text(express, "expressJunk") == "4.95 KB"));
            Assert.EndsWith(" MB", text(express, "availMemory"));
            click(express, "expressOptimize");
            // After the optimisation the figure is 0.00 B, while two files are still in the
            // Cookies cache folder.
            Assert.True(Scratch.Eventually(() => text(express, "expressJunk") == "0.00 B"));
            Assert.Equal(2, Directory.GetFiles(Scratch.Cache("Cookies")).Length);
            // The advanced button must both show the Memory view and check the second function
            // button.
            click(express, "advanced");
            Assert.True(page<MemoryView>().Visible);
            Assert.True(((RadioButton)plugin.AppFuncBtns[1]).Checked);
        }

        // Without the service: the figures, optimise now reloading them, the switches read back, no suggestion.
        [Fact]
        public void MemoryPageShowsTheFiguresAndReloadsThemAfterOptimising()
        {
            enter("Memory");
            MemoryView memory = page<MemoryView>();
            // A separate MemoryPresenter gives the total the page should show in MB with one
            // decimal; 8589934592 bytes, for example, gives "8192.0 MB".
            long total = new Presenters.MemoryPresenter().TotalPhysicalMemory;
            Assert.Equal(Common.GetSizeString(total, "MB", 1), text(memory, "totalMemory"));
            // A marker text shows whether optimise now writes the figure again.
            memory.Controls.Find("availMemory", false)[0].Text = "stale";
            click(memory, "optimizeNow");
            Assert.True(Scratch.Eventually(() => text(memory, "availMemory") != "stale"));

            CheckBox autoMemOpt = (CheckBox)memory.Controls.Find("autoMemOpt", false)[0];
            bool state = autoMemOpt.Checked;
            // The assert expects the box to go back to its earlier state after the toggle, so the
            // state shown is the one read back, not the one clicked.
            autoMemOpt.Checked = !state;
            Assert.Equal(state, autoMemOpt.Checked);
            Assert.False(memory.Controls.Find("upgradeSuggestion", false)[0].Visible);
        }

        // Each figure shows, and each empty action clears its own.
        [Fact]
        public void DiskPageShowsEachFigureAndEachEmptyClearsIt()
        {
            enter("Disk");
            DiskView disk = page<DiskView>();
            string[] names = { "tmpInternetFiles", "tmpSystemFiles", "internetCookies", "recycleBin", "recentlyAccessedURLs", "savedInternetPwds" };
            string[] filled = { "1.46 KB", "500.00 B", "2", "3.00 KB", "3", "3" };
            string[] empty = { "0.00 B", "0.00 B", "0", "0.00 B", "0", "0" };
            // All six figures, in the order of names, must match the filled fixture. The counts
            // have no unit, and the sizes have two decimals.
            Assert.True(Scratch.Eventually(() => names.Select(n => text(disk, n)).SequenceEqual(filled)));
            for (int i = 0; i < names.Length; i++)
            {
                // Each empty button's name is "empty" plus the figure's name with its first letter
                // capitalised, so tmpInternetFiles gives emptyTmpInternetFiles.
                click(disk, "empty" + char.ToUpper(names[i][0]) + names[i].Substring(1));
                // The figure's name is the assert message, so a failure tells which action did not
                // clear its figure.
                Assert.True(Scratch.Eventually(() => text(disk, names[i]) == empty[i]), names[i]);
            }
            // Refresh reads every figure again, and all six must still be empty.
            click(disk, "refresh");
            Assert.True(Scratch.Eventually(() => names.Select(n => text(disk, n)).SequenceEqual(empty)));
        }

        // A switch writes the registry and keeps the state read back; a state shown by the presenter writes nothing.
        [Fact]
        public void SpeedSwitchesWriteTheRegistryAndShownStatesDoNotWriteBack()
        {
            const string prefetcher = @"HKLM\SYSTEM\CurrentControlSet\Control\Session Manager\Memory Management\PrefetchParameters\EnablePrefetcher";
            const string shutdown = @"HKLM\SYSTEM\CurrentControlSet\Control\WaitToKillServiceTimeout";
            enter("Speed");
            SpeedView speed = page<SpeedView>();
            CheckBox turboStartup = (CheckBox)speed.Controls.Find("turboStartup", false)[0];
            // Clearing and then setting the box makes the check a real change, which must write 1
            // for the prefetcher.
            turboStartup.Checked = false;
            turboStartup.Checked = true;
            Assert.Equal(1, RegControl.RegGetValue(prefetcher));
            // Leaving Speed and entering it again must keep the box checked.
            enter("Express");
            enter("Speed");
            Assert.True(turboStartup.Checked);
            turboStartup.Checked = false;
            // Unchecking the box writes 3.
            Assert.Equal(3, RegControl.RegGetValue(prefetcher));

            RegControl.RegSetValue(shutdown, "20000");
            // Shows a checked state as the presenter would. The box checks, but the 20000 written
            // just before must stay, so showing a state writes nothing back.
            speed.SetTurboShutdownState(true);
            Assert.True(((CheckBox)speed.Controls.Find("turboShutdown", false)[0]).Checked);
            Assert.Equal("20000", RegControl.RegGetValue(shutdown));
        }

        // The help file under the framework's base folder goes to the desktop's opener.
        [Fact]
        public void HelpOpensTheHelpFile()
        {
            // The base folder is a scratch folder holding the help file at
            // ePerformance\ePerformance.chm and a bin folder for a fake xdg-open.
            string scratch = Path.Combine(Environment.GetEnvironmentVariable("XDG_DATA_HOME"), "help");
            Directory.CreateDirectory(Path.Combine(scratch, "bin"));
            Directory.CreateDirectory(Path.Combine(scratch, "ePerformance"));
            string helpFile = Path.Combine(scratch, "ePerformance", "ePerformance.chm");
            File.WriteAllText(helpFile, "help");
            string opened = Path.Combine(scratch, "opened.txt");
            // opened.txt is deleted first, so its presence proves that this launch ran.
            File.Delete(opened);
            string opener = Path.Combine(scratch, "bin", "xdg-open");
            // The fake opener writes the path it is given into opened.txt.
            File.WriteAllText(opener, "#!/bin/sh\necho \"$1\" > '" + opened + "'\n");
            System.Diagnostics.Process.Start("chmod", "+x " + opener).WaitForExit();
            string path = Environment.GetEnvironmentVariable("PATH");
            // With bin first on PATH, the lookup finds the fake xdg-open. The finally block
            // restores PATH for the other tests.
            Environment.SetEnvironmentVariable("PATH", Path.Combine(scratch, "bin") + ":" + path);
            RegControl.RegSetValue(@"HKLM\SOFTWARE\Alririo\Empowering Technology 2.0\Framework\BaseFolder", scratch);
            try
            {
                plugin.LaunchHelp();
                Assert.True(Scratch.Eventually(() => File.Exists(opened) && File.ReadAllText(opened).Trim() == helpFile));
            }
            finally
            {
                Environment.SetEnvironmentVariable("PATH", path);
            }
        }

        // As the plug-in joins it, the widget gets the plug-in's presenters and is made anew after closing.
        [Fact]
        public void TheWidgetSharesThePresentersAndIsMadeAnewAfterClosing()
        {
            plugin.ShowWidget();
            ePerformanceWidget widget = (ePerformanceWidget)plugin.Widget;
            Assert.True(widget.Visible);
            Assert.NotNull(widget.Memory);
            Assert.NotNull(widget.Disk);
            // expressOpt is called directly with a null sender. The released size must equal the
            // express total the express page shows.
            widget.expressOpt(null, EventArgs.Empty);
            Assert.Equal("4.95 KB", widget.Controls.Find("releasedDiskSize", false)[0].Text);
            plugin.HideWidget();
            Assert.False(widget.Visible);
            plugin.CloseWidget();
            // After CloseWidget, Widget gives a different instance.
            Assert.NotSame(widget, plugin.Widget);
        }
    }
}
