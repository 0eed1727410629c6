/*
 * Declares an abstract queue state bound to an element's run space. Subclasses supply the storage,
 * ranked insertion, removal by index or item, lookups, waiting time and the insert and remove
 * events. The context-taking removal overloads here drop the context and forward to the
 * notify-taking overloads.
 */
using App.Collections;
using App.Elements;
using App.Facility;
using App.Model;
using App.Storage;
using AutoCompleteProviders;
using Dorvetec.Containers;
using System;
using System.Collections.Generic;
using GalteZa;

namespace App.Properties
{
    internal abstract class Entity2 : StateRunSpace, GalteZa.IQueueState, GalteZa.IState
    {
        /// <summary>
        /// The context is ignored and the result comes from the abstract index-and-notify overload,
        /// so overriding that overload also changes this one.
        /// </summary>
        public virtual ObjectRunSpace RemoveQueueItem(IRunSpaceContext context, int index, bool notify)
        {
            return RemoveQueueItem(index, notify);
        }

        /// <summary>
        /// Forwards to the item-and-notify overload, discarding the context.
        /// </summary>
        public virtual bool RemoveQueueItem(IRunSpaceContext context, ObjectRunSpace item, bool notify)
        {
            return RemoveQueueItem(item, notify);
        }

        public abstract QueueStateType QueueStateType
        {
            get;
        }

        public abstract void AddInsertedObjectsToList(List<ObjectRunSpace> items);

        public abstract int IndexOf(ObjectRunSpace item);

        public abstract bool Contains(ObjectRunSpace item);

        public abstract bool CanInsert
        {
            get;
        }

        public abstract bool CanRemove
        {
            get;
        }

        public abstract int NumberInQueue
        {
            get;
        }

        public abstract void InsertQueueItem(IQueueItem item, double ranking);

        public abstract void InsertQueueItem(IQueueItem item, double ranking, IRunSpaceContext context, global::App.Storage.ExpressionProperty expression);

        public abstract ObjectRunSpace RemoveQueueItem(int index);

        public abstract ObjectRunSpace RemoveQueueItem(int index, bool notify);

        public abstract bool RemoveQueueItem(ObjectRunSpace item);

        public abstract bool RemoveQueueItem(ObjectRunSpace item, bool notify);

        public abstract double StateValue
        {
            get;
            set;
        }

        public abstract double TimeWaiting(IExecutionContext context);

        public abstract int IndexOf(IExecutionContext context);

        public abstract event EventHandler<ArrivalEventArgs> QueueItemInserted;

        public abstract event EventHandler<DepartureEventArgs> QueueItemRemoved;

        /// <summary>
        /// The queue property and owning element go straight to the base constructor, and no queue
        /// state is set up here.
        /// </summary>
        public Entity2(QueueInstanceBase property, ElementRunSpace element) : base(property, element)
        {
        }

        /// <summary>
        /// Returns the base run space as the owner of this queue.
        /// </summary>
        public ElementRunSpace GetOwner() => GetRunSpace();
    }
}
