/*
 * Shows six disk figures, each with an Empty button, plus a Refresh button, and forwards every
 * click to the DiskPresenter held in disk. The button handlers check disk for null, so the page
 * does nothing until the Disk property is set, and setting it also registers the page with the
 * presenter through AttachView. The presenter pushes figures back through the IDiskView setters,
 * which may run off the UI thread, so each label change goes through onUiThread.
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
    /// The Disk page: the six figures, each with its empty action, and a refresh.
    /// </summary>
    public class DiskView : PageView, IDiskView
    {
        private DiskPresenter disk = null;
        private Label tmpInternetFiles, tmpSystemFiles, internetCookies, recycleBin, recentlyAccessedURLs, savedInternetPwds;

        public DiskView()
        {
            // Rows 0 to 5 place each figure at y = 16 + row * 30, so the Recycle Bin in row 3 sits
            // at y 106.
            tmpInternetFiles = addFigure("tmpInternetFiles", "Temporary Internet files", 0);
            tmpSystemFiles = addFigure("tmpSystemFiles", "Temporary system files", 1);
            internetCookies = addFigure("internetCookies", "Internet cookies", 2);
            recycleBin = addFigure("recycleBin", "Recycle Bin", 3);
            recentlyAccessedURLs = addFigure("recentlyAccessedURLs", "Recently accessed URLs", 4);
            savedInternetPwds = addFigure("savedInternetPwds", "Saved Internet passwords", 5);
            // These delegates call disk without a null check because addEmpty wraps each one in
            // its own check.
            addEmpty("emptyTmpInternetFiles", 0, delegate { disk.EmptyTmpInternetFiles(true); });
            addEmpty("emptyTmpSystemFiles", 1, delegate { disk.EmptyTmpSystemFiles(true); });
            addEmpty("emptyInternetCookies", 2, delegate { disk.EmptyInternetCookies(true); });
            addEmpty("emptyRecycleBin", 3, delegate { disk.EmptyRecycleBin(true); });
            addEmpty("emptyRecentlyAccessedURLs", 4, delegate { disk.EmptyRecentlyAccessedURLs(true); });
            addEmpty("emptySavedInternetPwds", 5, delegate { disk.EmptySavedInternetPwds(true); });
            // y 196 is the position row 6 would have, just below the six figures.
            addButton("refresh", "Refresh", new Point(16, 196), delegate { if (disk != null) disk.ViewWantUpdate(); });
        }

        private void addEmpty(string name, int row, MethodInvoker empty)
        {
            // Buttons sit at y = 12 + row * 30 and are 26 high, four pixels above their 24-high
            // figure label; row 3 puts the button at y 102 beside the label at 106.
            Button button = addButton(name, "Empty", new Point(340, 12 + row * 30), delegate { if (disk != null) empty(); });
            button.Size = new Size(80, 26);
        }

        private void show(Label label, string text)
        {
            onUiThread(delegate { label.Text = text; });
        }

        #region IDiskView Members
        public void SetTmpInternetFilesSize(long tmpInternetFilesSize)
        {
            show(tmpInternetFiles, Common.GetSizeString(tmpInternetFilesSize, null, 2));
        }
        public void SetTmpSystemFilesSize(long tmpSystemFilesSize)
        {
            show(tmpSystemFiles, Common.GetSizeString(tmpSystemFilesSize, null, 2));
        }
        public void SetInternetCookiesNumber(long internetCookiesNumber)
        {
            // Cookies, URLs and passwords are counts and are shown as plain numbers, while the
            // three sizes go through GetSizeString.
            show(internetCookies, internetCookiesNumber.ToString());
        }
        public void SetRecycleBinSize(long recycleBinSize)
        {
            show(recycleBin, Common.GetSizeString(recycleBinSize, null, 2));
        }
        public void SetRecentlyAccessedURLsNumber(long recentlyAccessedURLsNumber)
        {
            show(recentlyAccessedURLs, recentlyAccessedURLsNumber.ToString());
        }
        public void SetSavedInternetPwdsNumber(long savedInternetPwdsNumber)
        {
            show(savedInternetPwds, savedInternetPwdsNumber.ToString());
        }
        public DiskPresenter Disk
        {
            get { return disk; }
            set
            {
                // Assigning null only clears the field, after which all seven buttons do nothing.
                disk = value;
                if (null != disk)
                    disk.AttachView((IDiskView)this);
            }
        }
        #endregion
    }
}
