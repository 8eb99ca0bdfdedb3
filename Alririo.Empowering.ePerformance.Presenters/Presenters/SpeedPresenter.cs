/*
 * Keeps a cached copy of five speed options from a SpeedModel and shows them in attached
 * ISpeedView objects. Setters write to the model, while the getters and views use the cache.
 * Update(int) brings the cache in line with the model one option at a time and pushes to views
 * only when the value has changed. All view calls happen synchronously on the calling thread.
 */
using System;
using Alririo.Empowering.Shared.Patterns;
using Alririo.Empowering.ePerformance.Models;
using Alririo.Empowering.ePerformance.PresenterInterfaces;
using System.Collections;

namespace Alririo.Empowering.ePerformance.Presenters
{
	public class SpeedPresenter: IObserver
	{
        /// <summary>
        /// The getter returns the cached flag, so after a set it keeps its old value until
        /// Update(SpeedOptionUpdate.TurboStartup) copies the model's value in; the other four
        /// properties work the same way.
        /// </summary>
        public bool TurboStartup
        {
            get { return turboStartup; }
            set { speed.TurboStartupEnabled = value; }
        }

        public bool TurboShutdown
        {
            get { return turboShutdown; }
            set { speed.TurboShutdownEnabled = value; }
        }

        public bool PerfEnhance
        {
            get { return perfEnhance; }
            set { speed.PerformanceEnhanceEnabled = value; }
        }

        public bool DiskDefrag
        {
            get { return diskDefrag; }
            set { speed.DiskDefragEnabled = value; }
        }

        public bool NetworkBooster
        {
            get { return networkBooster; }
            set { speed.NetworkBoosterEnabled = value; }
        }

        private SpeedModel speed = null;
        private ArrayList views = new ArrayList();

        /// <summary>
        /// A snapshot of the model's five flags, taken in the constructor and refreshed only in
        /// Update; these are the values AttachView sends to a new view.
        /// </summary>
        bool turboStartup = false;
        bool turboShutdown = false;
        bool perfEnhance = false;
        bool diskDefrag = false;
        bool networkBooster = false;

        public SpeedPresenter()
		{
            speed = new SpeedModel();
            speed.Attach(this);

            turboStartup = speed.TurboStartupEnabled;
            turboShutdown = speed.TurboShutdownEnabled;
            perfEnhance = speed.PerformanceEnhanceEnabled;
            diskDefrag = speed.DiskDefragEnabled;
            networkBooster = speed.NetworkBoosterEnabled;
		}

        /// <summary>
        /// A new view gets the cached flags rather than fresh model reads, so it matches what the
        /// existing views were last sent.
        /// </summary>
        public void AttachView(ISpeedView v)
        {
            if (v != null)
            {
                views.Add(v);
                v.SetTurboStartupState(turboStartup);
                v.SetTurboShutdownState(turboShutdown);
                v.SetPerformanceEnhanceState(perfEnhance);
                v.SetDiskDefragState(diskDefrag);
                v.SetNetworkBoosterState(networkBooster);
            }
        }

        public void DetachView(ISpeedView v)
        {
            if (v != null)
                views.Remove(v);
        }

        /// <summary>
        /// Each case compares the cache with the model first. With the cache false and the model
        /// true, the cache becomes true and every view gets true; a second call with the same value
        /// changes nothing and sends nothing. Unknown codes are ignored.
        /// </summary>
        public void Update(int type)
        {
            switch (type)
            {
                case (int)SpeedOptionUpdate.TurboStartup:
                    if (turboStartup != speed.TurboStartupEnabled)
                    {
                        turboStartup = speed.TurboStartupEnabled;
                        // The loop walks the live list, so a view must not attach or detach a view
                        // from inside its setter while this loop runs.
                        foreach (ISpeedView view in views)
                        {
                            view.SetTurboStartupState(speed.TurboStartupEnabled);
                        }
                    }
                    break;
                case (int)SpeedOptionUpdate.TurboShutdown:
                    if (turboShutdown != speed.TurboShutdownEnabled)
                    {
                        turboShutdown = speed.TurboShutdownEnabled;
                        foreach (ISpeedView view in views)
                        {
                            view.SetTurboShutdownState(speed.TurboShutdownEnabled);
                        }
                    }
                    break;
                case (int)SpeedOptionUpdate.PerfEnhance:
                    if (perfEnhance != speed.PerformanceEnhanceEnabled)
                    {
                        perfEnhance = speed.PerformanceEnhanceEnabled;
                        foreach (ISpeedView view in views)
                        {
                            view.SetPerformanceEnhanceState(speed.PerformanceEnhanceEnabled);
                        }
                    }
                    break;
                case (int)SpeedOptionUpdate.DiskDefrag:
                    if (diskDefrag != speed.DiskDefragEnabled)
                    {
                        diskDefrag = speed.DiskDefragEnabled;
                        foreach (ISpeedView view in views)
                        {
                            view.SetDiskDefragState(speed.DiskDefragEnabled);
                        }
                    }
                    break;
                case (int)SpeedOptionUpdate.NetworkBooster:
                    if (networkBooster != speed.NetworkBoosterEnabled)
                    {
                        networkBooster = speed.NetworkBoosterEnabled;
                        foreach (ISpeedView view in views)
                        {
                            view.SetNetworkBoosterState(speed.NetworkBoosterEnabled);
                        }
                    }
                    break;
                default:
                    break;
            }
        }
	}
}
