using GalteZa;
using GalteZa.Extensions;
using Dorvetec;
using Dorvetec.Containers;
using System;

namespace ParameterGrid
{
    /// <summary>
    /// An abstract queue state.
    /// </summary>
    internal abstract class QueueState : global::App.Model.StateRunSpace,
    GalteZa.IQueueState, GalteZa.IState
    {
        #region Queue State

        /// <summary>
        /// Gets the Dorvetec.Containers.QueueStateType for the type of statistics gathering to be performed.
        /// </summary>
        public abstract Dorvetec.Containers.QueueStateType QueueStateType { get; }

        /// <summary>
        /// Adds items in the container to the list using its internal order.
        /// </summary>
        /// <param name="list">List to add items to.</param>
        public abstract void AddInsertedObjectsToList(System.Collections.Generic.List<global::App.Facility.ObjectRunSpace> list);

        /// <summary>
        /// Gives the index of an item in the queue.
        /// </summary>
        /// <param name="item">Item whose index to get.</param>
        /// <returns>Index of the item.</returns>
        public abstract int IndexOf(global::App.Facility.ObjectRunSpace item);

        /// <summary>
        /// Returns true if the item is in the queue.
        /// </summary>
        /// <param name="item">The item to search for in the queue.</param>
        /// <returns>True if the item is in the queue, otherwise false.</returns>
        public abstract bool Contains(global::App.Facility.ObjectRunSpace item);

        /// <summary>
        /// Gets a flag indicating whether items can be inserted into the queue.
        /// </summary>
        public abstract bool CanInsert { get; }

        /// <summary>
        /// Gets a flag indicating whether items can be removed from the queue.
        /// </summary>
        public abstract bool CanRemove { get; }

        /// <summary>
        /// Gets the number of items currently waiting in the queue.
        /// </summary>
        public abstract int NumberInQueue { get; }

        /// <summary>
        /// Places an item in the queue.
        /// </summary>
        /// <param name="objectInserted">The item to insert.</param>
        /// <param name="priority">The priority at which to insert.</param>
        public abstract void InsertQueueItem(Pooling.InsertedItem objectInserted, double priority);

        /// <summary>
        /// Places an item in the queue.
        /// </summary>
        /// <param name="objectInserted">The item being inserted.</param>
        /// <param name="priority">The priority at which to insert.</param>
        /// <param name="insertingEntity">The context that is inserting this item into the queue.</param>
        /// <param name="insertionContainer">The container from which this insert is taking place.</param>
        public abstract void InsertQueueItem(Pooling.InsertedItem objectInserted, double priority, ReplicationResolution.IObjectRunContext insertingEntity, global::App.Storage.ExpressionProperty insertionContainer);

        /// <summary>
        /// Removes an item from the queue at the specified index.
        /// </summary>
        /// <param name="index">The index to remove the item from.</param>
        /// <returns>The item removed from the queue.</returns>
        public abstract global::App.Facility.ObjectRunSpace RemoveQueueItem(int index);

        /// <summary>
        /// Removes an item from the queue at the specified index.
        /// </summary>
        /// <param name="index">The index to remove the item from.</param>
        /// <param name="bypassingEntitiesCapture">A flag indicating if the bypassing entities statistics will be captured.</param>
        /// <returns>The item removed from the queue.</returns>
        public abstract global::App.Facility.ObjectRunSpace RemoveQueueItem(int index, bool bypassingEntitiesCapture);

        /// <summary>
        /// Removes an item from the queue.
        /// </summary>
        /// <param name="itemToRemove">The item to remove.</param>
        /// <returns>True if the item was removed from the queue, otherwise false.</returns>
        public abstract bool RemoveQueueItem(global::App.Facility.ObjectRunSpace itemToRemove);

        /// <summary>
        /// Removes an item from the queue.
        /// </summary>
        /// <param name="itemToRemove">The item to remove.</param>
        /// <param name="bypassingEntitiesCapture">A flag indicating if the bypassing entities statistics are being captured.</param>
        /// <returns>True if the item was removed from the queue, otherwise false.</returns>
        public abstract bool RemoveQueueItem(global::App.Facility.ObjectRunSpace itemToRemove, bool bypassingEntitiesCapture);

        #endregion

        #region IState Members

        /// <summary>
        /// Gets and sets the value of the queue state.
        /// </summary>
        public abstract double StateValue { get; set; }

        /// <summary>
        /// Gets the time waited in the queue for the given context.
        /// </summary>
        public abstract double TimeWaiting(IExecutionContext context);

        /// <summary>
        /// Gets the index in the queue for the given context.
        /// </summary>
        public abstract int IndexOf(IExecutionContext context);

        #endregion

        #region Queue State Events

        /// <summary>
        /// Event that is fired when an item is inserted into a queue.
        /// </summary>
        public abstract event EventHandler<Pooling.QueueItemInsertedEventArgs> QueueItemInserted;

        /// <summary>
        /// Event that is fired when an item is removed from a queue.
        /// </summary>
        public abstract event EventHandler<Pooling.QueueItemRemovedEventArgs> QueueItemRemoved;

        #endregion


        #region Features

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="_facade">The object that owns this object.</param>
        /// <param name="context">The run space context.</param>
        public QueueState(QueueStateBase _facade, global::App.Elements.ElementRunSpace context) : base(_facade, context) { }


        /// <summary>
        /// Removes an item from the queue at the specified index.
        /// </summary>
        /// <param name="context">The context to track with the bypassing entities capture.</param>
        /// <param name="index">The index to remove the item from.</param>
        /// <param name="bypassingEntitiesCapture">A flag indicating if the bypassing entities statistics will be captured.</param>
        /// <returns>The item removed from the queue.</returns>
        public virtual global::App.Facility.ObjectRunSpace RemoveQueueItem(ReplicationResolution.IObjectRunContext context, int index, bool bypassingEntitiesCapture)
        {
            // The default hands off to the abstract index-and-flag overload. The concrete queue
            // therefore decides which item comes back, whether bypassing-entities statistics are
            // captured, and what happens for an index outside the queue. Until a subclass
            // overrides this method, passing a context gives exactly the same result as calling
            // RemoveQueueItem(index, bypassingEntitiesCapture). A subclass overrides this overload
            // when removal by position must depend on the run context. Changing this forwarding
            // target would change every context-aware removal by position in derived queues that
            // keep this default.
            return RemoveQueueItem(index, bypassingEntitiesCapture);
        }

        /// <summary>
        /// Removes an item from the queue.
        /// </summary>
        /// <param name="context">The context to track with the bypassing entities capture.</param>
        /// <param name="itemToRemove">The item to remove.</param>
        /// <param name="bypassingEntitiesCapture">A flag indicating if the bypassing entities statistics are being captured.</param>
        /// <returns>True if the item was removed from the queue, otherwise false.</returns>
        public virtual bool RemoveQueueItem(ReplicationResolution.IObjectRunContext context, global::App.Facility.ObjectRunSpace itemToRemove, bool bypassingEntitiesCapture)
        {
            // The default hands off to the abstract item-and-flag overload, so the result is that
            // overload's: true when the item was removed, otherwise false. An item that is not in
            // the queue, or one held more than once, is handled however the concrete queue
            // chooses. As with the positional overload, a subclass overrides this one when removal
            // by identity must depend on the run context. Until then, passing a context changes
            // nothing about what is removed or which statistics are captured.
            return RemoveQueueItem(itemToRemove, bypassingEntitiesCapture);
        }



        #endregion
    }
}
