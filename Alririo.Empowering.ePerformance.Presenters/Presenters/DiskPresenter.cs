/*
 * Mirrors six disk figures from a DiskModel and pushes them to attached IDiskView objects on
 * background threads. The presenter caches each figure in an internal field, refreshing it in the
 * constructor, in ViewWantUpdate and in Update(int). Updater objects then read those fields and
 * call the matching setter on a snapshot of the views list. Attaching a view fans out one thread
 * per figure, so every attached view, not only the new one, is refreshed. The Empty methods
 * forward to the model, and ExpressDiskSetting is a bit mask choosing which of them
 * EmptyExpressDiskSetting runs.
 */
using System;
using System.Threading;
using System.Collections;
using System.Collections.Generic;
using Alririo.Empowering.Shared.Patterns;

using Alririo.Empowering.ePerformance.Models;
using Alririo.Empowering.ePerformance.PresenterInterfaces;

namespace Alririo.Empowering.ePerformance.Presenters
{
    /// <summary>
    /// Each member is its own bit, so settings combine with | and are tested with &amp;; for
    /// example TmpInternetFiles | TmpSystemFiles | RecycleBin is 1 + 2 + 8 = 11.
    /// </summary>
    public enum ExpressDiskSetting
    {
        TmpInternetFiles = 1,
        TmpSystemFiles = 2,
        InternetCookies = 4,
        RecycleBin = 8,
        RecentlyAccessedURLs = 16,
        SavedInternetPwds = 32
    }

    /// <summary>
    /// Registers itself with its own model in the constructor; Update(int) takes a DiskOptionUpdate
    /// code and refreshes only the figure it names.
    /// </summary>
    public class DiskPresenter : IObserver
    {
        public DiskModel Disk
        {
            get { return disk; }
        }

        /// <summary>
        /// A copy of the attached views, so the updater threads can walk it while views attach.
        /// </summary>
        public ArrayList Views
        {
            // Clone is a shallow copy: a new list holding the same view objects.
            get { lock (views) { return (ArrayList)views.Clone(); } }
        }

        private DiskModel disk = null;
        /// <summary>
        /// Guarded by lock(views) in AttachView, DetachView and the Views getter.
        /// </summary>
        private ArrayList views = new ArrayList();

        /// <summary>
        /// Stays 0 until the ExpressDiskSetting getter has run once, and while it is 0
        /// EmptyExpressDiskSetting empties nothing.
        /// </summary>
        private ExpressDiskSetting expressDiskSetting = 0;
        private ExpressDiskSetting defaultExpressDiskSetting = ExpressDiskSetting.TmpInternetFiles | ExpressDiskSetting.TmpSystemFiles
            | ExpressDiskSetting.RecycleBin;

        /// <summary>
        /// Reading this copies the default mask into the field that EmptyExpressDiskSetting tests,
        /// so it must be read before that call to have any effect; the value returned is 11
        /// (internet temp files, system temp files, recycle bin).
        /// </summary>
        public ExpressDiskSetting ExpressDiskSetting
        {
            get
            {
                expressDiskSetting = defaultExpressDiskSetting;
                return expressDiskSetting;
            }
        }

        public long TmpInternetFilesSize
        {
            get { return tmpInternetFilesSize; }
        }

        public long TmpSystemFilesSize
        {
            get { return tmpSystemFilesSize; }
        }

        public long InternetCookiesNumber
        {
            get { return internetCookiesNumber; }
        }

        public long RecycleBinSize
        {
            get { return recycleBinSize; }
        }

        public long RecentlyAccessedURLsNumber
        {
            get { return recentlyAccessedURLsNumber; }
        }

        public long SavedInternetPwdsNumber
        {
            get { return savedInternetPwdsNumber; }
        }

