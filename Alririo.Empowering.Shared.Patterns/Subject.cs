/*
 * Base subject that keeps attached observers in a list and calls Update with the same type code on
 * each one when Notify runs.
 */
using System;
using System.Collections;

namespace Alririo.Empowering.Shared.Patterns
{
	/// <summary>
	/// Summary description for Subject.
	/// </summary>
	public abstract class Subject : ISubject 
    {
        ArrayList observers = new ArrayList();

        #region Constructor
        /// <summary>
        /// Constructor.
        /// </summary>
        public Subject()
        {
        }
        #endregion // Constructor

        #region Methods
        public void Attach(IObserver observer) 
        {
            observers.Add(observer);
        }

        public void Detach(IObserver observer) 
        {
            // Removes only the first matching entry and does nothing if the observer was never
            // attached.
            observers.Remove(observer);
        }

        public void Notify(int type) 
        {
            // Calling Attach or Detach from inside an Update call changes the list during
            // enumeration, and ArrayList's enumerator then throws.
            foreach (IObserver o in observers) 
            {
                o.Update(type);
            }
        }
        #endregion // Methods
	}
}
