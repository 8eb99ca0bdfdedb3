/*
 * Combines memory figures and a junk total into one page, whose Express Optimize button frees
 * memory and empties the disk areas chosen by the presenter's ExpressDiskSetting. The view
 * implements IMemoryView and IDiskView itself, so the Memory and Disk setters register it with
 * both presenters. Most memory callbacks are dropped, while the six disk callbacks feed
 * diskFigures, from which the Junk to clean label is recomputed. expressItems is refreshed from
 * the presenter on attach and before each optimisation, and it decides which figures count. The
 * Advanced button raises OnSwitch for whoever subscribed.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Alririo.Empowering.ePerformance.PresenterInterfaces;
using Alririo.Empowering.ePerformance.Presenters;
using Alririo.Empowering.Shared;

namespace Alririo.Empowering.ePerformance.Plugin.Views
{
    /// <summary>
    /// The Express page: memory figures, the size of the junk that the express optimisation
    /// empties, the optimisation itself, and a link to the advanced pages.
    /// </summary>
    public class ExpressView : PageView, IExpressView
    {
        private MemoryPresenter memory = null;
        private DiskPresenter disk = null;
        /// <summary>
        /// Backing delegate for OnSwitch; the Advanced button invokes it only when at least one
        /// handler is attached.
        /// </summary>
        private AdvancedSwitchDelegate.SwitchHandler switchHandler;
        private Label availMemory;
        private Label usedMemory;
        private Label expressJunk;
        /// <summary>The six disk figures in IDiskView's order; flag 1 &lt;&lt; i of ExpressDiskSetting is figure i.</summary>
        private long[] diskFigures = new long[6];
        /// <summary>
        /// Starts with no flags set, so the junk total stays 0 until a Disk presenter is assigned.
        /// </summary>
        private ExpressDiskSetting expressItems = 0;

        public ExpressView()
        {
            availMemory = addFigure("availMemory", "Available memory", 0);
            usedMemory = addFigure("usedMemory", "Memory in use", 1);
            expressJunk = addFigure("expressJunk", "Junk to clean", 2);
            addButton("expressOptimize", "Express Optimize", new Point(16, 112), new EventHandler(expressOptimize_Click));
            addButton("advanced", "Advanced...", new Point(16, 150), delegate { if (switchHandler != null) switchHandler(this); });
        }

        /// <summary>Frees memory, then empties the express items, as the widget does.</summary>
        private void expressOptimize_Click(object sender, EventArgs e)
        {
            if (memory == null || disk == null)
                return;
            // The setting is re-read first, so figure updates that follow the emptying are summed
            // with the setting in force now.
            expressItems = disk.ExpressDiskSetting;
            // Both calls pass false, where the Memory page's Optimize now and the Disk page's
            // Empty buttons pass true.
            memory.FreeMemory(false);
            disk.EmptyExpressDiskSetting(false);
        }

        public event AdvancedSwitchDelegate.SwitchHandler OnSwitch
        {
            add { lock (this) { switchHandler += value; } }
            remove { lock (this) { switchHandler -= value; } }
        }

        #region IMemoryView Members
        public void SetAvailMemory(long availMem)
        {
            onUiThread(delegate { availMemory.Text = Common.GetSizeString(availMem, "MB", 1); });
        }
        /// <summary>
        /// Only available memory and the used percentage appear on this page; the other memory
        /// callbacks are accepted and dropped.
        /// </summary>
        public void SetAvailMemoryPercentage(int availMemPercentage)
        {
        }
        public void SetUsedMemory(long usedMem)
        {
        }
        public void SetUsedMemoryPercentage(int usedMemPercentage)
        {
            onUiThread(delegate { usedMemory.Text = usedMemPercentage + " %"; });
        }
        public void SetTotalMemory(long totalMem)
        {
        }
        public void SetAutoMemOptState(bool state)
        {
        }
        public void SetAutoInformState(bool state)
        {
        }
        public MemoryPresenter Memory
        {
            get { return memory; }
            set
            {
                memory = value;
                if (null != memory)
                    memory.AttachView((IMemoryView)this);
            }
        }
        #endregion

        #region IDiskView Members
        private void setDiskFigure(int index, long value)
        {
            // Setters may arrive on worker threads, so this write and the later read of the whole
            // array share one lock.
            lock (diskFigures)
            {
                diskFigures[index] = value;
            }
            onUiThread(delegate
            {
                // The total is rebuilt from all six figures each time rather than adjusted by a
                // difference, so queued updates cannot count a figure twice; with a setting whose
                // int value is 9 (bits 0 and 3) and figures 1000, 0, 5, 500, 7, 0, the total is
                // 1000 + 500 = 1500.
                long junk = 0;
                lock (diskFigures)
                {
                    for (int i = 0; i < diskFigures.Length; i++)
                        if (((int)expressItems & (1 << i)) != 0)
                            junk += diskFigures[i];
                }
                expressJunk.Text = Common.GetSizeString(junk, null, 2);
            });
        }
        public void SetTmpInternetFilesSize(long tmpInternetFilesSize) { setDiskFigure(0, tmpInternetFilesSize); }
        public void SetTmpSystemFilesSize(long tmpSystemFilesSize) { setDiskFigure(1, tmpSystemFilesSize); }
        public void SetInternetCookiesNumber(long internetCookiesNumber) { setDiskFigure(2, internetCookiesNumber); }
        public void SetRecycleBinSize(long recycleBinSize) { setDiskFigure(3, recycleBinSize); }
        public void SetRecentlyAccessedURLsNumber(long recentlyAccessedURLsNumber) { setDiskFigure(4, recentlyAccessedURLsNumber); }
        public void SetSavedInternetPwdsNumber(long savedInternetPwdsNumber) { setDiskFigure(5, savedInternetPwdsNumber); }
        public DiskPresenter Disk
        {
            get { return disk; }
            set
            {
                disk = value;
                if (null != disk)
                {
                    // The setting is read before AttachView, so figures arriving after
                    // registration are already filtered by it.
                    expressItems = disk.ExpressDiskSetting;
                    disk.AttachView((IDiskView)this);
                }
            }
        }
        #endregion
    }
}