        /// <summary>
        /// Caches the model's current figures before building the Updaters; an Updater reads the
        /// cached field only when UpdaterProc runs, so the t entries stay valid across later
        /// refreshes.
        /// </summary>
        public DiskPresenter()
        {
            disk = new DiskModel();
            disk.Attach(this);

            tmpInternetFilesSize = disk.TmpInternetFilesSize;
            tmpSystemFilesSize = disk.TmpSystemFilesSize;
            internetCookiesNumber = disk.InternetCookiesNumber;
            recycleBinSize = disk.RecycleBinSize;
            recentlyAccessedURLsNumber = disk.RecentlyAccessedURLsNumber;
            savedInternetPwdsNumber = disk.SavedInternetPwdsNumber;
            
            // The code passed here selects the figure in Updater.UpdaterProc; t holds one Updater
            // for each of the six figures.
            t[0] = new Updater(this, (int)DiskOptionUpdate.TmpInternetFiles);
            t[1] = new Updater(this, (int)DiskOptionUpdate.TmpSystemFiles);
            t[2] = new Updater(this, (int)DiskOptionUpdate.InternetCookies);
            t[3] = new Updater(this, (int)DiskOptionUpdate.RecycleBinFiles);
            t[4] = new Updater(this, (int)DiskOptionUpdate.RecentlyAccessedURLs);
            t[5] = new Updater(this, (int)DiskOptionUpdate.SavedInternetPwds);
        }

        /// <summary>
        /// Tests each bit of the field on its own, so any combination runs in a fixed order:
        /// internet temp files, system temp files, cookies, recycle bin, URLs, passwords. With mask
        /// 11 only the first, second and fourth run; thread is passed unchanged to each model call.
        /// </summary>
        public void EmptyExpressDiskSetting(bool thread)
        {
            if ((expressDiskSetting & ExpressDiskSetting.TmpInternetFiles) == ExpressDiskSetting.TmpInternetFiles)
                EmptyTmpInternetFiles(thread);
            if ((expressDiskSetting & ExpressDiskSetting.TmpSystemFiles) == ExpressDiskSetting.TmpSystemFiles)
                EmptyTmpSystemFiles(thread);
            if ((expressDiskSetting & ExpressDiskSetting.InternetCookies) == ExpressDiskSetting.InternetCookies)
                EmptyInternetCookies(thread);
            if ((expressDiskSetting & ExpressDiskSetting.RecycleBin) == ExpressDiskSetting.RecycleBin)
                EmptyRecycleBin(thread);
            if ((expressDiskSetting & ExpressDiskSetting.RecentlyAccessedURLs) == ExpressDiskSetting.RecentlyAccessedURLs)
                EmptyRecentlyAccessedURLs(thread);
            if ((expressDiskSetting & ExpressDiskSetting.SavedInternetPwds) == ExpressDiskSetting.SavedInternetPwds)
                EmptySavedInternetPwds(thread);
        }

        public void EmptyTmpInternetFiles(bool thread)
        {
            disk.EmptyTmpInternetFiles(thread);
        }

        public void EmptyTmpSystemFiles(bool thread)
        {
            disk.EmptyTmpSystemFiles(thread);
        }

        public void EmptyInternetCookies(bool thread)
        {
            disk.EmptyInternetCookies(thread);
        }

        public void EmptyRecycleBin(bool thread)
        {
            disk.EmptyRecycleBin(thread);
        }

        public void EmptyRecentlyAccessedURLs(bool thread)
        {
            disk.EmptyRecentlyAccessedURLs(thread);
        }

        public void EmptySavedInternetPwds(bool thread)
        {
            disk.EmptySavedInternetPwds(thread);
        }

        /// <summary>
        /// The view is added under the lock before the thread starts, so the fan-out sees it; a
        /// null view is ignored and starts no thread.
        /// </summary>
        public void AttachView(IDiskView v)
        {
            if (v != null)
            {
                lock (views) { views.Add(v); }

                // updateAllViews runs on its own thread and only starts six more, so AttachView
                // returns at once and the view's setters are called later on worker threads, in no
                // fixed order.
                Thread updaterThread = new Thread(new ThreadStart(updateAllViews));
                updaterThread.Start();
            }
        }

