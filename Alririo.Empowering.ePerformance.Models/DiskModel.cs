/*
 * Measures and clears per-user clutter on Windows: WinInet cache entries (temporary Internet
 * files, cookies, visited-URL history), the system temp directory, the Recycle Bin, typed-URL
 * registry values and IntelliForms password values. The read-only properties compute a size or
 * count on every read by calling the cache walker, the recursive directory sizer,
 * SHQueryRecycleBin or a registry value count. Each public Empty method either runs its private
 * worker inline or starts it on a dedicated thread. The workers finish by calling the inherited
 * Notify with a DiskOptionUpdate code so observers can refresh; the password worker does this only
 * when one of its registry paths opened. The shared cacheHandler serves both measuring and
 * deleting, chosen by its action flag.
 */
using System;
using System.Collections;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading;
using Alririo.Empowering.Shared;
using Alririo.Empowering.Shared.Patterns;
using Microsoft.Win32;

namespace Alririo.Empowering.ePerformance.Models
{
    /// <summary>
    /// Model for Windows temporary Network files, temporary System files, Recycle Bin files,
    /// Internet Cookies, Recently Accessed URLs and saved Internet Passwords.
    /// </summary>
    public class DiskModel : Subject
    {
        // CACHEENTRYINFO.CacheEntryType 對各Cache type定義.
        public const int NORMAL_CACHE_ENTRY = 0x1;
        public const int STABLE_CACHE_ENTRY = 0x2;
        public const int STICKY_CACHE_ENTRY = 0x4;
        public const int SPARE_CACHE_ENTRY = 0x00010000;
        public const int OCX_CACHE_ENTRY = 0x00020000;
        /// <summary>
        /// cacheHandler tests these two bits with a bitwise AND. An entry carrying
        /// COOKIE_CACHE_ENTRY counts as a cookie, and one carrying URLHISTORY_CACHE_ENTRY counts as
        /// history. An entry carrying neither counts as a temporary Internet file.
        /// </summary>
        public const int COOKIE_CACHE_ENTRY = 0x00100000;
        public const int URLHISTORY_CACHE_ENTRY = 0x00200000;
        // FindFirst / FindNextUrlCacheEntry 一些平常不會用到的return string.
        public const int ERROR_NO_MORE_ITEMS = 259;
        /// <summary>
        /// These are compared with Marshal.GetLastWin32Error after a failed WinInet call.
        /// ERROR_NO_MORE_ITEMS ends an enumeration. ERROR_INSUFFICIENT_BUFFER means the size
        /// argument now holds the number of bytes required.
        /// </summary>
        public const int ERROR_INSUFFICIENT_BUFFER = 122;
        public const int ERROR_ACCESS_DENIED = 5;
        public const int ERROR_FILE_NOT_FOUND = 2;
        /// <summary>
        /// emptyRecycleBin ORs all three flags, so the bin is emptied without a confirmation
        /// dialog, a progress window or a sound.
        /// </summary>
        public const int SHERB_NOCONFIRMATION = 0x00000001;
        public const int SHERB_NOPROGRESSUI = 0x00000002;
        public const int SHERB_NOSOUND = 0x00000004;
        
        /// <summary>
        /// CharSet.Auto binds to the Unicode entry points on current Windows, and SetLastError lets
        /// cacheHandler read the failure code. The buffer is allocated by the caller; on return the
        /// size argument holds the bytes written or, on failure, the bytes needed.
        /// </summary>
        [DllImport("wininet.dll", CharSet = CharSet.Auto, SetLastError = true)]
        public static extern IntPtr FindFirstUrlCacheEntry(
            [MarshalAs(UnmanagedType.LPTStr)] string lpszUrlSearchPattern,
            IntPtr lpFirstCacheEntryInfo,
            ref int lpdwFirstCacheEntryInfoBufferSize
        );
        [DllImport("wininet.dll", CharSet=CharSet.Auto, SetLastError=true)]
        public static extern bool FindNextUrlCacheEntry(
            IntPtr hEnumHandle,
            IntPtr lpNextCacheEntryInfo,
            ref int lpdwNextCacheEntryInfoBufferSize
        );
        [DllImport("wininet.dll", CharSet=CharSet.Auto, SetLastError=true)]
        public static extern bool FindCloseUrlCache(IntPtr hEnumHandle);
        /// <summary>
        /// Takes the URL as a raw pointer, so cacheHandler can pass lpszSourceUrlName straight from
        /// the copied entry header without converting it to a managed string.
        /// </summary>
        [DllImport("wininet.dll", CharSet=CharSet.Auto, SetLastError=true)]
        public static extern bool DeleteUrlCacheEntry(IntPtr lpszUrlName);
        [DllImport("wininet.dll", CharSet=CharSet.Auto, SetLastError=true)]
        public static extern bool GetUrlCacheEntryInfo(
            [MarshalAs(UnmanagedType.LPTStr)] string lpszUrlName,
            IntPtr lpCacheEntryInfo,
            ref int lpdwCacheEntryInfoBufferSize
        );
        /// <summary>
        /// Returns an HRESULT; UIntPtr.Zero passes no owner window.
        /// </summary>
        [DllImport("shell32.dll")]
        public static extern int SHEmptyRecycleBin(
            UIntPtr hwnd,
            string pszRootPath,
            uint dwFlags        
        );
        [DllImport("shell32.dll", CharSet=CharSet.Auto, SetLastError=true)]
        public static extern int SHQueryRecycleBin(
            string pszRootPath,		//電腦的根路徑
            ref SHQUERYBININFO pSHQueryRBInfo);
        /// <summary>
        /// Binds to the same native SHQueryRecycleBin export under a second managed name, so that
        /// the unpacked 64-bit structure layout can be passed; RecycleBinSize chooses between the
        /// two by pointer size.
        /// </summary>
        [DllImport("shell32.dll", CharSet=CharSet.Auto, SetLastError=true, EntryPoint="SHQueryRecycleBin")]
        public static extern int SHQueryRecycleBin64(
            string pszRootPath,
            ref SHQUERYBININFO64 pSHQueryRBInfo);

