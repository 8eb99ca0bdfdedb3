/*
 * Five check boxes mirror the SpeedPresenter's switches: presenter states arrive through the
 * ISpeedView setters and showState, and user changes are written to the matching presenter
 * property through write.
 */
using System;
using System.Windows.Forms;
using Alririo.Empowering.ePerformance.PresenterInterfaces;
using Alririo.Empowering.ePerformance.Presenters;

namespace Alririo.Empowering.ePerformance.Plugin.Views
{
    /// <summary>
    /// The Speed page: five switches. A state that the presenter shows is not written back.
    /// </summary>
    public class SpeedView : PageView, ISpeedView
    {
        private SpeedPresenter speed = null;
        private CheckBox turboStartup, turboShutdown, performanceEnhance, diskDefrag, networkBooster;

        public SpeedView()
        {
            // Each handler reads its field, which is assigned when addSwitch returns, before any
            // CheckedChanged can fire; rows 0 to 4 stack the boxes 30 pixels apart from y 16.
            turboStartup = addSwitch("turboStartup", "Turbo startup", 0, delegate { write(delegate { speed.TurboStartup = turboStartup.Checked; }); });
            turboShutdown = addSwitch("turboShutdown", "Turbo shutdown", 1, delegate { write(delegate { speed.TurboShutdown = turboShutdown.Checked; }); });
            performanceEnhance = addSwitch("performanceEnhance", "Performance enhance", 2, delegate { write(delegate { speed.PerfEnhance = performanceEnhance.Checked; }); });
            diskDefrag = addSwitch("diskDefrag", "Defragment at boot", 3, delegate { write(delegate { speed.DiskDefrag = diskDefrag.Checked; }); });
            networkBooster = addSwitch("networkBooster", "Network booster", 4, delegate { write(delegate { speed.NetworkBooster = networkBooster.Checked; }); });
        }

        private void write(MethodInvoker change)
        {
            // Drops the change while showState is setting Checked or while no presenter is
            // assigned, so a shown state is not echoed back.
            if (!showingState && speed != null)
                change();
        }

        #region ISpeedView Members
        /// <summary>
        /// showState runs on the UI thread and raises showingState around the change.
        /// </summary>
        public void SetTurboStartupState(bool turboStartupEnabled) { showState(turboStartup, turboStartupEnabled); }
        public void SetTurboShutdownState(bool turboShutdownEnabled) { showState(turboShutdown, turboShutdownEnabled); }
        public void SetPerformanceEnhanceState(bool performanceEnhanceEnabled) { showState(performanceEnhance, performanceEnhanceEnabled); }
        public void SetDiskDefragState(bool diskDefragEnabled) { showState(diskDefrag, diskDefragEnabled); }
        public void SetNetworkBoosterState(bool networkBoosterEnabled) { showState(networkBooster, networkBoosterEnabled); }
        public SpeedPresenter Speed
        {
            get { return speed; }
            set
            {
                speed = value;
                // Assigning null only clears the field, and write then ignores every click.
                if (null != speed)
                    speed.AttachView((ISpeedView)this);
            }
        }
        #endregion
    }
}