        /// <summary>
        /// Removing a view that is not in the list does nothing; an Updater that already took its
        /// snapshot of Views may still call the removed view.
        /// </summary>
        public void DetachView(IDiskView v)
        {
            if (v != null)
                lock (views) { views.Remove(v); }
        }

        /// <summary>
        /// Re-reads all six figures from the model and pushes each on a fresh thread with a new
        /// Updater; each field is written before its thread starts, so that thread sees the new
        /// value.
        /// </summary>
        public void ViewWantUpdate()
        {
            tmpInternetFilesSize = disk.TmpInternetFilesSize;
            Updater updater0 = new Updater(this, (int)DiskOptionUpdate.TmpInternetFiles);
            Thread updaterThread0 = new Thread(new ThreadStart(updater0.UpdaterProc));
            updaterThread0.Start();

            tmpSystemFilesSize = disk.TmpSystemFilesSize;
            Updater updater1 = new Updater(this, (int)DiskOptionUpdate.TmpSystemFiles);
            Thread updaterThread1 = new Thread(new ThreadStart(updater1.UpdaterProc));
            updaterThread1.Start();

            internetCookiesNumber = disk.InternetCookiesNumber;
            Updater updater2 = new Updater(this, (int)DiskOptionUpdate.InternetCookies);
            Thread updaterThread2 = new Thread(new ThreadStart(updater2.UpdaterProc));
            updaterThread2.Start();

            recycleBinSize = disk.RecycleBinSize;
            Updater updater3 = new Updater(this, (int)DiskOptionUpdate.RecycleBinFiles);
            Thread updaterThread3 = new Thread(new ThreadStart(updater3.UpdaterProc));
            updaterThread3.Start();

            recentlyAccessedURLsNumber = disk.RecentlyAccessedURLsNumber;
            Updater updater4 = new Updater(this, (int)DiskOptionUpdate.RecentlyAccessedURLs);
            Thread updaterThread4 = new Thread(new ThreadStart(updater4.UpdaterProc));
            updaterThread4.Start();

            savedInternetPwdsNumber = disk.SavedInternetPwdsNumber;
            Updater updater5 = new Updater(this, (int)DiskOptionUpdate.SavedInternetPwds);
            Thread updaterThread5 = new Thread(new ThreadStart(updater5.UpdaterProc));
            updaterThread5.Start();
        }

        /// <summary>
        /// Refreshes only the cached field named by type, then pushes it to the views on a new
        /// thread. For an unknown code no field changes and the Updater's switch matches nothing,
        /// so no view gets a call.
        /// </summary>
        public void Update(int type)
        {
            switch (type)
            {
                case (int)DiskOptionUpdate.TmpInternetFiles:
                    tmpInternetFilesSize = disk.TmpInternetFilesSize;
                    break;
                case (int)DiskOptionUpdate.TmpSystemFiles:
                    tmpSystemFilesSize = disk.TmpSystemFilesSize;
                    break;
                case (int)DiskOptionUpdate.InternetCookies:
                    internetCookiesNumber = disk.InternetCookiesNumber;
                    break;
                case (int)DiskOptionUpdate.RecycleBinFiles:
                    recycleBinSize = disk.RecycleBinSize;
                    break;
                case (int)DiskOptionUpdate.RecentlyAccessedURLs:
                    recentlyAccessedURLsNumber = disk.RecentlyAccessedURLsNumber;
                    break;
                case (int)DiskOptionUpdate.SavedInternetPwds:
                    savedInternetPwdsNumber = disk.SavedInternetPwdsNumber;
                    break;
            }

            Updater updater = new Updater(this, type);
            Thread updaterThread = new Thread(new ThreadStart(updater.UpdaterProc));
            updaterThread.Start();
        }