        // Instance variables.
        private SHQUERYBININFO rb;
        /// <summary>
        /// RecycleBinSize writes its query results into these reused fields. Each one carries its
        /// own cbSize, which is set once in the constructor.
        /// </summary>
        private SHQUERYBININFO64 rb64;
        /// <summary>
        /// There is one thread field per cleanup operation. Different operations can therefore run
        /// at the same time, but a second request for the same operation while its thread is still
        /// alive is ignored.
        /// </summary>
        private Thread emptyTmpInternetFilesThread = null;
        private Thread emptyTmpSystemFilesThread = null;
        private Thread emptyInternetCookiesThread = null;
        private Thread emptyRecycleBinThread = null;
        private Thread emptyRecentlyAccessedURLsThread = null;
        /// <summary>
        /// emptyTypedUrl appends a sequence number to this path, giving names ending in url1, url2
        /// and so on, and walks them in order.
        /// </summary>
        private readonly string typedUrlPath = @"HKCU\SOFTWARE\Microsoft\Internet Explorer\TypedURLs\url";
        /// <summary>
        /// SavedInternetPwdsNumber sums the value counts under these two keys, and
        /// emptySavedInternetPwds clears both of them.
        /// </summary>
        private static readonly string ie6PwdRegistryPath = @"HKCU\SOFTWARE\Microsoft\Internet Explorer\IntelliForms\SPW\";
        private static readonly string ie7PwdRegistryPath = @"HKCU\SOFTWARE\Microsoft\Internet Explorer\IntelliForms\Storage2\";
        private Thread emptySavedInternetPwdsThread = null;

        /// <summary>
        /// SHQueryRecycleBin reads cbSize, so it must hold the structure's byte size before any
        /// query. Marshal.SizeOf gives 20 for the explicitly sized packed layout and 24 for the
        /// sequential 64-bit one.
        /// </summary>
        public DiskModel()
        {
            // Recycle Bin information initialization.
            this.rb = new SHQUERYBININFO();
            this.rb.cbSize = Marshal.SizeOf( typeof( SHQUERYBININFO ) );
            this.rb64.cbSize = Marshal.SizeOf( typeof( SHQUERYBININFO64 ) );
        }

        /// <summary>
        /// Selects which cache entries cacheHandler touches. Only History also narrows the native
        /// search, through the visited: pattern; TempFiles and Cookie enumerate every entry and
        /// filter by flag.
        /// </summary>
        private enum CacheEnumeratorType
        {
            TempFiles,
            Cookie,
            History
        }

