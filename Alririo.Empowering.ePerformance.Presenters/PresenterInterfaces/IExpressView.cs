/*
 * Joins the memory and disk view contracts; redeclaring ControlObject removes the ambiguity of the
 * two inherited ones.
 */
using System.Windows.Forms;
using Alririo.Empowering.ePerformance.Models;
using Alririo.Empowering.ePerformance.Presenters;

namespace Alririo.Empowering.ePerformance.PresenterInterfaces
{
    public interface IExpressView : IMemoryView, IDiskView
    {
        event AdvancedSwitchDelegate.SwitchHandler OnSwitch;

        Control ControlObject { get;}
    }
}
