/*
 * Builds the app page's four page switches and hands page changes to an ePerformancePresenter,
 * which calls back through IMainView to create, load and remove the page views. Each switch is a
 * button-style RadioButton whose Tag is its EPerformancePage; a click goes through enter, which
 * updates all switch states and then asks the presenter for the page. The three presenters passed
 * in are given to the Memory, Disk and Speed views as they are created, while the Express view
 * only gets its OnSwitch handler, which leads to the Memory page.
 */
using System;
using System.Collections;
using System.Drawing;
using System.Windows.Forms;
using Alririo.Empowering.ePerformance.PresenterInterfaces;
using Alririo.Empowering.ePerformance.Presenters;
using Alririo.Empowering.ePerformance.Plugin.Resources;

namespace Alririo.Empowering.ePerformance.Plugin.Views
{
    /// <summary>
    /// The app page: four pages, Express, Memory, Disk and Speed, switched by PageSwitches, which
    /// the host shows as the app's function buttons.
    /// </summary>
    public class MainView : UserControl, IMainView
    {
        /// <summary>
        /// Index i becomes (EPerformancePage)i in the constructor, so this order must match the
        /// enum's values.
        /// </summary>
        private static readonly string[] pageNames = { "Express", "Memory", "Disk", "Speed" };
        private MemoryPresenter memory;
        private DiskPresenter disk;
        private SpeedPresenter speed;
        private ArrayList pageSwitches = new ArrayList();
        private ePerformancePresenter presenter;

        public MainView(MemoryPresenter memory, DiskPresenter disk, SpeedPresenter speed)
        {
            this.memory = memory;
            this.disk = disk;
            this.speed = speed;
            this.Size = new Size(440, 260);
            for (int i = 0; i < pageNames.Length; i++)
            {
                RadioButton pageSwitch = new RadioButton();
                pageSwitch.Name = pageNames[i];
                pageSwitch.Text = pageNames[i];
                pageSwitch.Appearance = Appearance.Button;
                // With AutoCheck off a click does not change Checked by itself; enter sets every
                // switch, so only the one whose Tag equals the page ends up checked.
                pageSwitch.AutoCheck = false;
                pageSwitch.Size = new Size(80, 28);
                pageSwitch.Tag = (EPerformancePage)i;
                pageSwitch.Click += new EventHandler(pageSwitch_Click);
                pageSwitches.Add(pageSwitch);
            }
            ((RadioButton)pageSwitches[0]).Checked = true;
            // Created last, once all four switches exist and the first one is checked.
            presenter = new ePerformancePresenter(this);
        }

        #region IMainView Members
        public ArrayList PageSwitches
        {
            get { return pageSwitches; }
        }

        public Image AppIcon
        {
            get { return ePerformancePluginResources.AppIcon; }
        }

        public Image AppTextImage
        {
            get { return ePerformancePluginResources.AppHoverTextImage; }
        }

        public void LoadControl(Control control)
        {
            // Fill makes the loaded page take the whole 440 by 260 area.
            control.Dock = DockStyle.Fill;
            this.Controls.Add(control);
        }

        public void RemoveControl(Control control)
        {
            // Controls.Remove takes the page off this control without disposing it.
            this.Controls.Remove(control);
        }

        public IExpressView CreateExpressView()
        {
            ExpressView view = new ExpressView();
            // No presenters are set here, and ExpressView's optimise button returns at once while
            // its Memory or Disk is null.
            view.OnSwitch += new AdvancedSwitchDelegate.SwitchHandler(expressView_OnSwitch);
            return view;
        }

        public IMemoryView CreateMemoryView()
        {
            MemoryView view = new MemoryView();
            view.Memory = memory;
            return view;
        }

        public IDiskView CreateDiskView()
        {
            DiskView view = new DiskView();
            view.Disk = disk;
            return view;
        }

        public ISpeedView CreateSpeedView()
        {
            SpeedView view = new SpeedView();
            view.Speed = speed;
            return view;
        }
        #endregion

        /// <summary>Goes back to the Express page.</summary>
        public void ImageRadioReset()
        {
            enter(EPerformancePage.EXPRESS);
        }

        private void enter(EPerformancePage page)
        {
            foreach (RadioButton pageSwitch in pageSwitches)
                pageSwitch.Checked = (EPerformancePage)pageSwitch.Tag == page;
            // Switch states change before the presenter is asked, so the checked button already
            // matches when the page is swapped.
            presenter.EnterPage(page);
        }

        private void pageSwitch_Click(object sender, EventArgs e)
        {
            enter((EPerformancePage)((Control)sender).Tag);
        }

        /// <summary>The Express page asks for an advanced page: the Memory page.</summary>
        private void expressView_OnSwitch(object sender)
        {
            enter(EPerformancePage.MEMORY);
        }
    }
}