        /// <summary>
        /// Function to enumerate WinInet cache entries
        /// </summary>
        /// <param name="type">Type of enumeration</param>
        /// <param name="action">true to perform operation, false to peek current size</param>
        /// <returns>-1 for failure, 0 for peek failure, >0 for actual cache size</returns>
        private static long cacheHandler(CacheEnumeratorType type, bool action)
        {
            // Walks the WinInet cache using one unmanaged buffer, which is grown whenever the API
            // reports it is too small. With action false, the result is the summed file bytes for
            // TempFiles or the matching entry count for Cookie and History, and 0 when the first
            // lookup fails. With action true, matching entries are deleted and -1 is returned on
            // every path. A null pattern lets FindFirstUrlCacheEntry return entries of every kind.
            string urlSearchPattern = null;			// path to use ( ie., cookie:, visited:)
            if (type == CacheEnumeratorType.History)
            {
                urlSearchPattern = "visited:";
            }
            // The buffer starts at 4 KB. For example, if the first call reports that 6000 bytes
            // are needed, the block below reallocates to 6000 and repeats the call.
            int bufferSize = 4096;
            int firstCacheEntryInfoBufferSize = bufferSize;
            IntPtr firstCacheEntryInfo = Marshal.AllocHGlobal(bufferSize);

            // PInvoke the first entry
            IntPtr enumHandle = FindFirstUrlCacheEntry(urlSearchPattern, firstCacheEntryInfo,
                ref firstCacheEntryInfoBufferSize);
            // A zero handle means no enumeration was started. Only ERROR_INSUFFICIENT_BUFFER falls
            // through to the retry; every other error frees the buffer and returns at once.
            if (enumHandle == IntPtr.Zero)
            {
                switch (Marshal.GetLastWin32Error())
                {
                    case ERROR_NO_MORE_ITEMS:
                        Marshal.FreeHGlobal(firstCacheEntryInfo);
                        if (action)
                            return -1;
                        else
                            return 0;
                    case ERROR_INSUFFICIENT_BUFFER:
                        // This only means that a very long URL is perhaps present.
                        // The buffer is resized below to the size returned by this API call.
                        break;
                    default:
                        Marshal.FreeHGlobal(firstCacheEntryInfo);
                        if (action)
                            return -1;
                        else
                            return 0;
                }
            }

            // This code executes when we are trying a large buffer size.
            if (firstCacheEntryInfoBufferSize > bufferSize)
            {
                // The API overwrote the size argument with the needed byte count. The retry
                // therefore uses a buffer exactly that large, and bufferSize keeps tracking the
                // current allocation for later calls.
                bufferSize = firstCacheEntryInfoBufferSize;
                firstCacheEntryInfo = Marshal.ReAllocHGlobal(firstCacheEntryInfo, (IntPtr)bufferSize);
                enumHandle = FindFirstUrlCacheEntry(urlSearchPattern, firstCacheEntryInfo,
                    ref firstCacheEntryInfoBufferSize);
            }

            // We want to enumerate through all entries...
            INTERNET_CACHE_ENTRY_INFO itemInfo;
            // This value is reset to the allocation size before each FindNextUrlCacheEntry call,
            // because the call replaces it with the number of bytes it required.
            int nextCacheEntryInfoBufferSize = 0;
            long result = 0;
            FileInfo tempFileInfo = null;

            // The buffer always holds the current entry at the top of the loop; the loop leaves
            // when FindNextUrlCacheEntry reports ERROR_NO_MORE_ITEMS or fails again on its retry.
            while (true)
            {
                // Cast the buffer allocated by PInvoke to the structure.
                itemInfo = (INTERNET_CACHE_ENTRY_INFO)Marshal.PtrToStructure(firstCacheEntryInfo,
                    typeof(INTERNET_CACHE_ENTRY_INFO));

                // itemInfo is a copy of the fixed-size header at the start of the buffer. Its
                // string fields remain pointers into unmanaged memory and are converted with
                // PtrToStringAuto only where a managed string is needed.
                switch (type)
                {
                    case CacheEnumeratorType.TempFiles:
                        // A temporary Internet file is any entry that has neither the cookie bit
                        // nor the history bit. Its size comes from the local file on disk, not
                        // from dwSizeLow and dwSizeHigh. An entry whose file is missing or
                        // unreadable adds nothing, because the exception is swallowed.
                        if ((itemInfo.CacheEntryType &
                            (COOKIE_CACHE_ENTRY | URLHISTORY_CACHE_ENTRY)) == 0)
                        {
                            if (action)
                            {
                                DeleteUrlCacheEntry(itemInfo.lpszSourceUrlName);
                            }
                            else
                            {
                                try
                                {
                                    tempFileInfo = new FileInfo(Marshal.PtrToStringAuto(itemInfo.lpszLocalFileName));
                                    result += tempFileInfo.Length;
                                }
                                catch { }
                            }
                        }
                        break;
                    case CacheEnumeratorType.Cookie:
                        // Cookies are counted one per cache entry, so this figure is a number of
                        // entries, not bytes.
                        if ((itemInfo.CacheEntryType & COOKIE_CACHE_ENTRY) == COOKIE_CACHE_ENTRY)
                        {
                            if (action)
                                DeleteUrlCacheEntry(itemInfo.lpszSourceUrlName);
                            else
                                result++;
                        }
                        break;
                    case CacheEnumeratorType.History:
                        // A history entry is counted or deleted only when GetUrlCacheEntryInfo
                        // finds it again by URL; if that lookup fails, the entry is skipped.
                        if ((itemInfo.CacheEntryType & URLHISTORY_CACHE_ENTRY) == URLHISTORY_CACHE_ENTRY)
                        {
                            // This call reuses the enumeration buffer, so itemInfo, which was
                            // copied out as a struct before the call, is what supplies the URL
                            // afterwards. The size passed is the whole buffer's.
                            firstCacheEntryInfoBufferSize = bufferSize;
                            if (GetUrlCacheEntryInfo(Marshal.PtrToStringAuto(itemInfo.lpszSourceUrlName),
                                firstCacheEntryInfo, ref firstCacheEntryInfoBufferSize))
                            {
                                if (action)
                                    DeleteUrlCacheEntry(itemInfo.lpszSourceUrlName);
                                else
                                    result++;
                            }
                        }
                        break;
                }

                // Now we call FindNextUrlCacheEntry()
                nextCacheEntryInfoBufferSize = bufferSize;
                //PInvoke
                if (!FindNextUrlCacheEntry(enumHandle, firstCacheEntryInfo, ref nextCacheEntryInfoBufferSize))
                {
                    //Oops
                    if (Marshal.GetLastWin32Error() == ERROR_NO_MORE_ITEMS)
                    {
                        //No more items, quit.
                        break;
                    }
                    else
                    {
                        //More data present...use a buffer that is large enough
                        bufferSize = nextCacheEntryInfoBufferSize;
                        // ReAllocHGlobal may move the block, so the returned pointer replaces
                        // firstCacheEntryInfo. Later reads and the final FreeHGlobal then use the
                        // new address; the same holds for the reallocation after the first lookup.
                        firstCacheEntryInfo = Marshal.ReAllocHGlobal(firstCacheEntryInfo, (IntPtr)bufferSize);
                        //Try again; an entry that still cannot be read ends the enumeration.
                        if (!FindNextUrlCacheEntry(enumHandle, firstCacheEntryInfo, ref nextCacheEntryInfoBufferSize))
                            break;
                    }
                }
            }

            // The enumeration handle is closed and the buffer freed on every path that reaches the
            // loop. The early returns above only free the buffer, because no handle was opened on
            // those paths.
            FindCloseUrlCache(enumHandle);
            //Release memory from process heap
            Marshal.FreeHGlobal(firstCacheEntryInfo);
            if (action)
                return -1;
            else
                return result;
        }

