/*
 * Switches a main window between four pages: the express, memory, disk and speed views, each a
 * control created on first use. Views are built lazily by their properties and hidden on creation,
 * except the express view. Each is handed to IMainView.LoadControl at most once, tracked by the
 * Loaded flags. The constructor loads the express page, and building the express view also builds
 * the memory and disk views so it can share their presenters. EnterPage shows the target page,
 * then hides the current page and records the new one.
 */
using System;
using System.Collections;
using System.Drawing;
using System.Windows.Forms;
using Alririo.Empowering.ePerformance.Models;
using Alririo.Empowering.ePerformance.PresenterInterfaces;

namespace Alririo.Empowering.ePerformance.Presenters
{
	/// <summary>
	/// The host window: it supplies the factories for the four views and the LoadControl call that
	/// places a view's control in it.
	/// </summary>
	public interface IMainView
	{
        ArrayList PageSwitches { get;}
		Image AppIcon { get; }
		Image AppTextImage { get; }
		void LoadControl(Control control);
		void RemoveControl(Control control);
		IExpressView CreateExpressView();
		IMemoryView CreateMemoryView();
		IDiskView CreateDiskView();
		ISpeedView CreateSpeedView();
	}

    public enum EPerformancePage { EXPRESS, MEMORY, DISK, SPEED };
    public interface IEPerformancePresenter
    {
        void EnterPage(EPerformancePage page);
    }

    public class ePerformancePresenter :IEPerformancePresenter
    {
        private IMainView mainView = null;
        private IExpressView expressView = null;
        private IMemoryView memoryView = null;
        private IDiskView diskView = null;
        private ISpeedView speedView = null;

        
        private bool expressViewLoaded = false;
        private bool memoryViewLoaded = false;
        private bool diskViewLoaded = false;
        private bool speedViewLoaded = false;

        

        /// <summary>
        /// The page currently shown. It starts as EXPRESS to match the page the constructor loads,
        /// so calling EnterPage(EXPRESS) right after construction does nothing.
        /// </summary>
        private EPerformancePage pageState = EPerformancePage.EXPRESS;

        public ePerformancePresenter(IMainView v)
        {
            mainView = v;
            
            
            loadControl(pageState);
        }

        public IMainView MainView
        {
            get { return mainView; }
            set { mainView = value; }
        }

        /// <summary>
        /// Creating the express view reads MemoryView and DiskView, which creates those two views
        /// hidden if needed but does not load them into the main window. The express view then uses
        /// the same MemoryPresenter and DiskPresenter objects, so both pages show one set of
        /// figures.
        /// </summary>
        public IExpressView ExpressView
        {
            get
            {
                if (expressView == null)
                {
                    expressView = mainView.CreateExpressView();
                    expressView.Memory = MemoryView.Memory;
                    expressView.Disk = DiskView.Disk;
                }
                return expressView;
            }
            set { expressView = value; }
        }

        public IMemoryView MemoryView
        {
            get
            {
                if (memoryView == null)
                {
                    memoryView = mainView.CreateMemoryView();
                    // Starts hidden; only EnterPage makes it visible, after loadControl has placed
                    // it.
                    memoryView.ControlObject.Visible = false;
                }
                return memoryView;
            }
            set { memoryView = value; }
        }

        public IDiskView DiskView
        {
            get
            {
                if (diskView == null)
                {
                    diskView = mainView.CreateDiskView();
                    diskView.ControlObject.Visible = false;
                }
                return diskView;
            }
            set { diskView = value; }
        }

        public ISpeedView SpeedView
        {
            get
            {
                if (speedView == null)
                {
                    speedView = mainView.CreateSpeedView();
                    speedView.ControlObject.Visible = false;
                }
                return speedView;
            }
            set { speedView = value; }
        }

        /// <summary>
        /// Hides the page's control through its property, which creates the view if it does not
        /// exist yet.
        /// </summary>
        private void leavePage(EPerformancePage page)
        {
            switch (page)
            {
                case EPerformancePage.EXPRESS:
                    ExpressView.ControlObject.Hide();
                    break;
                case EPerformancePage.MEMORY:
                    MemoryView.ControlObject.Hide();
                    break;
                case EPerformancePage.DISK:
                    DiskView.ControlObject.Hide();
                    break;
                case EPerformancePage.SPEED:
                    SpeedView.ControlObject.Hide();
                    break;
                default: break;
            }
        }

        /// <summary>
        /// Asking for the same page does nothing. Otherwise the target is loaded if needed and
        /// shown before the old page is hidden, so no moment passes with no page visible. pageState
        /// is updated last because leavePage needs the old value. An undefined page value shows the
        /// express view but is still stored as pageState.
        /// </summary>
        public void EnterPage(EPerformancePage page)
        {
            if (pageState != page)
            {
                loadControl(page); //loadControl能自動判斷目前的頁面是否已loaded

                switch (page)
                {
                    case EPerformancePage.EXPRESS:
                        ExpressView.ControlObject.Visible = true;
                        break;
                    case EPerformancePage.MEMORY:
                        MemoryView.ControlObject.Visible = true;
                        break;
                    case EPerformancePage.DISK:
                        DiskView.ControlObject.Visible = true;
                        break;
                    case EPerformancePage.SPEED:
                        SpeedView.ControlObject.Visible = true;
                        break;
                    default:
                        ExpressView.ControlObject.Visible = true;
                        break;
                }

                leavePage(pageState); //切換離開上個頁面
                pageState = page; 
            }
        }

        /// <summary>
        /// The Loaded flag is set only after LoadControl returns, so each control is handed to the
        /// main window at most once; if LoadControl throws, the next call tries again.
        /// </summary>
        public void loadControl(EPerformancePage page)
        {
            switch (page)
            {
                case EPerformancePage.EXPRESS:
                    if (expressViewLoaded == false)
                    {
                        mainView.LoadControl(ExpressView.ControlObject);
                        expressViewLoaded = true;
                    }
                    break;
                case EPerformancePage.MEMORY:
                    if (memoryViewLoaded == false)
                    {
                        mainView.LoadControl(MemoryView.ControlObject);
                        memoryViewLoaded = true;
                    }
                    break;
                case EPerformancePage.DISK:
                    if (diskViewLoaded == false)
                    {
                        mainView.LoadControl(DiskView.ControlObject);
                        diskViewLoaded = true;
                    }
                    break;
                case EPerformancePage.SPEED:
                    if (speedViewLoaded == false)
                    {
                        mainView.LoadControl(SpeedView.ControlObject);
                        speedViewLoaded = true;
                    }
                    break;
                default:
                    break;
            }
        }
    }
}
