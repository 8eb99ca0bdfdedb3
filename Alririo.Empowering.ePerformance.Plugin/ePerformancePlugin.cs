/*
 * Connects the performance panel to its host through IPlugin. One memory, one disk and one speed
 * presenter are built in the constructor and shared by the main view and the desktop widget. The
 * view and widget are created on first access and forgotten when disposed, so the next access
 * rebuilds them. Images come from embedded resources, while the drag cursor is loaded from a file
 * found through the registry or the current folder. The first Tooltip read starts a five-second
 * Windows Forms timer whose ticks raise OnUpdateApp, so subscribers can read the tooltip again
 * with current free memory.
 */
using System;
using System.Collections;
using System.Collections.Specialized;
using System.IO;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Forms;
using System.Runtime.CompilerServices;

using Alririo.Empowering.Shared;
using Alririo.Empowering.Windows.Forms;
using Alririo.Empowering.ePerformance.Plugin.Resources;
using Alririo.Empowering.Framework.Interface;
using Microsoft.Win32;

namespace Alririo.Empowering.ePerformance.Plugin
{
    /// <summary>
    /// Type of APP function.
    /// </summary>
    public class ePerformancePlugin : IPlugin
    {
        // This delegate enables asynchronous calls for updating App.
        private IPluginDelegates.UpdateHandler updateDelegate;
        // Import the user32.dll file to access the unmanaged code.
        [DllImport("user32.dll", CharSet = CharSet.Unicode)]
        public static extern IntPtr LoadCursorFromFile(String str);
        // The application features' instance.
        private readonly AppFeatureCollection appFeatures = null;

        //=============================================================================
        // Variables for ePerformance
        //-----------------------------------------------------------------------------
        // Instance of the MainView class.
        private Views.MainView mainView = null;
        // Instance of the ePerformanceWidget class.
        private Widget.ePerformanceWidget widget = null;
        // Instance of the Memory class.
        private Presenters.MemoryPresenter memory = null;
        // Instance of the Disk class.
        private Presenters.DiskPresenter disk = null;
        // Instance of the Speed class.
        private Presenters.SpeedPresenter speed = null;
        // Timer which refreshes the tooltip.
        private System.Windows.Forms.Timer updateTimer = null;
        //=============================================================================

        //=============================================================================
        // Some variables for tooltip
        //-----------------------------------------------------------------------------
        // The app name.
        private readonly string appName = "Alririo ePerformance Management";
        // The app version.
        private readonly Version version = typeof(ePerformancePlugin).Assembly.GetName().Version;
        // The version description in string collection
        private StringCollection str = null;
        // Create Mutex for multithread process
        private Mutex tooltipMutex = new Mutex(false, "ePerformance ToolTip");
        //=============================================================================

        //=============================================================================
        // Variables for IPlugin.
        //-----------------------------------------------------------------------------
        // The app ID. 
        private readonly int id = 5000;
        // The hover image for app. 
        private AlphaImageList appHoverImage = null;
        // The Drag and Drop cursor for app. 
        private Cursor appDNDCursor = null;
        // The app folder name which will match BaseFolder name in registry.
        private readonly string appFolder = "ePerformance";
        // The cursor file name.
        private readonly string cursorFile = "ePerformance.cur";
        // The registry path which keep the base folder info.
        private readonly string baseFolderPath = @"HKLM\SOFTWARE\Alririo\Empowering Technology 2.0\Framework\BaseFolder";
        //=============================================================================

        #region Constructors
        /// <summary>
        /// Constructor.
        /// </summary>
        public ePerformancePlugin()
        {
            // Create the Memory instance.
            this.memory = new Presenters.MemoryPresenter();
            // Create the Disk instance.
            this.disk = new Presenters.DiskPresenter();
            // Create the Speed instance.
            this.speed = new Presenters.SpeedPresenter();
            // Create the application features instance.
            this.appFeatures = new AppFeatureCollection();
            // Add the features which is supported.
            this.appFeatures.Add(AppFeature.WIDGET);
            //This App support modelization.
            this.appFeatures.Add(AppFeature.MODELIZATION);
        }

        /// <summary>
        /// updateProc
        /// </summary>
        void updateProc(object sender, EventArgs e)
        {
            // Fire a event to main who will get tooltip information again.
            if (null != updateDelegate)
                updateDelegate(this, null);
        }
        #endregion

        #region IPlugin members
        #region Properties
        #region App feature related properties
        /// <summary>
        /// Gets application features. 
        /// </summary>
        public AppFeatureCollection AppFeatures
        {
            // Returns the same collection built in the constructor, holding WIDGET and
            // MODELIZATION; the readonly field only stops reassignment, so a caller can still add
            // or remove features on this instance.
            get { return appFeatures; }
        }