        /// <summary>
        /// Sums file lengths under path recursively; for example, a folder with a 100-byte file and
        /// a subfolder holding a 50-byte file gives 150. Errors on single files or subdirectories
        /// are swallowed, so a locked or vanished item only leaves its bytes out. If GetFiles or
        /// GetDirectories fails on the top-level path itself, the exception reaches the caller.
        /// </summary>
        private static long sizeOfDirectory(string path)
        {
            long size = 0;
            DirectoryInfo di = new DirectoryInfo(path);
            FileInfo[] fiArr = di.GetFiles();
            foreach (FileInfo fi in fiArr)
            {
                try
                {
                    size += fi.Length;
                }
                catch { }
            }
            DirectoryInfo[] diArr = di.GetDirectories();
            foreach (DirectoryInfo d in diArr)
            {
                try
                {
                    size += sizeOfDirectory(d.FullName);
                }
                catch { }
            }
            return size;
        }

        /// <summary>
        /// Deletes everything below path but never path itself. Attributes are reset to Normal
        /// first so that read-only and hidden files can be removed. Each failure, such as a file
        /// held open by another process, is skipped.
        /// </summary>
        private static void emptyDirectory(string path)
        {
            DirectoryInfo di = new DirectoryInfo(path);
            FileInfo[] fiArr = di.GetFiles();
            foreach (FileInfo fi in fiArr)
            {
                try
                {
                    fi.Attributes = FileAttributes.Normal;
                    fi.Delete();
                }
                catch { }
            }
            DirectoryInfo[] diArr = di.GetDirectories();
            foreach (DirectoryInfo d in diArr)
            {
                try
                {
                    emptyDirectory(d.FullName);
                    // After recursion, a subfolder is removed only when no files remain directly
                    // in it. Delete without the recursive flag still throws if subfolders remain;
                    // that exception is caught, so partly emptied trees stay in place.
                    if (d.GetFiles().Length == 0)
                    {
                        d.Attributes = FileAttributes.Normal;
                        d.Delete();
                    }
                }
                catch { }
            }
        }

        #region Get-Only Properties

        /// <summary>
        /// Get total actual Windows temporary Internet files size,
        /// in bytes.
        /// </summary>
        public long TmpInternetFilesSize
        {
            get
            {
                // The whole cache is walked on every read, so the cost grows with the number of
                // entries. The property returns 0 when the cache cannot be enumerated.
                return cacheHandler(CacheEnumeratorType.TempFiles, false);
            }
        }

        /// <summary>
        /// Get total actual temporary System files size,
        /// in bytes.
        /// </summary>
        public long TmpSystemFilesSize
        {
            get
            {
                // Path.GetTempPath resolves the current user's temp directory, the same one that
                // emptyTmpSystemFiles clears.
                return sizeOfDirectory(System.IO.Path.GetTempPath());
            }
        }

