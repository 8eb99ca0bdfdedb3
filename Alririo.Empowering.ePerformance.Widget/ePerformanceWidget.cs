/*
 * Hosts a fixed-size panel whose button records the current available memory and the sizes of the
 * junk areas selected in the disk presenter's express setting, then asks the memory and disk
 * presenters to free and empty them, and shows the positive differences as freed amounts. The
 * presenters come from outside through the Memory and Disk properties, which also register the
 * panel as their view. The IMemoryView and IDiskView callbacks do nothing, so all values are read
 * directly in expressOpt. The icon's mouse handlers share doDrag, noMove and previousLocation
 * under one mutex to tell a drag from a click. Hiding the panel resets both the labels and the
 * recorded values.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Threading;
using System.Windows.Forms;
using System.Resources;
using System.Runtime.InteropServices;
using Alririo.Empowering.Windows.Forms;
using Alririo.Empowering.Shared.UI;
using Alririo.Empowering.Shared;
using Alririo.Empowering.ePerformance.PresenterInterfaces;
using Alririo.Empowering.ePerformance.Presenters;

namespace Alririo.Empowering.ePerformance.Widget
{
    public class ePerformanceWidget : Alririo.Empowering.Windows.Forms.BaseWidget, IExpressView, IMemoryView, IDiskView
    {
        private Alririo.Empowering.Windows.Forms.PictureBox BG;
        private Alririo.Empowering.Windows.Forms.PictureBox APIcon;
        private Label label;
        private WidgetButton optBtn;

        /// <summary>
        /// Guards doDrag, noMove and previousLocation; each handler takes it before touching them,
        /// and callAP releases it before calling cleanUpDrag, which takes it again.
        /// </summary>
        private Mutex dragMutex = new Mutex(false);
        /// <summary>
        /// Set on mouse-down on the icon and cleared by cleanUpDrag; mouse moves reposition the
        /// panel only while it is true.
        /// </summary>
        private bool doDrag = false;
        private bool noMove = true; // if mouse doesn't move after button is clicked, it's a single click on an icon, not a drag.
        /// <summary>
        /// Screen position of the pointer at the last handled mouse event on the icon; Point.Empty
        /// while no drag is in progress.
        /// </summary>
        private Point previousLocation = Point.Empty;

        private System.ComponentModel.Container components = null;
        private AdvancedSwitchDelegate.SwitchHandler switchHandler;
        private const int WM_USER = 0x400;
        /// <summary>
        /// WM_USER is 0x400, so this message number is 0x400 + 0x503 = 0x903, posted to the main
        /// window in callAP.
        /// </summary>
        private const int WM_ETFLAUNCH = WM_USER + 0x503;

        [DllImport("user32.dll")]
        private static extern IntPtr FindWindow(String lpClassName, String lpWindowName);
        [DllImport("user32.dll")]
        private static extern int PostMessage(IntPtr hWnd, int msg, int wParam, int lParam);

        /// <summary>
        /// Both presenters must be set before expressOpt does anything; while either is null a
        /// click on the button returns at once.
        /// </summary>
        private MemoryPresenter memory = null;
        private DiskPresenter disk = null;
        private Label labelReleasedMem = new Label();
        private Label labelReleasedDisk = new Label();
        private Label releasedMemSize = new Label();
        private Label releasedDiskSize = new Label();
        /// <summary>
        /// Baseline taken at the start of expressOpt; the freed amounts are later values compared
        /// against it. It goes back to zero when the panel hides.
        /// </summary>
        private long previousAvailMemory = 0;
        private long freedMemory = 0;
        /// <summary>
        /// Holds the area's size before emptying, or 0 when the area is not in the express setting,
        /// so unselected areas add nothing to the freed total.
        /// </summary>
        private long previousTmpInternetFiles = 0;
        private long previousTmpSystemFiles = 0;
        private long previousRecycleBin = 0;
        private long currentFreedDiskSpace = 0;

        public ePerformanceWidget() : base()
        {
            InitializeComponent();
            // For UI cultures whose parent culture is named el, the introduction label is widened
            // from 268 to 290 pixels.
            if (System.Threading.Thread.CurrentThread.CurrentUICulture.Parent.Name.Equals("el")) {
                this.label.Size = new System.Drawing.Size(290, 33);
            }
            //set related labels the same font of label
            this.labelReleasedMem.Font = new System.Drawing.Font("Arial", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
            this.labelReleasedMem.ForeColor = System.Drawing.Color.White;
            this.labelReleasedMem.Location = new System.Drawing.Point(98, 39);
            this.labelReleasedMem.Name = "labelReleasedMem";
            this.labelReleasedMem.AutoSize = true;
            this.labelReleasedMem.Text = Alririo.Empowering.ePerformance.Widget.Resources.stringsResources.ReleasedMem;
            this.labelReleasedMem.TabIndex = 4;
            this.labelReleasedMem.Visible = false;
            this.releasedMemSize.Font = new System.Drawing.Font("Arial", 12F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Pixel);
            this.releasedMemSize.ForeColor = System.Drawing.Color.White;
            // use previous label's width as next label's x
            this.releasedMemSize.Location = new System.Drawing.Point(labelReleasedMem.Location.X + labelReleasedMem.Width, this.labelReleasedMem.Location.Y);
            this.releasedMemSize.AutoSize = true;
            this.releasedMemSize.Name = "releasedMemSize";
            this.releasedMemSize.Text = "---";
            this.releasedMemSize.TabIndex = 5;
            this.releasedMemSize.Visible = false;
            this.labelReleasedDisk.Font = new System.Drawing.Font("Arial", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
            this.labelReleasedDisk.ForeColor = System.Drawing.Color.White;
            // unified releasedmem and releasedDisk's x
            this.labelReleasedDisk.Location = new System.Drawing.Point(98, 57);
            this.labelReleasedDisk.Name = "labelReleasedDisk";
            this.labelReleasedDisk.AutoSize = true;
            this.labelReleasedDisk.Text = Alririo.Empowering.ePerformance.Widget.Resources.stringsResources.ReleasedDisk;
            this.labelReleasedDisk.TabIndex = 6;
            this.labelReleasedDisk.Visible = false;
            this.releasedDiskSize.Font = new System.Drawing.Font("Arial", 12F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Pixel);
            this.releasedDiskSize.ForeColor = System.Drawing.Color.White;
            // use previous label's width as next label's x
            this.releasedDiskSize.Location = new System.Drawing.Point(this.labelReleasedDisk.Location.X + this.labelReleasedDisk.Width, this.labelReleasedDisk.Location.Y);
            this.releasedDiskSize.AutoSize = true;
            this.releasedDiskSize.Name = "releasedDiskSize";
            this.releasedDiskSize.Text = "---";
            this.releasedDiskSize.TabIndex = 7;
            this.releasedDiskSize.Visible = false;
            this.buttonClose.Location = new System.Drawing.Point(370, 34);
            //record all controls' instances in common mouse events handler, avoid missing any children
            //controls such as labelReleasedMem, releasedMemSize, APIcon; label is not childofbasewidget, so add it for drap function
            this.lstOtherObject.Add(BG);
            this.lstOtherObject.Add(label);
            this.lstOtherObject.Add(labelReleasedMem);
            this.lstOtherObject.Add(releasedMemSize);
            this.lstOtherObject.Add(labelReleasedDisk);
            this.lstOtherObject.Add(releasedDiskSize);
        }

        /// <summary>
        /// Undoes the AttachView calls made by the Memory and Disk setters before the form is
        /// disposed; nothing is detached when disposing is false.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing) {
                if (null != this.Memory) {
                    this.Memory.DetachView(this);
                }
                if (null != this.Disk) {
                    this.Disk.DetachView(this);
                }
                if (null != components) {
                    components.Dispose();
                }
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Creates the background, icon, introduction label and button, but only the icon and
        /// button go into Controls here; BG and label are listed in lstOtherObject by the
        /// constructor instead.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ePerformanceWidget));
            this.BG = new Alririo.Empowering.Windows.Forms.PictureBox();
            this.APIcon = new Alririo.Empowering.Windows.Forms.PictureBox();
            this.label = new System.Windows.Forms.Label();
            this.optBtn = new Alririo.Empowering.Shared.UI.WidgetButton();
            this.SuspendLayout();
            // 
            // BG
            // 
            this.BG.BackColor = System.Drawing.Color.Transparent;
            this.BG.Font = new System.Drawing.Font("Arial", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
            this.BG.Image = ((System.Drawing.Image)(resources.GetObject("BG.Image")));
            this.BG.Location = new System.Drawing.Point(0, 26);
            this.BG.Name = "BG";
            this.BG.Size = new System.Drawing.Size(400, 91);
            this.BG.SizeMode = System.Windows.Forms.PictureBoxSizeMode.StretchImage;
            this.BG.TabIndex = 0;
            this.BG.TabStop = false;
            // 
            // APIcon
            // 
            this.APIcon.BackColor = System.Drawing.Color.Transparent;
            this.APIcon.Cursor = System.Windows.Forms.Cursors.Hand;
            this.APIcon.Font = new System.Drawing.Font("Arial", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
            this.APIcon.Image = ((System.Drawing.Image)(resources.GetObject("APIcon.Image")));
            this.APIcon.Location = new System.Drawing.Point(18, 0);
            this.APIcon.Name = "APIcon";
            this.APIcon.Size = new System.Drawing.Size(68, 95);
            this.APIcon.SizeMode = System.Windows.Forms.PictureBoxSizeMode.StretchImage;
            this.APIcon.TabIndex = 1;
            this.APIcon.TabStop = false;
            this.APIcon.Click += new System.EventHandler(this.callAP);
            this.APIcon.MouseDown += new System.Windows.Forms.MouseEventHandler(this.mouseDownOnAPIcon);
            this.APIcon.MouseMove += new System.Windows.Forms.MouseEventHandler(this.mouseMoveOnAPIcon);
            this.APIcon.MouseUp += new System.Windows.Forms.MouseEventHandler(this.mouseUpOnAPIcon);
            // 
            // label
            // 
            this.label.Font = new System.Drawing.Font("Arial", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
            this.label.ForeColor = System.Drawing.Color.White;
            this.label.Location = new System.Drawing.Point(98, 39);
            this.label.Name = "label";
            this.label.Size = new System.Drawing.Size(268, 33);
            this.label.TabIndex = 2;
            this.label.Text = Alririo.Empowering.ePerformance.Widget.Resources.stringsResources.Introduction;
            // 
            // optBtn
            // 
            this.optBtn.BackColor = System.Drawing.Color.Transparent;
            this.optBtn.Font = new System.Drawing.Font("Arial", 12F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Pixel);
            this.optBtn.ForeColor = System.Drawing.Color.FromArgb(255, 255, 255);
            this.optBtn.Location = new System.Drawing.Point(97, 73);
            this.optBtn.Name = "optBtn";
            this.optBtn.Size = new System.Drawing.Size(172, 24);
            this.optBtn.TabIndex = 3;
            this.optBtn.Text = Alririo.Empowering.ePerformance.Widget.Resources.stringsResources.ExpressBtn;
            this.optBtn.Click += new System.EventHandler(this.expressOpt);
            // 
            // Widget
            // 
            this.AutoScale = false;
            this.ClientSize = new System.Drawing.Size(400, 117);
            this.Controls.Add(this.APIcon);
            this.Controls.Add(this.optBtn);
            this.Name = "ePerformanceWidget";
            this.TopMost = true;
            this.ResumeLayout(false);
        }

        /// <summary>
        /// Hiding returns the panel to its idle look: the introduction shows, the result labels
        /// hide with --- placeholders, and every recorded value goes back to zero, so the next run
        /// starts from a clean baseline. Showing only asks the base widget to repaint. Either way
        /// the base handler then raises VisibleChanged.
        /// </summary>
        protected override void OnVisibleChanged(EventArgs e)
        {
            if (!this.Visible)
            {
                // reset drawing control
                this.label.Visible = true;
                this.labelReleasedMem.Visible = this.labelReleasedDisk.Visible = this.releasedMemSize.Visible = this.releasedDiskSize.Visible = false;
                this.releasedMemSize.Text = this.releasedDiskSize.Text = "---";

                // reset record value
                this.previousAvailMemory = 0;
                this.freedMemory = 0;
                this.previousTmpInternetFiles = 0;
                this.previousTmpSystemFiles = 0;
                this.previousRecycleBin = 0;
                this.currentFreedDiskSpace = 0;
            }
            else
            {
                base.OnPaint();
            }
            base.OnVisibleChanged(e);
        }

        /// <summary>
        /// Runs the whole optimization on the calling thread, with the button disabled until it
        /// finishes so a second click cannot start an overlapping run.
        /// </summary>
        public void expressOpt(object sender, EventArgs e)
        {
            if ((null == this.memory) || (null == this.disk))
                return;
            this.optBtn.Enabled = false;

            // reset record value
            this.previousAvailMemory = this.memory.AvailPhysicalMemory;
            this.freedMemory = 0;
            // An area counts only if its flag is set in ExpressDiskSetting; e.g. a setting with
            // TmpInternetFiles and RecycleBin but not TmpSystemFiles records two sizes and leaves
            // previousTmpSystemFiles at 0.
            this.previousTmpInternetFiles = (this.disk.ExpressDiskSetting & ExpressDiskSetting.TmpInternetFiles) == ExpressDiskSetting.TmpInternetFiles ? this.disk.TmpInternetFilesSize : 0;
            this.previousTmpSystemFiles = (this.disk.ExpressDiskSetting & ExpressDiskSetting.TmpSystemFiles) == ExpressDiskSetting.TmpSystemFiles ? this.disk.TmpSystemFilesSize : 0;
            this.previousRecycleBin = (this.disk.ExpressDiskSetting & ExpressDiskSetting.RecycleBin) == ExpressDiskSetting.RecycleBin ? this.disk.RecycleBinSize : 0;
            this.currentFreedDiskSpace = 0;

            // reset drawing control
            this.label.Visible = false;
            this.labelReleasedMem.Visible = this.labelReleasedDisk.Visible = this.releasedMemSize.Visible = this.releasedDiskSize.Visible = true;
            this.releasedMemSize.Text = this.releasedDiskSize.Text = "---";

            // Repaints now so the result layout is drawn before the memory and disk calls run on
            // this same thread.
            base.OnPaint();

            this.memory.FreeMemory(false);

            // change text of release size
            base.OnPaint();

            this.disk.EmptyExpressDiskSetting(false);

            // Differences are clamped at zero, so a drop in available memory during the run
            // reports 0 rather than a negative size; e.g. 1,200 MB available before and 1,500 MB
            // after gives 300 MB, while 1,500 MB before and 1,400 MB after gives 0.
            this.freedMemory = this.memory.AvailPhysicalMemory - this.previousAvailMemory > 0 ? this.memory.AvailPhysicalMemory - this.previousAvailMemory : 0;
            // An unselected area has a baseline of 0, so its difference is zero or negative and
            // adds nothing to the total.
            this.currentFreedDiskSpace += (this.previousTmpInternetFiles - disk.TmpInternetFilesSize > 0) ? this.previousTmpInternetFiles - disk.TmpInternetFilesSize : 0;
            this.currentFreedDiskSpace += (this.previousTmpSystemFiles - disk.TmpSystemFilesSize > 0) ? this.previousTmpSystemFiles - disk.TmpSystemFilesSize : 0;
            this.currentFreedDiskSpace += (this.previousRecycleBin - disk.RecycleBinSize > 0) ? this.previousRecycleBin - disk.RecycleBinSize : 0;
            this.releasedMemSize.Text = Alririo.Empowering.Shared.Common.GetSizeString(this.freedMemory, null, 2);
            this.releasedDiskSize.Text = Alririo.Empowering.Shared.Common.GetSizeString(this.currentFreedDiskSpace, null, 2);
            this.optBtn.Enabled = true;

            base.OnPaint();
        }
        public Control ControlObject { get { return this; } }
        #region IExpress Members
        /// <summary>
        /// Handlers are added to and removed from switchHandler under a lock on the form instance,
        /// so concurrent subscriptions do not lose each other.
        /// </summary>
        public event AdvancedSwitchDelegate.SwitchHandler OnSwitch
        {
            add
            {
                lock (this)
                {
                    switchHandler += value;
                }
            }
            remove
            {
                lock (this)
                {
                    switchHandler -= value;
                }
            }
        }
        #endregion

        #region IMemoryView Members
        /// <summary>
        /// The presenter's memory callbacks are accepted but ignored; expressOpt reads
        /// AvailPhysicalMemory from the presenter itself.
        /// </summary>
        public void SetAvailMemory(long availMem)
        {
        }
        public void SetAvailMemoryPercentage(int availMemPercentage)
        {
        }
        public void SetUsedMemory(long usedMem)
        {
        }
        public void SetUsedMemoryPercentage(int usedMemPercentage)
        {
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
        /// <summary>
        /// Assigning a non-null presenter registers this panel with it through AttachView; Dispose
        /// later detaches from whichever presenter is held at that time.
        /// </summary>
        public MemoryPresenter Memory
        {
            get
            {
                return memory;
            }
            set
            {
                memory = value;
                if (null != memory)
                {
                    memory.AttachView(this);
                }
            }
        }
        #endregion

        #region IDiskView Members
        /// <summary>
        /// The disk callbacks are ignored as well; expressOpt reads each area's size from the
        /// presenter before and after emptying.
        /// </summary>
        public void SetTmpInternetFilesSize(long tmpInternetFilesSize)
        {
        }
        public void SetTmpSystemFilesSize(long tmpSystemFilesSize)
        {
        }
        public void SetInternetCookiesNumber(long internetCookiesNumber)
        {
        }
        public void SetRecycleBinSize(long recycleBinSize)
        {
        }
        public void SetRecentlyAccessedURLsNumber(long recentlyAccessedURLsNumber)
        {
        }
        public void SetSavedInternetPwdsNumber(long savedInternetPwdsNumber)
        {
        }
        public DiskPresenter Disk
        {
            get { return disk; }
            set
            {
                disk = value;
                if (null != disk)
                {
                    disk.AttachView(this);
                }
            }
        }
        #endregion



        /// <summary>
        /// Runs the panel as its own application on a single-threaded apartment thread; started
        /// this way no presenters are set, so the button does nothing.
        /// </summary>
        [STAThread]
        static void Main()
        {
            System.Windows.Forms.Application.Run(new ePerformanceWidget());
        }

        /// <summary>
        /// After a drag noMove is still false here, so the click only clears drag state instead of
        /// launching. Otherwise it looks up the main window by its title and posts WM_ETFLAUNCH
        /// with wParam 5000 without waiting; if no such window exists nothing is sent.
        /// </summary>
        public void callAP(object sender, EventArgs e)
        {
            dragMutex.WaitOne();
            if (!noMove)
            {
                dragMutex.ReleaseMutex();
                cleanUpDrag();
                return;
            }
            dragMutex.ReleaseMutex();
            IntPtr hwnd = FindWindow(null, "Alririo Empowering Technology");
            if (hwnd != IntPtr.Zero)
            {
                PostMessage(hwnd, WM_ETFLAUNCH, 5000, 0);
            }
            cleanUpDrag();
        }

        public void mouseDownOnAPIcon(object sender, MouseEventArgs e)
        {
            this.dragMutex.WaitOne();
            this.doDrag = true;
            // Stores the pointer in screen coordinates; only differences between these points are
            // used, so the fixed offset between icon and form coordinates cancels out and the
            // panel's own movement does not skew them.
            this.previousLocation = this.PointToScreen(new Point(e.X, e.Y));
            this.dragMutex.ReleaseMutex();
        }

        public void mouseMoveOnAPIcon(object sender, MouseEventArgs e)
        {
            this.dragMutex.WaitOne();
            if (this.doDrag == true)
            {
                Point current = this.PointToScreen(new Point(e.X, e.Y));
                if ((current.X == this.previousLocation.X) && (current.Y == this.previousLocation.Y))
                {
                    this.dragMutex.ReleaseMutex();
                    return;
                }

                // Moves the panel by the pointer's screen delta; e.g. previous (500, 300) and
                // current (510, 295) shift the panel 10 pixels right and 5 up.
                this.Location = new Point(this.Location.X + current.X - this.previousLocation.X, this.Location.Y + current.Y - this.previousLocation.Y);
                this.previousLocation = current;
                // Any real movement marks the gesture as a drag and shows the default cursor until
                // cleanUpDrag restores the hand.
                this.noMove = false;
                this.APIcon.Cursor = Cursors.Default;
            }
            this.dragMutex.ReleaseMutex();
        }

        /// <summary>
        /// Returns drag state to idle; both mouse-up and callAP call it, and running it twice
        /// leaves the same result.
        /// </summary>
        private void cleanUpDrag()
        {
            this.dragMutex.WaitOne();
            this.doDrag = false;
            this.noMove = true;
            this.previousLocation = Point.Empty;
            this.APIcon.Cursor = Cursors.Hand;
            this.dragMutex.ReleaseMutex();
        }

        public void mouseUpOnAPIcon(object sender, MouseEventArgs e)
        {
            this.cleanUpDrag();
        }
    }
}
