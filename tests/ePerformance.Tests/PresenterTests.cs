/*
 * Tests the memory, disk and speed presenters and models against this machine's memory figures,
 * scratch folders and registry values. RecordingView acts as the page for all three presenters and
 * logs every push under a name, so a test can check both the last value and how many times it
 * arrived. HoldingObserver holds a model's notifying thread so a test can see whether a second
 * worker starts. DiskFixture.Fill resets the scratch folders and writes known byte counts and
 * registry entries, so the expected arrays in the disk tests that call it follow from its numbers.
 * Pushes may come from worker threads or posted messages, so view checks wait through
 * Scratch.Eventually.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using Alririo.Empowering.ePerformance.Models;
using Alririo.Empowering.ePerformance.PresenterInterfaces;
using Alririo.Empowering.ePerformance.Presenters;
using Alririo.Empowering.Shared;
using Alririo.Empowering.Shared.Patterns;
using Xunit;

namespace Alririo.Empowering.ePerformance.Tests
{
    /// <summary>Records what the presenters push to a page.</summary>
    class RecordingView : IMemoryView, IDiskView, ISpeedView
    {
        /// <summary>
        /// Latest value pushed under each name; a later push of the same name overwrites it.
        /// </summary>
        public readonly Dictionary<string, long> Last = new Dictionary<string, long>();
        /// <summary>
        /// Every push in arrival order, one entry per call, so repeated pushes of one name can be
        /// counted.
        /// </summary>
        public readonly List<string> Calls = new List<string>();
        /// <summary>
        /// Locks because presenters may push from worker threads while the test thread reads; the
        /// boolean setters store 1 or 0 here.
        /// </summary>
        void set(string name, long value) { lock (this) { Last[name] = value; Calls.Add(name); } }
        /// <summary>
        /// Returns -1 for a name never pushed, so a test can tell "never sent" from a pushed zero.
        /// </summary>
        public long Get(string name) { lock (this) { long v; return Last.TryGetValue(name, out v) ? v : -1; } }
        /// <summary>
        /// Counts pushes rather than distinct values, so pushing the same value twice counts twice.
        /// </summary>
        public int Count(string name) { lock (this) { return Calls.Count(c => c == name); } }

        public void SetAvailMemory(long v) { set("AvailMemory", v); }
        public void SetAvailMemoryPercentage(int v) { set("AvailPercentage", v); }
        public void SetUsedMemory(long v) { set("UsedMemory", v); }
        public void SetUsedMemoryPercentage(int v) { set("UsedPercentage", v); }
        public void SetTotalMemory(long v) { set("TotalMemory", v); }
        /// <summary>
        /// Switch states are recorded as 1 for on and 0 for off, which the speed test compares with
        /// Get.
        /// </summary>
        public void SetAutoMemOptState(bool v) { set("AutoMemOpt", v ? 1 : 0); }
        public void SetAutoInformState(bool v) { set("AutoInform", v ? 1 : 0); }
        public void SetTmpInternetFilesSize(long v) { set("TmpInternetFiles", v); }
        public void SetTmpSystemFilesSize(long v) { set("TmpSystemFiles", v); }
        public void SetInternetCookiesNumber(long v) { set("InternetCookies", v); }
        public void SetRecycleBinSize(long v) { set("RecycleBin", v); }
        public void SetRecentlyAccessedURLsNumber(long v) { set("RecentlyAccessedURLs", v); }
        public void SetSavedInternetPwdsNumber(long v) { set("SavedInternetPwds", v); }
        public void SetTurboStartupState(bool v) { set("TurboStartup", v ? 1 : 0); }
        public void SetTurboShutdownState(bool v) { set("TurboShutdown", v ? 1 : 0); }
        public void SetPerformanceEnhanceState(bool v) { set("PerfEnhance", v ? 1 : 0); }
        public void SetDiskDefragState(bool v) { set("DiskDefrag", v ? 1 : 0); }
        public void SetNetworkBoosterState(bool v) { set("NetworkBooster", v ? 1 : 0); }
        public MemoryPresenter Memory { get; set; }
        public DiskPresenter Disk { get; set; }
        public SpeedPresenter Speed { get; set; }
        public Control ControlObject { get { return null; } }
    }

    /// <summary>Counts a model's notifications and keeps the notifying thread running until released.</summary>
    class HoldingObserver : IObserver
    {
        /// <summary>
        /// Written by the test thread and read in the spin loop on the model's thread; volatile
        /// lets that loop see the change.
        /// </summary>
        public volatile bool Release;
        /// <summary>
        /// Incremented with Interlocked on the notifying thread and polled by the test thread.
        /// </summary>
        public int Updates;
        public void Update(int type)
        {
            // Counts first, then spins until Release, so the model's thread stays inside this
            // notification and Updates == 1 means it is held here.
            Interlocked.Increment(ref Updates);
            while (!Release)
                Thread.SpinWait(1000);
        }
    }

    /// <summary>The six disk categories, filled with known amounts.</summary>
    static class DiskFixture
    {
        /// <summary>
        /// Key prefixes; Fill appends a value name to each to make one entry.
        /// </summary>
        public const string TypedUrls = @"HKCU\SOFTWARE\Microsoft\Internet Explorer\TypedURLs\";
        public const string SpwPasswords = @"HKCU\SOFTWARE\Microsoft\Internet Explorer\IntelliForms\SPW\";
        public const string Storage2Passwords = @"HKCU\SOFTWARE\Microsoft\Internet Explorer\IntelliForms\Storage2\";

        /// <summary>
        /// Yields {1500, 500, 2, 3072, 3, 3} in DiskPresenterTests' figure order: Content 1000+500,
        /// temp 300+200, two cookie files, trash 2048+1024, three history files, and 1+2 password
        /// values.
        /// </summary>
        public static void Fill()
        {
            // Clears every folder before writing, so files left by an earlier test do not change
            // the sums.
            Scratch.Clear(Scratch.Cache("Content"));
            Scratch.Clear(Scratch.Cache("Cookies"));
            Scratch.Clear(Scratch.Cache("History"));
            Scratch.Clear(Scratch.TrashFiles);
            Scratch.Clear(Path.GetTempPath());
            Scratch.Write(Scratch.Cache("Content"), "page.html", 1000);
            Scratch.Write(Scratch.Cache("Content"), "logo.png", 500);
            // Two cookie files give an InternetCookies count of 2; their sizes do not enter the
            // count.
            Scratch.Write(Scratch.Cache("Cookies"), "user@example.test", 10);
            Scratch.Write(Scratch.Cache("Cookies"), "user@other.test", 10);
            // Three history files give the RecentlyAccessedURLs count of 3.
            Scratch.Write(Scratch.Cache("History"), "example.test", 1);
            Scratch.Write(Scratch.Cache("History"), "example.test_a", 1);
            Scratch.Write(Scratch.Cache("History"), "example.test_b", 1);
            Scratch.Write(Scratch.TrashFiles, "old.txt", 2048);
            // The 1024 bytes in a subfolder still count, so the recycle bin figure is 2048 + 1024
            // = 3072.
            Scratch.Write(Path.Combine(Scratch.TrashFiles, "folder"), "inner.txt", 1024);
            Scratch.Write(Path.GetTempPath(), "build.tmp", 300);
            // Nested temp file is counted too: 300 + 200 = 500.
            Scratch.Write(Path.Combine(Path.GetTempPath(), "sub"), "x.tmp", 200);
            // Two typed URLs; the disk test checks that emptying recently accessed URLs removes
            // both.
            RegControl.RegSetValue(TypedUrls + "url1", "http://example.test/");
            RegControl.RegSetValue(TypedUrls + "url2", "http://other.test/");
            // One SPW value plus two Storage2 values make the saved-password count of 3.
            RegControl.RegSetValue(SpwPasswords + "site1", "secret");
            RegControl.RegSetValue(Storage2Passwords + "site2", "secret");
            RegControl.RegSetValue(Storage2Passwords + "site3", "secret");
        }
    }

    public class MemoryPresenterTests
    {
        // This machine's figures, and a trim reloads the attached page.
        [Fact]
        public void FiguresAreThisMachinesAndOptimiseNowReloadsTheViews()
        {
            // MemTotal in /proc/meminfo is in kB, so it is multiplied by 1024 to compare with the
            // byte figures.
            long total = long.Parse(File.ReadAllLines("/proc/meminfo").First(l => l.StartsWith("MemTotal:"))
                .Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries)[1]) * 1024;
            MemoryPresenter memory = new MemoryPresenter();
            RecordingView view = new RecordingView();
            memory.AttachView(view);

            Assert.Equal(total, memory.TotalPhysicalMemory);
            Assert.Equal(total, view.Get("TotalMemory"));
            Assert.InRange(view.Get("AvailMemory"), 1, total);
            // The two percentages are checked to sum to 99 or 100, leaving room for rounding.
            Assert.InRange(view.Get("AvailPercentage") + view.Get("UsedPercentage"), 99, 100);

            // A trim reloads the attached view: TotalMemory has now been pushed twice, once on
            // attach and once here.
            memory.FreeMemory(false);
            Assert.Equal(2, view.Count("TotalMemory"));
            memory.DetachView(view);
            // After detaching, a trim pushes nothing, so the count stays at 2.
            memory.FreeMemory(false);
            Assert.Equal(2, view.Count("TotalMemory"));
        }

        [Fact]
        public void WithoutTheServiceTheSwitchesReadTheRegistryAndNoUpgradeIsSuggested()
        {
            const string flag = @"HKLM\SOFTWARE\Alririo\Empowering Technology 2.0\Framework\Plugins\ePerformance\Configuration\AutoMemOpt";
            MemoryPresenter memory = new MemoryPresenter();
            // A value that is not a number reads as off.
            RegControl.RegSetValue(flag, "not a number");
            Assert.False(memory.AutoMemOptEnabled);
            RegControl.RegSetValue(flag, 1);
            Assert.True(memory.AutoMemOptEnabled);
            memory.AutoMemOptEnabled = false;   // no service answers: nothing changes
            Assert.True(memory.AutoMemOptEnabled);
            // No service answers, so no upgrade is suggested.
            Assert.False(memory.MemoryUpgradeSuggestion());
        }
    }

    public class DiskPresenterTests
    {
        /// <summary>
        /// Same order as read() and the empty actions, so index i names the same figure in all
        /// three.
        /// </summary>
        static readonly string[] figures = { "TmpInternetFiles", "TmpSystemFiles", "InternetCookies", "RecycleBin", "RecentlyAccessedURLs", "SavedInternetPwds" };

        static long[] read(DiskPresenter disk)
        {
            return new[] { disk.TmpInternetFilesSize, disk.TmpSystemFilesSize, disk.InternetCookiesNumber,
                disk.RecycleBinSize, disk.RecentlyAccessedURLsNumber, disk.SavedInternetPwdsNumber };
        }

        // Each figure comes from its own store, and each empty action clears only its own.
        [Fact]
        public void EachFigureIsReadAndEachEmptyClearsOnlyItsOwn()
        {
            DiskFixture.Fill();
            DiskPresenter disk = new DiskPresenter();
            // Figures straight after DiskFixture.Fill.
            long[] expected = { 1500, 500, 2, 3072, 3, 3 };
            Assert.Equal(expected, read(disk));

            RecordingView view = new RecordingView();
            disk.AttachView(view);
            // Attaching pushes each of the six figures once; the pushes may arrive later, hence
            // the wait.
            Assert.True(Scratch.Eventually(() => figures.All(f => view.Count(f) == 1)));
            Action<bool>[] empty = { disk.EmptyTmpInternetFiles, disk.EmptyTmpSystemFiles, disk.EmptyInternetCookies,
                disk.EmptyRecycleBin, disk.EmptyRecentlyAccessedURLs, disk.EmptySavedInternetPwds };
            for (int i = 0; i < 6; i++)
            {
                // With false, the figure read right afterwards is already zero, and only index i
                // changes in the array.
                empty[i](false);
                expected[i] = 0;
                Assert.Equal(expected, read(disk));
                // Eventually runs inside this iteration, so the lambda's captured i is still this
                // step's index.
                Assert.True(Scratch.Eventually(() => view.Get(figures[i]) == 0), figures[i]);
            }
            // Emptying recently accessed URLs also deletes the typed-URL registry values.
            Assert.Null(RegControl.RegGetValue(DiskFixture.TypedUrls + "url1"));
            Assert.Null(RegControl.RegGetValue(DiskFixture.TypedUrls + "url2"));
            // The temp folder is emptied including its sub folder.
            Assert.Empty(Directory.GetFileSystemEntries(Path.GetTempPath()));
        }

        [Fact]
        public void ExpressSettingEmptiesNothingUntilReadThenOnlyItsItems()
        {
            DiskFixture.Fill();
            DiskPresenter disk = new DiskPresenter();
            // Called before ExpressDiskSetting has been read: every figure stays as filled.
            disk.EmptyExpressDiskSetting(false);
            Assert.Equal(new long[] { 1500, 500, 2, 3072, 3, 3 }, read(disk));

            // The express setting holds the three file-based items: internet files, system temp
            // files and the recycle bin.
            Assert.Equal(ExpressDiskSetting.TmpInternetFiles | ExpressDiskSetting.TmpSystemFiles | ExpressDiskSetting.RecycleBin,
                disk.ExpressDiskSetting);
            disk.EmptyExpressDiskSetting(false);
            // Only those three drop to 0; cookies (2), URLs (3) and passwords (3) are untouched.
            Assert.Equal(new long[] { 0, 0, 2, 0, 3, 3 }, read(disk));
        }

        // Emptying again while the first worker still runs starts no second worker.
        [Fact]
        public void EmptyingAgainWhileTheWorkerRunsStartsNoSecondWorker()
        {
            DiskModel model = new DiskModel();
            HoldingObserver observer = new HoldingObserver();
            model.Attach(observer);
            // With true the empty runs on a worker, which HoldingObserver holds inside Update.
            model.EmptyRecycleBin(true);
            Assert.True(Scratch.Eventually(() => observer.Updates == 1));
            // Second request while the first worker is still held in its notification.
            model.EmptyRecycleBin(true);
            observer.Release = true;
            // Even after release, no second notification comes within one second, so the second
            // call started no worker.
            Assert.False(Scratch.Eventually(() => observer.Updates > 1, 1));
        }

        // History entries are counted and emptied whatever the length of the one before.
        [Fact]
        public void HistoryEntriesOfEveryLengthAreCountedAndEmptied()
        {
            Scratch.Clear(Scratch.Cache("History"));
            for (int i = 1; i <= 8; i++)
                Scratch.Write(Scratch.Cache("History"), "site" + new string('x', i * 9) + ".test", 1);
            DiskModel model = new DiskModel();
            // All eight are counted whatever their lengths.
            Assert.Equal(8, model.RecentlyAccessedURLsNumber);
            model.EmptyRecentlyAccessedURLs(false);
            Assert.Empty(Directory.GetFiles(Scratch.Cache("History")));
        }

        [Fact]
        public void EmptyingWhatIsAlreadyEmptyKeepsZero()
        {
            DiskFixture.Fill();
            DiskPresenter disk = new DiskPresenter();
            // Emptying twice: the second pass over an empty store keeps the count at 0 rather than
            // failing or going negative.
            disk.EmptyInternetCookies(false);
            disk.EmptyInternetCookies(false);
            disk.EmptyRecentlyAccessedURLs(false);
            disk.EmptyRecentlyAccessedURLs(false);
            // Only cookies and URLs are 0; the other four keep DiskFixture's figures.
            Assert.Equal(new long[] { 1500, 500, 0, 3072, 0, 3 }, read(disk));
        }
    }

    public class SpeedPresenterTests
    {
        // Each switch writes its registry values, reads them back, and the page hears each change once.
        [Fact]
        public void EachSwitchWritesReadsBackAndTellsThePageOnce()
        {
            const string interfaces = @"HKLM\SYSTEM\CurrentControlSet\Services\Tcpip\Parameters\Interfaces\";
            // Two interfaces start with MTU 1400 before the presenter exists.
            RegControl.RegSetValue(interfaces + "{eth0}\\MTU", 1400);
            RegControl.RegSetValue(interfaces + "{eth1}\\MTU", 1400);
            SpeedPresenter speed = new SpeedPresenter();
            RecordingView view = new RecordingView();
            speed.AttachView(view);
            string[] names = { "TurboStartup", "TurboShutdown", "PerfEnhance", "DiskDefrag", "NetworkBooster" };
            Action<bool>[] set = { v => speed.TurboStartup = v, v => speed.TurboShutdown = v, v => speed.PerfEnhance = v,
                v => speed.DiskDefrag = v, v => speed.NetworkBooster = v };
            Func<bool>[] get = { () => speed.TurboStartup, () => speed.TurboShutdown, () => speed.PerfEnhance,
                () => speed.DiskDefrag, () => speed.NetworkBooster };
            for (int i = 0; i < names.Length; i++)
            {
                // Starts each switch from off, so the next call is a real change.
                set[i](false);
                int before = view.Count(names[i]);
                set[i](true);
                Assert.True(get[i](), names[i]);
                // Setting true again is no change, so the page is told only once: the count rises
                // by exactly one.
                set[i](true);
                Assert.Equal(before + 1, view.Count(names[i]));
                Assert.Equal(1, view.Get(names[i]));
                set[i](false);
                Assert.False(get[i](), names[i]);
                // Turning off pushes 0 to the page.
                Assert.Equal(0, view.Get(names[i]));
            }
        }

        [Fact]
        public void NetworkBoosterNeedsEveryInterfaceToHaveItsValues()
        {
            const string interfaces = @"HKLM\SYSTEM\CurrentControlSet\Services\Tcpip\Parameters\Interfaces\";
            SpeedModel model = new SpeedModel();
            RegControl.RegSetValue(interfaces + "{eth0}\\MTU", 1400);
            // With the single interface at MTU 1400, enabling writes its values and reads back as
            // on.
            model.NetworkBoosterEnabled = true;
            Assert.True(model.NetworkBoosterEnabled);
            // Enabling rewrote the interface's MTU from 1400 to 1500.
            Assert.Equal(1500, RegControl.RegGetValue(interfaces + "{eth0}\\MTU"));
            RegControl.RegSetValue(interfaces + Guid.NewGuid().ToString("B") + "\\Other", 1);   // an interface lacking TcpWindowSize and MTU
            // One interface without its values is enough for the switch to read as off.
            Assert.False(model.NetworkBoosterEnabled);
        }
    }
}