        /// <summary>
        /// Get total actual Recycle Bin files size,
        /// in bytes.
        /// </summary>
        public long RecycleBinSize
        {
            get
            {
                // An empty root path queries the recycle bins of all drives; the result is written
                // into the reused rb struct, or rb64 in a 64-bit process.
                if (IntPtr.Size == 8)
                {
                    // IntPtr.Size is 8 only in a 64-bit process, which needs the unpacked layout.
                    SHQueryRecycleBin64(String.Empty, ref rb64);
                    return rb64.i64Size;
                }
                SHQueryRecycleBin(String.Empty, ref rb);
                return rb.i64Size;
            }
        }

        /// <summary>
        /// Get current total actual Internet Cookies number.
        /// </summary>
        public long InternetCookiesNumber
        {
            get
            {
                // Returns a count of cookie cache entries, not a size in bytes.
                return cacheHandler(CacheEnumeratorType.Cookie, false);
            }
        }

        /// <summary>
        /// Get current total actual Recently Accessed URLs number.
        /// </summary>
        public long RecentlyAccessedURLsNumber
        {
            get
            {
                // Counts the history entries matched by the visited: pattern that
                // GetUrlCacheEntryInfo can still resolve.
                return cacheHandler(CacheEnumeratorType.History, false);
            }
        }

        /// <summary>
        /// Get saved passwords number by url history.
        /// </summary>
        /// <param name="registryPath">Registry path</param>
        private long getValuesNumber(string registryPath)
        {
            // OpenRegValue returning null yields 0. Otherwise its first element is treated as the
            // opened key, the result is the number of value names directly under that key, and the
            // key is closed before returning.
            ArrayList data = RegControl.OpenRegValue(registryPath, RegControl.OpenType.ReadOnly);
            if (data == null)
            {
                return 0;
            }
            RegistryKey pwdReg = data[0] as RegistryKey;
            if (pwdReg != null)
            {
                string[] pwdArr = pwdReg.GetValueNames();
                pwdReg.Close();
                return pwdArr.Length;
            }
            return 0;
        }
        /// <summary>
        /// Sums the value counts of both IntelliForms keys; a path that cannot be opened
        /// contributes 0.
        /// </summary>
        public long SavedInternetPwdsNumber
        {
            get
            {
                // For Windows 2000 / XP
                return getValuesNumber(ie6PwdRegistryPath)
                    // For Windows 2003
                    + getValuesNumber(ie7PwdRegistryPath);
            }
        }
        #endregion

        #region Empty Members

        /// <summary>
        /// Empty temporary Internet files.
        /// </summary>
        /// <param name="thread">Run the behavior in another thread or not.</param>
        public void EmptyTmpInternetFiles(bool thread)
        {
            // With thread true, a new worker starts only when none exists or the previous one has
            // stopped; a request made while it still runs returns without doing anything. With
            // thread false, the work and the Notify call run on the caller's thread.
            if (thread)
            {
                if (emptyTmpInternetFilesThread == null)
                {
                    emptyTmpInternetFilesThread = new Thread(new ThreadStart(emptyTmpInternetFiles));
                    emptyTmpInternetFilesThread.Start();
                }
                else if ((emptyTmpInternetFilesThread.ThreadState & ThreadState.Stopped) == ThreadState.Stopped)
                {
                    // A Thread object cannot be restarted, so a finished one is replaced by a new
                    // instance.
                    emptyTmpInternetFilesThread = new Thread(new ThreadStart(emptyTmpInternetFiles));
                    emptyTmpInternetFilesThread.Start();
                }
            }
            else
            {
                emptyTmpInternetFiles();
            }
        }
        /// <summary>
        /// Deletes every temporary Internet file entry, then tells observers that the
        /// TmpInternetFiles figure changed. When the worker thread runs this method, Notify runs on
        /// that thread.
        /// </summary>
        private void emptyTmpInternetFiles()
        {
            cacheHandler(CacheEnumeratorType.TempFiles, true);
            base.Notify((int)DiskOptionUpdate.TmpInternetFiles);
        }

        /// <summary>
        /// Empty temporary System files.
        /// </summary>
        /// <param name="thread">Run the behavior in another thread or not.</param>
        public void EmptyTmpSystemFiles(bool thread)
        {
            // Uses the same start rules as EmptyTmpInternetFiles, but with its own thread field.
            if (thread)
            {
                if (emptyTmpSystemFilesThread == null)
                {
                    emptyTmpSystemFilesThread = new Thread(new ThreadStart(emptyTmpSystemFiles));
                    emptyTmpSystemFilesThread.Start();
                }
                else if ((emptyTmpSystemFilesThread.ThreadState & ThreadState.Stopped) == ThreadState.Stopped)
                {
                    emptyTmpSystemFilesThread = new Thread(new ThreadStart(emptyTmpSystemFiles));
                    emptyTmpSystemFilesThread.Start();
                }
            }
            else
            {
                emptyTmpSystemFiles();
            }
        }
        private void emptyTmpSystemFiles()
        {
            // emptyDirectory catches failures only on entries below the temp root. An exception
            // from listing the root itself propagates and skips the Notify call.
            emptyDirectory(Path.GetTempPath());
            base.Notify((int)DiskOptionUpdate.TmpSystemFiles);
        }

