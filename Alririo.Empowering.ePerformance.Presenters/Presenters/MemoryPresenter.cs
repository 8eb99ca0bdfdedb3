/*
 * Exposes memory figures read live from a MemoryModel and pushes them to attached IMemoryView
 * objects. Nothing is cached here, and every view call runs synchronously on the calling thread.
 * AttachView fills the new view at once, and Update with MemoryUsageChange refills every view
 * through loadView. The auto options and memory freeing pass straight through to the model.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Alririo.Empowering.Shared.Patterns;
using Alririo.Empowering.ePerformance.Models;
using Alririo.Empowering.ePerformance.PresenterInterfaces;

namespace Alririo.Empowering.ePerformance.Presenters
{
	public class MemoryPresenter : IObserver
	{
        public long TotalPhysicalMemory
        {
            get { return (long)memory.TotalPhysicalMemory; }
        }

        public long AvailPhysicalMemory
        {
            get { return (long)memory.AvailPhysicalMemory; }
        }

        public long UsedPhysicalMemory
        {
            get { return TotalPhysicalMemory - AvailPhysicalMemory; }
        }

        public int AvailPhysicalMemoryPercentage
        {
            // Multiplying before dividing keeps small ratios from truncating to 0, but the result
            // still truncates: 3000 of 8192 gives 300000 / 8192 = 36, and the used 5192 gives 63,
            // so the two percentages can add up to 99.
            get { return (int)(AvailPhysicalMemory * 100 / TotalPhysicalMemory); }
        }

        public int UsedPhysicalMemoryPercentage
        {
            get { return (int)(UsedPhysicalMemory * 100 / TotalPhysicalMemory); }
        }
        
        /// <summary>
        /// Setting writes to the model only; views see the new state the next time loadView runs.
        /// </summary>
        public bool AutoMemOptEnabled
        {
            get { return memory.AutoMemOptEnabled; }
            set { memory.AutoMemOptEnabled = value; }
        }

        public bool AutoInformEnabled
        {
            get { return memory.AutoInformEnabled; }
            set { memory.AutoInformEnabled = value; }
        }

        private MemoryModel memory = null;
        private ArrayList views = new ArrayList();

        public MemoryPresenter()
        {
            memory = new MemoryModel();
            memory.Attach(this);
        }

        /// <summary>
        /// Sends all seven values to every attached view; each getter reads the model again, so the
        /// numbers reflect the moment of each call.
        /// </summary>
        private void loadView()
        {
            foreach (IMemoryView view in views)
            {
                view.SetAvailMemory(AvailPhysicalMemory);
                view.SetAvailMemoryPercentage(AvailPhysicalMemoryPercentage);
                view.SetUsedMemory(UsedPhysicalMemory);
                view.SetUsedMemoryPercentage(UsedPhysicalMemoryPercentage);
                view.SetTotalMemory(TotalPhysicalMemory);
                view.SetAutoMemOptState(AutoMemOptEnabled);
                view.SetAutoInformState(AutoInformEnabled);
            }
        }

        /// <summary>
        /// Fills only the new view, in the same order as loadView; views that are already attached
        /// get no calls.
        /// </summary>
        public void AttachView(IMemoryView v)
        {
            if (v != null)
            {
                views.Add(v);
                v.SetAvailMemory(AvailPhysicalMemory);
                v.SetAvailMemoryPercentage(AvailPhysicalMemoryPercentage);
                v.SetUsedMemory(UsedPhysicalMemory);
                v.SetUsedMemoryPercentage(UsedPhysicalMemoryPercentage);
                v.SetTotalMemory(TotalPhysicalMemory);
                v.SetAutoMemOptState(AutoMemOptEnabled);
                v.SetAutoInformState(AutoInformEnabled);
            }
        }

        public void DetachView(IMemoryView v)
        {
            if (v != null)
                views.Remove(v);
        }

        /// <summary>
        /// Only MemoryUsageChange makes the views reload; every other type is ignored.
        /// </summary>
        public void Update(int type)
        {
            switch (type)
            {
                case (int)MemoryOptionUpdate.MemoryUsageChange: loadView(); break;
                default: break;
            }
        }

        public void FreeMemory(bool thread)
        {
            memory.FreePhysicalMemory(thread);
        }

        public bool MemoryUpgradeSuggestion()
        {
            return memory.MemoryUpgradeSuggestion;
        }
	}
}