        #region Build message
        /// <summary>
        /// App Name
        /// </summary>
        public string AppName { get { return appName; } }

        /// <summary>
        /// App Version
        /// </summary>
        public StringCollection Version
        {
            get
            {
                if (null == str)
                {
                    str = new StringCollection();
                    // Gives "Name,Major.Minor.Build", with a comma and no space after the app name
                    // and the revision part of the assembly version left out; the string is built
                    // once and cached in str.
                    str.Add(string.Format("{0},{1}.{2}.{3}", AppName, version.Major, version.Minor, version.Build));
                }
                return str;
            }
        }

        /// <summary>
        /// App Tooltip
        /// </summary>
        public string Tooltip
        {
            get
            {
                // The timer is started lazily by the first tooltip read, so no updates are raised
                // until the host has asked for the tooltip at least once.
                if (updateTimer == null)
                {
                    // The mutex is named, so it is shared with any process that opens the same
                    // name; the wait is capped at one second, and on timeout the timer is not
                    // created this time and a later read tries again.
                    if (tooltipMutex.WaitOne(1000, false))
                    {
                        // Checked again because another thread may have created the timer while
                        // this one waited for the mutex.
                        if (updateTimer == null)
                        {
                            updateTimer = new System.Windows.Forms.Timer();
                            // 5000 ms gives the five-second refresh; a Windows Forms timer raises
                            // Tick on the thread that created it, and only while that thread pumps
                            // messages.
                            updateTimer.Interval = 5000;
                            updateTimer.Tick += new EventHandler(updateProc);
                            updateTimer.Enabled = true;
                        }
                        // Released only on the path that acquired it, and on the same thread,
                        // since a mutex belongs to the thread that owns it.
                        tooltipMutex.ReleaseMutex();
                    }
                }
                // Free memory is read again on every call, so each reread prompted by a tick sees
                // the current value; if the Tooltip resource is null, the concatenation treats it
                // as an empty string.
                return stringsResources.Tooltip + Empowering.Shared.Common.GetSizeString(memory.AvailPhysicalMemory, "MB", 1);
            }
        }

        /// <summary>
        /// Get App ID.
        /// </summary>
        public int ID { get { return this.id; } }

        #region Image resources
        /// <summary>
        /// The app icon.
        /// </summary>
        public Image AppIcon
        {
            get
            {
                return ePerformancePluginResources.AppIcon;
            }
        }

        /// <summary>
        /// The hover image for app.
        /// </summary>
        public AlphaImageList AppHoverImage
        {
            get
            {
                if (null == appHoverImage)
                {
                    this.appHoverImage = new AlphaImageList();
                    // The property is used here rather than the field, but the field is already
                    // non-null at this point, so the getter returns it without recursing.
                    AppHoverImage.Add(ePerformancePluginResources.AppHoverImage);
                }
                return this.appHoverImage;
            }
        }

        /// <summary>
        /// Animation play interval
        /// </summary>
        public int AppHoverImageInterval { get { return -1; } }

        /// <summary>
        /// The image for the text on app hover image.
        /// </summary>
        public Image AppHoverTextImage
        {
            get
            {
                return ePerformancePluginResources.AppHoverTextImage;
            }
        }

        /// <summary>
        /// The image for app form.
        /// </summary>
        public Image AppFormImage
        {
            get
            {
                // Reading AppPage builds the MainView if none exists yet, so asking for this image
                // creates the page; the cast relies on AppPage returning a MainView.
                return (AppPage as Views.MainView).AppIcon;
            }
        }

        /// <summary>
        /// The image for the text on app form.
        /// </summary>
        public Image AppFormTextImage
        {
            get
            {
                return (AppPage as Views.MainView).AppTextImage;
            }
        }

        /// <summary>
        /// The Drag and Drop cursor for app. 
        /// </summary>
        public Cursor AppDNDCursor
        {
            get
            {
                // The cursor is resolved once; later reads reuse it even if the cursor file
                // appears or disappears afterwards.
                if (appDNDCursor == null)
                {
                    createCursor();
                }
                return this.appDNDCursor;
            }
        }
        #endregion

        #region Forms' & Pages' instances
        /// <summary>
        /// The App's Widget.
        /// </summary>
        public Form Widget
        {
            get
            {
                // Cached until the form is disposed; widget_Disposed then clears the field so the
                // next read builds a new widget instead of returning a disposed form.
                if (null == widget)
                {
                    widget = new Widget.ePerformanceWidget();
                    //Add Presenter
                    widget.Memory = this.memory;
                    // The widget receives the same memory and disk presenter instances as the main
                    // view, while the speed presenter is not passed to it.
                    widget.Disk = this.disk;
                    widget.Disposed += new EventHandler(widget_Disposed);
                }
                return widget;
            }
        }

