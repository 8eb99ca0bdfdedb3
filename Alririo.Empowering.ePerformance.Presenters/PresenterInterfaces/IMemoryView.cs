/*
 * Receives memory byte counts, whole-number percentages and the two auto-option states from
 * MemoryPresenter. Memory holds the presenter the view is bound to; the express view is given the
 * memory page's presenter.
 */
using System;
using System.Windows.Forms;
using Alririo.Empowering.ePerformance.Presenters;

namespace Alririo.Empowering.ePerformance.PresenterInterfaces
{
    public interface IMemoryView
    {
        void SetAvailMemory(long availMem);
        void SetAvailMemoryPercentage(int availMemPercentage);
        void SetUsedMemory(long usedMem);
        void SetUsedMemoryPercentage(int usedMemPercentage);
        void SetTotalMemory(long totalMem);
        void SetAutoMemOptState(bool state);
        void SetAutoInformState(bool state);

        MemoryPresenter Memory { get; set; }
        Control ControlObject { get; }
    }
}
