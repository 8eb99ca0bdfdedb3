/*
 * Receives the five speed option flags from SpeedPresenter, on attach and whenever a flag changes.
 * Speed holds the presenter the view is bound to.
 */
using System.Windows.Forms;
using Alririo.Empowering.ePerformance.Presenters;

namespace Alririo.Empowering.ePerformance.PresenterInterfaces
{
    public interface ISpeedView
    {
        void SetTurboStartupState(bool turboStartupEnabled);
        void SetTurboShutdownState(bool turboShutdownEnabled);
        void SetPerformanceEnhanceState(bool performanceEnhanceEnabled);
        void SetDiskDefragState(bool diskDefragEnabled);
        void SetNetworkBoosterState(bool networkBoosterEnabled);

        SpeedPresenter Speed { get; set; }
        Control ControlObject { get; }
    }
}