        /// <summary>
        /// Empty Internet cookies.
        /// </summary>
        /// <param name="thread">Run the behavior in another thread or not.</param>
        public void EmptyInternetCookies(bool thread)
        {
            // Uses the same start rules as the other Empty methods, with its own thread field.
            if (thread)
            {
                if (emptyInternetCookiesThread == null)
                {
                    emptyInternetCookiesThread = new Thread(new ThreadStart(emptyInternetCookies));
                    emptyInternetCookiesThread.Start();
                }
                else if ((emptyInternetCookiesThread.ThreadState & ThreadState.Stopped) == ThreadState.Stopped)
                {
                    emptyInternetCookiesThread = new Thread(new ThreadStart(emptyInternetCookies));
                    emptyInternetCookiesThread.Start();
                }
            }
            else
            {
                emptyInternetCookies();
            }
        }
        private void emptyInternetCookies()
        {
            // Deletes every cache entry flagged as a cookie.
            cacheHandler(CacheEnumeratorType.Cookie, true);
            base.Notify((int)DiskOptionUpdate.InternetCookies);
        }

        /// <summary>
        /// Empty Recycle Bin.
        /// </summary>
        /// <param name="thread">Run the behavior in another thread or not.</param>
        public void EmptyRecycleBin(bool thread)
        {
            // Uses the same start rules as the other Empty methods, with its own thread field.
            if (thread)
            {
                if (emptyRecycleBinThread == null)
                {
                    emptyRecycleBinThread = new Thread(new ThreadStart(emptyRecycleBin));
                    emptyRecycleBinThread.Start();
                }
                else if ((emptyRecycleBinThread.ThreadState & ThreadState.Stopped) == ThreadState.Stopped)
                {
                    emptyRecycleBinThread = new Thread(new ThreadStart(emptyRecycleBin));
                    emptyRecycleBinThread.Start();
                }
            }
            else
            {
                emptyRecycleBin();
            }
        }
        private void emptyRecycleBin()
        {
            // An empty root path empties the bins of all drives.
            SHEmptyRecycleBin(UIntPtr.Zero, "", SHERB_NOCONFIRMATION | SHERB_NOPROGRESSUI | SHERB_NOSOUND);
            base.Notify((int)DiskOptionUpdate.RecycleBinFiles);
        }

        /// <summary>
        /// Empty Recently Accessed URLs.
        /// </summary>
        /// <param name="thread">Run the behavior in another thread or not.</param>
        public void EmptyRecentlyAccessedURLs(bool thread)
        {
            // Uses the same start rules as the other Empty methods, with its own thread field.
            if (thread)
            {
                if (emptyRecentlyAccessedURLsThread == null)
                {
                    emptyRecentlyAccessedURLsThread = new Thread(new ThreadStart(emptyRecentlyAccessedURLsProc));
                    emptyRecentlyAccessedURLsThread.Start();
                }
                else if ((emptyRecentlyAccessedURLsThread.ThreadState & ThreadState.Stopped) == ThreadState.Stopped)
                {
                    emptyRecentlyAccessedURLsThread = new Thread(new ThreadStart(emptyRecentlyAccessedURLsProc));
                    emptyRecentlyAccessedURLsThread.Start();
                }
            }
            else
            {
                emptyRecentlyAccessedURLsProc();
            }
        }
        private void emptyRecentlyAccessedURLsProc()
        {
            // History cache entries are deleted before the typed-URL values, and a single
            // RecentlyAccessedURLs notification covers both.
            emptyUrlHistory();
            emptyTypedUrl();
            base.Notify((int)DiskOptionUpdate.RecentlyAccessedURLs);
        }
        private void emptyUrlHistory()
        {
            cacheHandler(CacheEnumeratorType.History, true);
        }
        /// <summary>
        /// Deletes url1, url2 and so on in order. It stops at the first number whose value is
        /// missing or whose path cannot be opened, so values after a gap are left in place; with
        /// url1, url2 and url4 present, url1 and url2 are deleted and url4 remains. The second
        /// element returned by OpenRegValue is used as the value name within the opened key.
        /// </summary>
        private void emptyTypedUrl()
        {
            int urlNo = 1;
            ArrayList url = RegControl.OpenRegValue(typedUrlPath + urlNo.ToString(), RegControl.OpenType.ReadWrite);
            if (url == null)
            {
                return;
            }

            RegistryKey urlReg = url[0] as RegistryKey;
            string urlName = url[1] as string;
            while (urlReg != null)
            {
                string urlValue = urlReg.GetValue(urlName) as string;
                if (urlValue != null)
                {
                    // The key is closed before the next number is opened, so at most one key
                    // handle is held at a time.
                    urlReg.DeleteValue(urlName);
                    urlReg.Close();

                    // To next url
                    urlNo++;
                    url = RegControl.OpenRegValue(typedUrlPath + urlNo.ToString(), RegControl.OpenType.ReadWrite);
                    if (url == null)
                    {
                        return;
                    }
                    urlReg = url[0] as RegistryKey;
                    urlName = url[1] as string;
                }
                else
                {
                    urlReg.Close();
                    return;
                }
            }
        }

