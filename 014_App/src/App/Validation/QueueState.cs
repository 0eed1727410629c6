/*
 * Declares the abstract run-time state of a queue, built from a queue host and an evaluation
 * result that both go to the base state type. Derived types supply insertion by rank, removal by
 * index or by item, lookups, the count and the inserted and removed events. The context-taking
 * removal overloads are virtual, and by default they drop the context and forward to the abstract
 * two-argument overloads.
 */
using ExpressionSupport;
using ObjectRuntime;
using Harvesting;
using App.Modeling;
using GalteZa;
using System;
using System.Collections.Generic;
using App.Resolving;
using EvaluationResult = App.Elements.ElementRunSpace;
using Destination = App.Facility.ObjectRunSpace;
using ModelValue = App.Model.StateRunSpace;
using QueueItem = App.Collections.IQueueItem;

namespace App.Validation
{
    public abstract class QueueState : ModelValue, IQueueState
    {
        /// <summary>
        /// Internal, so only types in the same assembly can derive from this class.
        /// </summary>
        internal QueueState(QueueHost host, EvaluationResult result) : base(host, result) { }

        /// <summary>
        /// The context is ignored unless a derived type overrides this, and the result is whatever
        /// RemoveQueueItem(index, notify) returns.
        /// </summary>
        public virtual Destination RemoveQueueItem(IObjectRunContext context, int index, bool notify)
        {
            return RemoveQueueItem(index, notify);
        }

        /// <summary>
        /// Forwards the same way as the index overload and returns the bool from
        /// RemoveQueueItem(item, notify).
        /// </summary>
        public virtual bool RemoveQueueItem(IObjectRunContext context, Destination item, bool notify)
        {
            return RemoveQueueItem(item, notify);
        }

        public abstract Dorvetec.Containers.QueueStateType QueueStateType { get; }

        public abstract void AddInsertedObjectsToList(List<Destination> list);
        public abstract int IndexOf(Destination item);
        public abstract bool Contains(Destination item);

        public abstract bool CanInsert { get; }
        public abstract bool CanRemove { get; }

        public abstract int NumberInQueue { get; }

        public abstract void InsertQueueItem(QueueItem item, double rank);
        public abstract void InsertQueueItem(QueueItem item, double rank, IObjectRunContext context, QueueInsertOptions options);

        public abstract Destination RemoveQueueItem(int index);
        public abstract Destination RemoveQueueItem(int index, bool notify);

        public abstract bool RemoveQueueItem(Destination item);
        public abstract bool RemoveQueueItem(Destination item, bool notify);

        public abstract double StateValue { get; set; }
        public abstract double TimeWaiting(IExecutionContext context);
        public abstract int IndexOf(IExecutionContext context);

        public abstract event EventHandler<QueueItemInsertedEventArgs> QueueItemInserted;
        public abstract event EventHandler<QueueItemRemovedEventArgs> QueueItemRemoved;
    }
}