        /// <summary>
        /// Written by the presenter and read directly by Updater, a separate class, which needs
        /// internal rather than private access.
        /// </summary>
        internal long tmpInternetFilesSize = 0;
        internal long tmpSystemFilesSize = 0;
        internal long internetCookiesNumber = 0;
        internal long recycleBinSize = 0;
        internal long recentlyAccessedURLsNumber = 0;
        internal long savedInternetPwdsNumber = 0;

        /// <summary>
        /// Filled by the constructor and reused by every AttachView; each entry is started on a new
        /// Thread each time, which works because an Updater keeps no state between runs.
        /// </summary>
        private Updater[] t = new Updater[6];
        private void updateAllViews()
        {
            Thread updaterThread0 = new Thread(new ThreadStart(t[0].UpdaterProc));
            updaterThread0.Start();

            Thread updaterThread1 = new Thread(new ThreadStart(t[1].UpdaterProc));
            updaterThread1.Start();

            Thread updaterThread2 = new Thread(new ThreadStart(t[2].UpdaterProc));
            updaterThread2.Start();

            Thread updaterThread3 = new Thread(new ThreadStart(t[3].UpdaterProc));
            updaterThread3.Start();

            Thread updaterThread4 = new Thread(new ThreadStart(t[4].UpdaterProc));
            updaterThread4.Start();

            Thread updaterThread5 = new Thread(new ThreadStart(t[5].UpdaterProc));
            updaterThread5.Start();
        }
    }

    /// <summary>
    /// Pushes one disk figure, chosen by type, to every attached view; UpdaterProc is used as a
    /// ThreadStart body.
    /// </summary>
    class Updater
    {
        public Updater(DiskPresenter disk, int type)
        {
            this.disk = disk;
            this.type = type;
        }

        /// <summary>
        /// Copies the field into val once before the loop, so every view in one pass gets the same
        /// number even if Update changes the field meanwhile; null entries in the snapshot are
        /// skipped.
        /// </summary>
        public void UpdaterProc()
        {
            long val;
            switch (type)
            {
                case (int)DiskOptionUpdate.TmpInternetFiles:
                    val = disk.tmpInternetFilesSize;
                    // Views is a copy, so an attach or detach on another thread does not disturb it.
                    foreach (IDiskView view in disk.Views)
                    {
                        if (view != null)
                            view.SetTmpInternetFilesSize(val);
                    }
                    break;
                case (int)DiskOptionUpdate.TmpSystemFiles:
                    val = disk.tmpSystemFilesSize;
                    foreach (IDiskView view in disk.Views)
                    {
                        if (view != null)
                            view.SetTmpSystemFilesSize(val);
                    }
                    break;
                case (int)DiskOptionUpdate.InternetCookies:
                    val = disk.internetCookiesNumber;
                    foreach (IDiskView view in disk.Views)
                    {
                        if (view != null)
                            view.SetInternetCookiesNumber(val);
                    }
                    break;
                case (int)DiskOptionUpdate.RecycleBinFiles:
                    val = disk.recycleBinSize;
                    foreach (IDiskView view in disk.Views)
                    {
                        if (view != null)
                            view.SetRecycleBinSize(val);
                    }
                    break;
                case (int)DiskOptionUpdate.RecentlyAccessedURLs:
                    val = disk.recentlyAccessedURLsNumber;
                    foreach (IDiskView view in disk.Views)
                    {
                        if (view != null)
                            view.SetRecentlyAccessedURLsNumber(val);
                    }
                    break;
                case (int)DiskOptionUpdate.SavedInternetPwds:
                    val = disk.savedInternetPwdsNumber;
                    foreach (IDiskView view in disk.Views)
                    {
                        if (view != null)
                            view.SetSavedInternetPwdsNumber(val);
                    }
                    break;
            }
        }

        private DiskPresenter disk;
        private int type;
    }
}
