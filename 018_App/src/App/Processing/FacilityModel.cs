/*
 * Adds and removes subscribers for the model's many events through two shared lock-free helpers,
 * raises several of those events, and passes one element's movement on to its children before
 * announcing it. Every Add/Remove pair hands a ref to one delegate field to AttachHandler or
 * DetachHandler, so subscriptions from different threads can interleave without a lock. Each Raise
 * method invokes its delegate only when it is non-null. ApplyMovement updates every child first,
 * then calls e on the element, raises the travelled event and finally calls e on any
 * LinkedBehavior attachments.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Licensing;
using Notifications;
using Outflow;
using ParameterGrid;
using Properties;
using Q;
using Dorvetec.Packaging;
using GalteZa;
using u;

namespace App.Processing
{
    public partial class FacilityModel : ElementDefinitionBase, IModel, IElementObjects, INamedDorvetecCollection<IElementObject>, IDorvetecCollection<IElementObject>, IEnumerable<IElementObject>, System.Collections.IEnumerable, IMutableDorvetecCollection<IElementObject>, IFacility, IIntelligentObjects, INamedDorvetecCollection<IIntelligentObject>, IDorvetecCollection<IIntelligentObject>, IEnumerable<IIntelligentObject>, IExperiments, INamedDorvetecCollection<IExperiment>, IDorvetecCollection<IExperiment>, IEnumerable<IExperiment>, INamedMutableDorvetecCollection<IExperiment>, IMutableDorvetecCollection<IExperiment>, IRunSetup, GalteZa.Extensions.IGenericQuery
    {
        /// <summary>
        /// Builds a combined delegate from a snapshot of the field and stores it with
        /// CompareExchange only if the field still holds that snapshot; if another thread replaced
        /// it meanwhile, the loop retries with the value CompareExchange returned. Combining onto a
        /// null field yields just the new handler, and because delegates are immutable, a raise
        /// already holding an older snapshot is unaffected.
        /// </summary>
        private static void AttachHandler<TArgs>(ref EventHandler<TArgs> field, EventHandler<TArgs> handler)
        {
            EventHandler<TArgs> current = field;
            EventHandler<TArgs> previous;
            do
            {
                previous = current;
                var combined = (EventHandler<TArgs>)Delegate.Combine(previous, handler);
                current = Interlocked.CompareExchange(ref field, combined, previous);
            }
            while (current != previous);
        }

        /// <summary>
        /// Uses the same retry loop as AttachHandler but with Delegate.Remove, which drops the last
        /// matching occurrence; removing a handler that was never added leaves the field as it was,
        /// and removing the only one sets the field to null.
        /// </summary>
        private static void DetachHandler<TArgs>(ref EventHandler<TArgs> field, EventHandler<TArgs> handler)
        {
            EventHandler<TArgs> current = field;
            EventHandler<TArgs> previous;
            do
            {
                previous = current;
                var remaining = (EventHandler<TArgs>)Delegate.Remove(previous, handler);
                current = Interlocked.CompareExchange(ref field, remaining, previous);
            }
            while (current != previous);
        }

        public void RemoveLoaded(EventHandler<LoadedArgs> handler) => DetachHandler(ref loaded, handler);

        public void AddStarted(EventHandler<ElementEventArgs> handler) => AttachHandler(ref started, handler);

        public void RemoveStarted(EventHandler<ElementEventArgs> handler) => DetachHandler(ref started, handler);

        public void AddStopped(EventHandler<ElementEventArgs> handler) => AttachHandler(ref stopped, handler);

        public void RemoveStopped(EventHandler<ElementEventArgs> handler) => DetachHandler(ref stopped, handler);

        public void AddPaused(EventHandler<PauseEventArgs> handler) => AttachHandler(ref paused, handler);

        public void RemovePaused(EventHandler<PauseEventArgs> handler) => DetachHandler(ref paused, handler);

        public void AddResumed(EventHandler<ElementEventArgs> handler) => AttachHandler(ref resumed, handler);

        public void RemoveResumed(EventHandler<ElementEventArgs> handler) => DetachHandler(ref resumed, handler);

        public void AddReset(EventHandler<ElementEventArgs> handler) => AttachHandler(ref reset, handler);

        public void RemoveReset(EventHandler<ElementEventArgs> handler) => DetachHandler(ref reset, handler);

        public void AddFaulted(EventHandler<ElementEventArgs> handler) => AttachHandler(ref faulted, handler);

        public void RemoveFaulted(EventHandler<ElementEventArgs> handler) => DetachHandler(ref faulted, handler);

        public void AddTicked(EventHandler<TickEventArgs> handler) => AttachHandler(ref ticked, handler);

        public void RemoveTicked(EventHandler<TickEventArgs> handler) => DetachHandler(ref ticked, handler);

        public void AddEntered(EventHandler<AreaEventArgs> handler) => AttachHandler(ref entered, handler);

        public void RemoveEntered(EventHandler<AreaEventArgs> handler) => DetachHandler(ref entered, handler);

        public void AddExited(EventHandler<AreaEventArgs> handler) => AttachHandler(ref exited, handler);

        public void RemoveExited(EventHandler<AreaEventArgs> handler) => DetachHandler(ref exited, handler);

        public void AddMoved(EventHandler<MoveEventArgs> handler) => AttachHandler(ref moved, handler);

        public void RemoveMoved(EventHandler<MoveEventArgs> handler) => DetachHandler(ref moved, handler);

        public void AddCreated(EventHandler<CreateEventArgs> handler) => AttachHandler(ref created, handler);

        public void RemoveCreated(EventHandler<CreateEventArgs> handler) => DetachHandler(ref created, handler);

        public void AddDestroyed(EventHandler<DestroyEventArgs> handler) => AttachHandler(ref destroyed, handler);

        public void RemoveDestroyed(EventHandler<DestroyEventArgs> handler) => DetachHandler(ref destroyed, handler);

        public void AddValidated(EventHandler<ElementEventArgs> handler) => AttachHandler(ref validated, handler);

        public void RemoveValidated(EventHandler<ElementEventArgs> handler) => DetachHandler(ref validated, handler);

        public void AddConnected(EventHandler<LinkEventArgs> handler) => AttachHandler(ref connected, handler);

        public void RemoveConnected(EventHandler<LinkEventArgs> handler) => DetachHandler(ref connected, handler);

        public void AddDisconnected(EventHandler<LinkEventArgs> handler) => AttachHandler(ref disconnected, handler);

        public void RemoveDisconnected(EventHandler<LinkEventArgs> handler) => DetachHandler(ref disconnected, handler);

        public void AddLinked(EventHandler<LinkEventArgs> handler) => AttachHandler(ref linked, handler);

        public void RemoveLinked(EventHandler<LinkEventArgs> handler) => DetachHandler(ref linked, handler);

        public void AddUnlinked(EventHandler<LinkEventArgs> handler) => AttachHandler(ref unlinked, handler);

        public void RemoveUnlinked(EventHandler<LinkEventArgs> handler) => DetachHandler(ref unlinked, handler);

        public void AddTransferred(EventHandler<TransferEventArgs> handler) => AttachHandler(ref transferred, handler);

        public void RemoveTransferred(EventHandler<TransferEventArgs> handler) => DetachHandler(ref transferred, handler);

        /// <summary>
        /// Raises the transferred event with the given carrier and item wrapped in a new
        /// TransferEventArgs, with the model as sender.
        /// </summary>
        internal void RaiseTransferred(Carrier carrier, ObjectItem item)
        {
            // The null-conditional reads the field once, so a handler detached on another thread
            // after that read can still receive this raise, and with no subscribers nothing is
            // allocated or called.
            transferred?.Invoke(this, new TransferEventArgs(carrier, item));
        }

        public void AddReleased(EventHandler<TransferEventArgs> handler) => AttachHandler(ref released, handler);

        public void RemoveReleased(EventHandler<TransferEventArgs> handler) => DetachHandler(ref released, handler);

        internal void RaiseReleased(Carrier carrier, ObjectItem item)
        {
            released?.Invoke(this, new TransferEventArgs(carrier, item));
        }

        public void AddTravelled(EventHandler<TravelEventArgs> handler) => AttachHandler(ref travelled, handler);

        public void RemoveTravelled(EventHandler<TravelEventArgs> handler) => DetachHandler(ref travelled, handler);

        /// <summary>
        /// The velocity and flag reach travelled subscribers unchanged; children are handled before
        /// e and the event so that work on them is finished first.
        /// </summary>
        internal void ApplyMovement(FacilityElement element, Velocity velocity, bool flag)
        {
            foreach (FacilityElement child in element.Dtd)
            {
                // The ratio depends only on the element and velocity, not on the child, so it
                // comes out the same on every pass of the loop.
                Velocity ratio = element.bK().Y() / velocity;
                Velocity scaled = ratio * child.bK().Y();
                // The child's offset from the element is scaled axis by axis by the ratio's
                // components and added back to the element's location; for example, an offset of
                // (2, 0, 4) with every component 0.5 gives a target of the element's location plus
                // (1, 0, 2).
                FacilityDirection offset = child.Location - element.Location;
                FacilityDirection scaledOffset = new FacilityDirection(offset.dX * ratio.aPQ, offset.dY * ratio.aPR, offset.dZ * ratio.aPq);
                FacilityLocation target = element.Location + scaledOffset;
                child.A(scaled.aPQ, scaled.aPq, scaled.aPR);
                child.a((Point3D)target, ChangeKind.Enabled);
            }

            // Runs only after every child has been processed and before travelled is raised.
            this.e(element);

            travelled?.Invoke(this, new TravelEventArgs(element, velocity, flag));

            // When bs() returns null, the attachment pass is skipped entirely; bs() is called
            // again below to get the list.
            if (element.bs() != null)
            {
                // The using block disposes the enumerator, and the as-cast skips any attachment
                // that is not a LinkedBehavior.
                using (List<Attachment>.Enumerator attachments = element.bs().aY().at())
                {
                    while (attachments.MoveNext())
                    {
                        ((object)attachments.Current as LinkedBehavior)?.e(element);
                    }
                }
            }
        }

        public void AddQueued(EventHandler<ElementEventArgs> handler) => AttachHandler(ref queued, handler);

        public void RemoveQueued(EventHandler<ElementEventArgs> handler) => DetachHandler(ref queued, handler);

        /// <summary>
        /// Wraps the element in a new ElementEventArgs and raises queued only when at least one
        /// handler is attached.
        /// </summary>
        internal void RaiseQueued(FacilityElement element)
        {
            queued?.Invoke(this, new ElementEventArgs(element));
        }

        /// <summary>
        /// Dequeued subscriptions go through the same CompareExchange loop as every other Add
        /// method.
        /// </summary>
        public void AddDequeued(EventHandler<ElementEventArgs> handler) => AttachHandler(ref dequeued, handler);
    }
}