        /// <summary>
        /// Runs when the widget form is disposed, for example after Close on a form shown with
        /// Show; clearing the field is what lets the Widget getter recreate it.
        /// </summary>
        void widget_Disposed(object sender, EventArgs e)
        {
            widget = null;
        }

        /// <summary>
        /// The app page, it would be appended in MainForm.
        /// </summary>
        public UserControl AppPage
        {
            get
            {
                if (null == this.mainView)
                {
                    // The view gets all three presenters, and its Disposed event is hooked so
                    // mainView_Disposed can clear the cache and the next read builds a new view.
                    mainView = new Views.MainView(memory, disk, speed);
                    this.mainView.Disposed += new EventHandler(mainView_Disposed);
                }
                return this.mainView;
            }
        }

        /// <summary>
        /// The button list of the function buttons.
        /// </summary>
        public ArrayList AppFuncBtns
        {
            get
            {
                return (AppPage as Views.MainView).PageSwitches;
            }
        }
        #endregion
        #endregion
        #endregion
        #endregion

        #region Widget Methods
        /// <summary>
        /// Show the App's Widget.
        /// </summary>
        public void ShowWidget()
        {
            // Reading Widget creates the form if none is cached, so this works before any other
            // widget call and again after the previous widget was disposed.
            this.Widget.Show();
        }

        /// <summary>
        /// Close the App's Widget
        /// </summary>
        public void CloseWidget()
        {
            if (this.Widget != null)
            {
                // Closing a form opened with Show disposes it, which fires widget_Disposed and
                // clears the cached widget.
                this.Widget.Close();
            }
        }

        /// <summary>
        /// Hide the App's Widget.
        /// </summary>
        public void HideWidget()
        {
            // Like ShowWidget, this goes through the Widget getter and so creates a widget if none
            // is cached.
            this.Widget.Hide();
        }
        #endregion

        #region Page & form methods
        /// <summary>
        /// Show the App page.
        /// </summary>
        public void ShowPage()
        {
            // ImageRadioReset is called on the view before every show, so it runs each time the
            // page is brought up, not only when the view is created.
            if (null != this.AppPage as Views.MainView)
                (this.AppPage as Views.MainView).ImageRadioReset();
            this.AppPage.Show();
        }

        /// <summary>
        /// Hide the App page.
        /// </summary>
        public void HidePage()
        {
            this.AppPage.Hide();
        }

        public void ClosePage()
        {
        }
        #endregion

        /// <summary>
        /// Launch app help file.
        /// </summary>
        public void LaunchHelp()
        {
            Common.LaunchHelp("ePerformance", "ePerformance", "Alririo ePerformance Management");
        }

        /// <summary>
        /// Update UI data and refresh UI.
        /// </summary>
        public event IPluginDelegates.UpdateHandler OnUpdateApp
        {
            // Synchronized makes add and remove lock on this instance, so two threads subscribing
            // or unsubscribing at the same time each see the other's change to the combined
            // delegate.
            [MethodImpl(MethodImplOptions.Synchronized)]
            add
            {
                this.updateDelegate += value;
            }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove
            {
                this.updateDelegate -= value;
            }
        }
        #endregion

        #region Events
        /// <summary>
        /// Clears the cached view once it is disposed, so the AppPage getter and every member built
        /// on it create a new MainView on next access.
        /// </summary>
        private void mainView_Disposed(object sender, EventArgs e)
        {
            mainView = null;
        }
        #endregion

        #region Private Methods
        /// <summary>
        /// Create drap and drop cursor
        /// </summary>
        public void createCursor()
        {
            // Get the cursor path under the original system drive.
            string path = null;
            // RegControl reads the value stored at baseFolderPath; a null result goes straight to
            // the current-folder path.
            object obj = RegControl.RegGetValue(baseFolderPath);
            if (obj != null)
            {
                // For a base folder value B the path is B\ePerformance\ePerformance.cur; ToString
                // is needed because the registry value comes back as an object.
                path = string.Format("{0}\\{1}\\{2}",
                    obj.ToString(),
                    appFolder,
                    cursorFile);
            }
            // If not found then try to look into current folder.
            if (path == null || !File.Exists(path))
                path = string.Format("{0}\\{1}",
                    appFolder,
                    cursorFile);

            // The relative path ePerformance\ePerformance.cur is resolved against the process's
            // current directory, and if neither file exists the standard hand cursor is used; a
            // found file is loaded through LoadCursorFromFile and the returned native handle is
            // wrapped in a Cursor.
            appDNDCursor = File.Exists(path) ? new Cursor(LoadCursorFromFile(path)) : Cursors.Hand;
        }
        #endregion
    }
}