        /// <summary>
        /// Empty SavedInternetPwds.
        /// </summary>
        /// <param name="thread">Run the behavior in another thread or not.</param>
        public void EmptySavedInternetPwds(bool thread)
        {
            // Uses the same start rules as the other Empty methods, with its own thread field.
            if (thread)
            {
                if (emptySavedInternetPwdsThread == null)
                {
                    emptySavedInternetPwdsThread = new Thread(new ThreadStart(emptySavedInternetPwds));
                    emptySavedInternetPwdsThread.Start();
                }
                else if ((emptySavedInternetPwdsThread.ThreadState & ThreadState.Stopped) == ThreadState.Stopped)
                {
                    emptySavedInternetPwdsThread = new Thread(new ThreadStart(emptySavedInternetPwds));
                    emptySavedInternetPwdsThread.Start();
                }
            }
            else
            {
                emptySavedInternetPwds();
            }
        }

        /// <summary>
        /// Deletes every value directly under the key at registryPath. It returns false only when
        /// OpenRegValue yields null; a result whose first element is not a key still counts as
        /// success.
        /// </summary>
        private bool emptyValues(string registryPath)
        {
            ArrayList data = RegControl.OpenRegValue(registryPath, RegControl.OpenType.ReadWrite);
            if (data == null)
            {
                return false;
            }
            RegistryKey pwdReg = data[0] as RegistryKey;
            if (pwdReg != null)
            {
                string[] pwdArr = pwdReg.GetValueNames();
                for (int i = 0; i < pwdArr.Length; i++)
                {
                    // GetValueNames captured the names up front, so deleting values inside the
                    // loop does not disturb the iteration.
                    pwdReg.DeleteValue(pwdArr[i]);
                }
                pwdReg.Close();
            }
            return true;
        }
        /// <summary>
        /// The non-short-circuit | makes both keys be cleared even when the first call succeeds.
        /// Observers are notified if either path opened.
        /// </summary>
        private void emptySavedInternetPwds()
        {
            // For Windows 2000 / XP
            if (emptyValues(ie6PwdRegistryPath)
                // For Windows 2003
                | emptyValues(ie7PwdRegistryPath))
            {
                base.Notify((int)DiskOptionUpdate.SavedInternetPwds);
            }
        }
        #endregion


        /// <summary>
        /// The values 0 and 1 are passed as dwFlags to AddUrl.
        /// </summary>
        public enum ADDURL_FLAG : uint
        {
            ADDURL_ADDTOHISTORYANDCACHE,
            ADDURL_ADDTOCACHE,
        }

        /// <summary>
        /// Explicit offsets give a packed 20-byte layout: a 4-byte size followed directly by two
        /// 8-byte counts with no padding between them, as in a 32-bit process.
        /// </summary>
        [StructLayout(LayoutKind.Explicit, Size = 20)]
        public struct SHQUERYBININFO
        {
            [FieldOffset(0)]
            public Int32 cbSize;
            [FieldOffset(4)]
            public Int64 i64Size;
            [FieldOffset(12)]
            public Int64 i64NumItems;
        }

        /// <summary>
        /// In a 64-bit process the structure is not packed: 24 bytes, the counts at 8 and 16.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct SHQUERYBININFO64
        {
            public Int32 cbSize;
            public Int64 i64Size;
            public Int64 i64NumItems;
        }

        /// <summary>
        /// Method order in these COM interfaces must match the native vtable. .NET interop does not
        /// inherit slots from a base COM interface, so the inherited members are redeclared with
        /// new ahead of the two added methods.
        /// </summary>
        [ComImport, InterfaceType(ComInterfaceType.InterfaceIsIUnknown),	//Shdocvw.dll  shimgvw.dll
	        Guid("AFA0DC11-C313-11D0-831A-00C04FD5AE38")]
        public interface IUrlHistoryStg2 : IUrlHistoryStg
        {
            #region IUrlHistoryStg Members
            new void AddUrl(string pocsUrl, string pocsTitle, ADDURL_FLAG dwFlags);
            new void DeleteUrl(string pocsUrl, Int32 dwFlags);
            new void QueryUrl([MarshalAs(UnmanagedType.LPWStr)] string pocsUrl,
                STATURL_QUERYFLAGS dwFlags,	
                ref STATURL lpSTATURL);
            new void BindToObject([In]string pocsUrl, [In]UUID riid, IntPtr ppvOut);
            //Retrieves a pointer to the IEnumStatUrl interface, which enumerates 
            //the URLs maintained by the IUrlHistoryStg interface.
            new object EnumUrls
            {
                [return: MarshalAs(UnmanagedType.IUnknown)]
                get;
            }
            #endregion

