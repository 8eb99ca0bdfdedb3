/*
 * Declares the observer contract: a subject attaches and detaches observers and notifies each one
 * through Update with an integer type code.
 */
using System;

namespace Alririo.Empowering.Shared.Patterns
{
	/// <summary>
	/// Summary description for Observer.
	/// </summary>
    public interface IObserver
    {
        void Update(int type);
    }

    public interface ISubject
    {
        void Attach(IObserver observer);
        void Detach(IObserver observer);
        void Notify(int type);
    }
}
