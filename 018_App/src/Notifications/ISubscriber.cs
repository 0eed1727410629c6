/*
 * Subscriber with a reset, a disposable subscription, and attachment to a parent subscriber.
 */
using System;

namespace Notifications
{
    public interface ISubscriber
    {
        void Reset();
        IDisposable Subscribe();
        void Attach(ISubscriber pParentManager);
    }
}
