/*
 * Holds only the nested SwitchHandler delegate, the type of IExpressView's OnSwitch event.
 */
using System.Windows.Forms;
using Alririo.Empowering.ePerformance.Presenters;

namespace Alririo.Empowering.ePerformance.PresenterInterfaces
{
    public class AdvancedSwitchDelegate
    {
        public delegate void SwitchHandler(object sender);
    }
}