            /// <summary>
            ///     Combines the query and update functions of the AddUrl method.
            /// </summary>
            void AddUrlAndNotify(string pocsUrl, string pocsTitle, int dwFlags,
                int fWriteHistory, object poctNotify, object punkISFolder);
            void ClearHistory();
        }

        /// <summary>
        /// The members of this base history-store interface take the vtable slots that follow
        /// IUnknown, in the order declared.
        /// </summary>
        [ComImport, InterfaceType(ComInterfaceType.InterfaceIsIUnknown),	
	        Guid("3C374A41-BAE4-11CF-BF7D-00AA006946EE")]
        public interface IUrlHistoryStg
        {
            void AddUrl(string pocsUrl, string pocsTitle, ADDURL_FLAG dwFlags);

            void DeleteUrl(string pocsUrl, int dwFlags);

            void QueryUrl([MarshalAs(UnmanagedType.LPWStr)] string pocsUrl,
                STATURL_QUERYFLAGS dwFlags,	
                ref STATURL lpSTATURL);

            void BindToObject([In]string pocsUrl, [In]UUID riid, IntPtr ppvOut);

            object EnumUrls
            {
                [return: MarshalAs(UnmanagedType.IUnknown)]
                get;
            }
        }

        /// <summary>
        /// Enumerates STATURL records; Next fills rgelt and reports in pceltFetched how many
        /// records were returned.
        /// </summary>
        [ComImport, InterfaceType(ComInterfaceType.InterfaceIsIUnknown),	  //Shdocvw.dll
	        Guid("3C374A42-BAE4-11CF-BF7D-00AA006946EE")]
        public interface IEnumSTATURL
        {
            int Next(int celt, ref STATURL rgelt, out int pceltFetched);

            void Skip(int celt);
            
            void Reset();

            void Clone(out IEnumSTATURL ppenum);

            void SetFilter([MarshalAs(UnmanagedType.LPWStr)] string poszFilter, 
                STATURLFLAGS dwFlags);
        }

        public struct UUID
        {
            public Int32 Data1;
            public Int16 Data2;
            public Int16 Data3;
            public Byte[] Data4;
        }

        public enum STATURLFLAGS : uint
        {
            STATURLFLAG_ISCACHED = 0x00000001,
            STATURLFLAG_ISTOPLEVEL = 0x00000002,
        }

        /// <summary>
        /// These flags are passed to QueryUrl to select what the STATURL result holds.
        /// </summary>
        public enum STATURL_QUERYFLAGS : uint
        {
            STATURL_QUERYFLAG_ISCACHED = 0x00010000,
            STATURL_QUERYFLAG_NOURL = 0x00020000,
            STATURL_QUERYFLAG_NOTITLE = 0x00040000,
            STATURL_QUERYFLAG_TOPLEVEL = 0x00080000,
        }

        /// <summary>
        /// QueryUrl and IEnumSTATURL.Next fill this structure; its two strings are marshalled as
        /// UTF-16 pointers.
        /// </summary>
        public struct STATURL
        {
            public Int32 cbSize;
            [MarshalAs(UnmanagedType.LPWStr)] public string pwcsUrl;
            [MarshalAs(UnmanagedType.LPWStr)] public string pwcsTitle;
            public System.Runtime.InteropServices.FILETIME ftLastVisited;
            public System.Runtime.InteropServices.FILETIME ftLastUpdated;
            public System.Runtime.InteropServices.FILETIME ftExpires;
            public STATURLFLAGS dwFlags;
        }
        /// <summary>
        /// The fields follow the native order, so PtrToStructure can read the header from the start
        /// of the cache buffer. The pointer fields refer to strings stored in the same buffer after
        /// this header, which is why a single entry can need more bytes than the structure itself.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
        public struct INTERNET_CACHE_ENTRY_INFO
        {
            public int dwStructSize;
            public IntPtr lpszSourceUrlName;
            public IntPtr lpszLocalFileName;
            public int CacheEntryType;
            public int dwUseCount;
            public int dwHitRate;
            public int dwSizeLow;
            public int dwSizeHigh;
            public System.Runtime.InteropServices.FILETIME LastModifiedTime;
            public System.Runtime.InteropServices.FILETIME ExpireTime;
            public System.Runtime.InteropServices.FILETIME LastAccessTime;
            public System.Runtime.InteropServices.FILETIME LastSyncTime;
            public IntPtr lpHeaderInfo;
            public int dwHeaderInfoSize;
            public IntPtr lpszFileExtension;
            public int dwExemptDelta;
        }
    }
}
