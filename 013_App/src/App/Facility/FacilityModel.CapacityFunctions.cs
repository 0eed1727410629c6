/*
 * Lets other code subscribe to and raise several model notifications. Also exposes static
 * expression functions, registered by ElementFunctionAttribute, that read an object's capacity,
 * owner, reservation and seize data at run time. Each add and remove method swaps its delegate
 * field with Interlocked.CompareExchange in a retry loop, so concurrent subscribers don't lose
 * each other's changes. QueryNodePosition and QueryObjectResult raise an event, then read their
 * answer back from the args the handlers saw. The functions cast the owner to ObjectRunSpace and
 * fall back to 0, NaN or ExpressionValue.ElementReferenceValue when there is no resource state;
 * otherwise they defer to that state, and list functions take 1-based indices.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using AddInContexts;
using App.Containers;
using App.Elements;
using App.FunctionBases;
using App.Memory;
using App.Properties;
using App.Support;
using App.Tokens;
using AutoCompleteProviders;
using Containers;
using Csv;
using Engine;
using Parsing;
using Resources;
using Dorvetec.Containers;
using Dorvetec.DorvetecEnums;
using GalteZa;
using GalteZa.Extensions;
using ValueProviders;
using SearchResult = App.Facility.ObjectSize;

namespace App.Facility
{
    internal partial class FacilityModel : ElementDefinitionBase, IModel, IElementObjects, INamedDorvetecCollection<IElementObject>, IDorvetecCollection<IElementObject>, IEnumerable<IElementObject>, IEnumerable, IMutableDorvetecCollection<IElementObject>, IFacility, IIntelligentObjects, INamedDorvetecCollection<IIntelligentObject>, IDorvetecCollection<IIntelligentObject>, IEnumerable<IIntelligentObject>, IExperiments, INamedDorvetecCollection<IExperiment>, IDorvetecCollection<IExperiment>, IEnumerable<IExperiment>, INamedMutableDorvetecCollection<IExperiment>, IMutableDorvetecCollection<IExperiment>, IRunSetup, IGenericQuery
    {
#region Events
        /// <summary>
        /// Unsubscribes from nodeRemovedHandler, which RaiseNodeRemoved invokes. The loop reads the
        /// field, builds a list without the handler, and stores it only if the field still holds
        /// the list it read. If another thread changed the field meanwhile, the loop retries on the
        /// newer list. A handler that isn't subscribed leaves the list as it was.
        /// </summary>
        public void RemoveItemUpdated(Action<DataImporter> handler)
        {
            // Snapshot taken once before the loop; later passes start from the value
            // CompareExchange reported instead of rereading the field.
            Action<DataImporter> current = this.nodeRemovedHandler;
            Action<DataImporter> oldEvent;
            do
            {
                oldEvent = current;
                var newEvent = (Action<DataImporter>)Delegate.Remove(oldEvent, handler);
                // CompareExchange returns what the field held before the call, so a result equal
                // to oldEvent means the swap happened and the loop ends. Anything else is another
                // thread's newer list to retry against.
                current = System.Threading.Interlocked.CompareExchange(ref this.nodeRemovedHandler, newEvent, oldEvent);
            }
            while (!ReferenceEquals(current, oldEvent));
        }

        /// <summary>
        /// Invokes every handler on nodeRemovedHandler with the importer; with no subscriber
        /// nothing happens. The null-conditional call reads the field once, so a last handler
        /// removed by another thread just before the call does not turn into a call on null.
        /// </summary>
        internal void RaiseNodeRemoved(DataImporter importer)
        {
            this.nodeRemovedHandler?.Invoke(importer);
        }

        /// <summary>
        /// Adds a handler to styleAppliedHandler using the same compare-and-swap loop as the remove methods. Adding
        /// the same handler twice subscribes it twice, and it is then invoked twice.
        /// </summary>
        public void ForEachObject(Action<Configuration2, ImporterBase, string> handler)
        {
            Action<Configuration2, ImporterBase, string> current = this.styleAppliedHandler;
            Action<Configuration2, ImporterBase, string> oldEvent;
            do
            {
                oldEvent = current;
                // Delegate.Combine with a null first operand returns the handler itself, so the
                // first subscriber becomes the whole list. Later ones are appended and run after
                // those already there.
                var newEvent = (Action<Configuration2, ImporterBase, string>)Delegate.Combine(oldEvent, handler);
                current = System.Threading.Interlocked.CompareExchange(ref this.styleAppliedHandler, newEvent, oldEvent);
            }
            while (!ReferenceEquals(current, oldEvent));
        }

        /// <summary>
        /// Removes one subscription of the handler from styleAppliedHandler. If it was added twice, one
        /// subscription remains.
        /// </summary>
        public void DetachListenerSource(Action<Configuration2, ImporterBase, string> handler)
        {
            Action<Configuration2, ImporterBase, string> current = this.styleAppliedHandler;
            Action<Configuration2, ImporterBase, string> oldEvent;
            do
            {
                oldEvent = current;
                // Delegate.Remove drops the last matching entry. When that entry was the only one,
                // the result is null, which the raise methods' null checks then treat as no
                // subscribers.
                var newEvent = (Action<Configuration2, ImporterBase, string>)Delegate.Remove(oldEvent, handler);
                current = System.Threading.Interlocked.CompareExchange(ref this.styleAppliedHandler, newEvent, oldEvent);
            }
            while (!ReferenceEquals(current, oldEvent));
        }

        /// <summary>
        /// Passes the configuration, importer and name to every handler on styleAppliedHandler. Nothing happens
        /// when no handler is subscribed.
        /// </summary>
        internal void RaiseConfigurationChanged(Configuration2 configuration, ImporterBase importer, string name)
        {
            this.styleAppliedHandler?.Invoke(configuration, importer, name);
        }

        /// <summary>
        /// This overload feeds elementEventHandler, which QueryNodePosition raises. Which of the
        /// three AddChangedHandler overloads is used depends only on the handler's delegate type,
        /// and each writes a separate field. Uses the same retry loop as the other add methods.
        /// </summary>
        public void AddChangedHandler(EventHandler<ElementEventArgs> handler)
        {
            EventHandler<ElementEventArgs> current = this.elementEventHandler;
            EventHandler<ElementEventArgs> oldEvent;
            do
            {
                oldEvent = current;
                var newEvent = (EventHandler<ElementEventArgs>)Delegate.Combine(oldEvent, handler);
                current = System.Threading.Interlocked.CompareExchange(ref this.elementEventHandler, newEvent, oldEvent);
            }
            while (!ReferenceEquals(current, oldEvent));
        }

        /// <summary>
        /// Removes from elementEventHandler only; a handler added through another AddChangedHandler
        /// overload is not affected, since each overload works on its own field.
        /// </summary>
        public void RemoveChangedHandler(EventHandler<ElementEventArgs> handler)
        {
            EventHandler<ElementEventArgs> current = this.elementEventHandler;
            EventHandler<ElementEventArgs> oldEvent;
            do
            {
                oldEvent = current;
                var newEvent = (EventHandler<ElementEventArgs>)Delegate.Remove(oldEvent, handler);
                current = System.Threading.Interlocked.CompareExchange(ref this.elementEventHandler, newEvent, oldEvent);
            }
            while (!ReferenceEquals(current, oldEvent));
        }

        /// <summary>
        /// Asks subscribers for a node's position. One ElementEventArgs is built around the node,
        /// every elementEventHandler subscriber gets that same object, and the answer is read from
        /// it afterwards. Handlers run synchronously, in subscription order, before Offset() is
        /// called.
        /// </summary>
        internal DoubleVector3 QueryNodePosition(FacilityNode node)
        {
            ElementEventArgs evt = new ElementEventArgs(node);
            // Without this check, calling the delegate when nobody is subscribed would throw
            // NullReferenceException; skipping it leaves the args as constructed.
            if ((this.elementEventHandler != null))
            {
                this.elementEventHandler(this, evt);
            }
            // With no subscribers this returns whatever Offset() yields on args no handler
            // touched; with several, it reflects what the handlers left in the shared args.
            return evt.Offset();
        }

        /// <summary>
        /// Feeds objectResultHandler, raised by QueryObjectResult, using the same retry loop as the
        /// other add methods.
        /// </summary>
        public void AddChangedHandler(EventHandler<ObjectResultEventArgs> handler)
        {
            EventHandler<ObjectResultEventArgs> current = this.objectResultHandler;
            EventHandler<ObjectResultEventArgs> oldEvent;
            do
            {
                oldEvent = current;
                var newEvent = (EventHandler<ObjectResultEventArgs>)Delegate.Combine(oldEvent, handler);
                current = System.Threading.Interlocked.CompareExchange(ref this.objectResultHandler, newEvent, oldEvent);
            }
            while (!ReferenceEquals(current, oldEvent));
        }

        /// <summary>
        /// Removes one subscription from objectResultHandler; the other handler fields are
        /// untouched.
        /// </summary>
        public void RemoveChangedHandler(EventHandler<ObjectResultEventArgs> handler)
        {
            EventHandler<ObjectResultEventArgs> current = this.objectResultHandler;
            EventHandler<ObjectResultEventArgs> oldEvent;
            do
            {
                oldEvent = current;
                var newEvent = (EventHandler<ObjectResultEventArgs>)Delegate.Remove(oldEvent, handler);
                current = System.Threading.Interlocked.CompareExchange(ref this.objectResultHandler, newEvent, oldEvent);
            }
            while (!ReferenceEquals(current, oldEvent));
        }

        /// <summary>
        /// Same ask-and-read pattern as QueryNodePosition, for an AttachedObjectType element. Every
        /// objectResultHandler subscriber sees one ObjectResultEventArgs, and Result() is read
        /// after all have returned. SearchResult is this file's alias for App.Facility.ObjectSize.
        /// </summary>
        internal SearchResult QueryObjectResult(AttachedObjectType element)
        {
            ObjectResultEventArgs evt = new ObjectResultEventArgs(element);
            if ((this.objectResultHandler != null))
            {
                this.objectResultHandler(this, evt);
            }
            return evt.Result();
        }

        /// <summary>
        /// The untyped EventHandler overload feeds notifyHandler. The PropertyEventArgs overload of the same
        /// name feeds propertyRemovedHandler, a separate list.
        /// </summary>
        public void AddConnectorRemoved(EventHandler handler)
        {
            EventHandler current = this.notifyHandler;
            EventHandler oldEvent;
            do
            {
                oldEvent = current;
                var newEvent = (EventHandler)Delegate.Combine(oldEvent, handler);
                current = System.Threading.Interlocked.CompareExchange(ref this.notifyHandler, newEvent, oldEvent);
            }
            while (!ReferenceEquals(current, oldEvent));
        }

        /// <summary>
        /// Removes from notifyHandler. A handler typed as EventHandler&lt;PropertyEventArgs&gt;
        /// binds to the other RemoveConnectorRemoved overload and leaves notifyHandler alone.
        /// </summary>
        public void RemoveConnectorRemoved(EventHandler handler)
        {
            EventHandler current = this.notifyHandler;
            EventHandler oldEvent;
            do
            {
                oldEvent = current;
                var newEvent = (EventHandler)Delegate.Remove(oldEvent, handler);
                current = System.Threading.Interlocked.CompareExchange(ref this.notifyHandler, newEvent, oldEvent);
            }
            while (!ReferenceEquals(current, oldEvent));
        }

        /// <summary>
        /// Notifies notifyHandler subscribers with EventArgs.Empty. No data is carried, only the fact that
        /// the event occurred.
        /// </summary>
        private void OnConnectorRemoved()
        {
            if ((this.notifyHandler != null))
            {
                this.notifyHandler(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// This overload of AddChangedHandler feeds propertyAddedHandler, which RaiseListChanged raises.
        /// </summary>
        public void AddChangedHandler(EventHandler<PropertyEventArgs> handler)
        {
            EventHandler<PropertyEventArgs> current = this.propertyAddedHandler;
            EventHandler<PropertyEventArgs> oldEvent;
            do
            {
                oldEvent = current;
                var newEvent = (EventHandler<PropertyEventArgs>)Delegate.Combine(oldEvent, handler);
                current = System.Threading.Interlocked.CompareExchange(ref this.propertyAddedHandler, newEvent, oldEvent);
            }
            while (!ReferenceEquals(current, oldEvent));
        }

        /// <summary>
        /// Removes from propertyAddedHandler, the list RaiseListChanged raises.
        /// </summary>
        public void RemoveChangedHandler(EventHandler<PropertyEventArgs> handler)
        {
            EventHandler<PropertyEventArgs> current = this.propertyAddedHandler;
            EventHandler<PropertyEventArgs> oldEvent;
            do
            {
                oldEvent = current;
                var newEvent = (EventHandler<PropertyEventArgs>)Delegate.Remove(oldEvent, handler);
                current = System.Threading.Interlocked.CompareExchange(ref this.propertyAddedHandler, newEvent, oldEvent);
            }
            while (!ReferenceEquals(current, oldEvent));
        }

        /// <summary>
        /// Wraps the list definition in a new PropertyEventArgs for each raise, built inside the
        /// check so nothing is allocated when no one is subscribed. All subscribers of one raise
        /// share that args object.
        /// </summary>
        private void RaiseListChanged(ListDefinition list)
        {
            if ((this.propertyAddedHandler != null))
            {
                this.propertyAddedHandler(this, new PropertyEventArgs(list));
            }
        }

        /// <summary>
        /// This overload of AddConnectorRemoved feeds propertyRemovedHandler, which RaiseListRemoved raises, and not
        /// the untyped notifyHandler.
        /// </summary>
        public void AddConnectorRemoved(EventHandler<PropertyEventArgs> handler)
        {
            EventHandler<PropertyEventArgs> current = this.propertyRemovedHandler;
            EventHandler<PropertyEventArgs> oldEvent;
            do
            {
                oldEvent = current;
                var newEvent = (EventHandler<PropertyEventArgs>)Delegate.Combine(oldEvent, handler);
                current = System.Threading.Interlocked.CompareExchange(ref this.propertyRemovedHandler, newEvent, oldEvent);
            }
            while (!ReferenceEquals(current, oldEvent));
        }

        /// <summary>
        /// Removes from propertyRemovedHandler, the list RaiseListRemoved raises; notifyHandler is
        /// not touched.
        /// </summary>
        public void RemoveConnectorRemoved(EventHandler<PropertyEventArgs> handler)
        {
            EventHandler<PropertyEventArgs> current = this.propertyRemovedHandler;
            EventHandler<PropertyEventArgs> oldEvent;
            do
            {
                oldEvent = current;
                var newEvent = (EventHandler<PropertyEventArgs>)Delegate.Remove(oldEvent, handler);
                current = System.Threading.Interlocked.CompareExchange(ref this.propertyRemovedHandler, newEvent, oldEvent);
            }
            while (!ReferenceEquals(current, oldEvent));
        }

        /// <summary>
        /// Same as RaiseListChanged but on propertyRemovedHandler: a fresh PropertyEventArgs around
        /// the list, built only when someone is subscribed.
        /// </summary>
        private void RaiseListRemoved(ListDefinition list)
        {
            if ((this.propertyRemovedHandler != null))
            {
                this.propertyRemovedHandler(this, new PropertyEventArgs(list));
            }
        }

        /// <summary>
        /// Feeds propertyMovedHandler, which RaiseListModified raises.
        /// </summary>
        public void AddModifiedHandler(EventHandler<PropertyEventArgs> handler)
        {
            EventHandler<PropertyEventArgs> current = this.propertyMovedHandler;
            EventHandler<PropertyEventArgs> oldEvent;
            do
            {
                oldEvent = current;
                var newEvent = (EventHandler<PropertyEventArgs>)Delegate.Combine(oldEvent, handler);
                current = System.Threading.Interlocked.CompareExchange(ref this.propertyMovedHandler, newEvent, oldEvent);
            }
            while (!ReferenceEquals(current, oldEvent));
        }

        /// <summary>
        /// Removes from propertyMovedHandler, the list RaiseListModified raises.
        /// </summary>
        public void RemoveModifiedHandler(EventHandler<PropertyEventArgs> handler)
        {
            EventHandler<PropertyEventArgs> current = this.propertyMovedHandler;
            EventHandler<PropertyEventArgs> oldEvent;
            do
            {
                oldEvent = current;
                var newEvent = (EventHandler<PropertyEventArgs>)Delegate.Remove(oldEvent, handler);
                current = System.Threading.Interlocked.CompareExchange(ref this.propertyMovedHandler, newEvent, oldEvent);
            }
            while (!ReferenceEquals(current, oldEvent));
        }

        /// <summary>
        /// Raises propertyMovedHandler with a new PropertyEventArgs around the list; nothing is
        /// built or called when there are no subscribers.
        /// </summary>
        private void RaiseListModified(ListDefinition list)
        {
            if ((this.propertyMovedHandler != null))
            {
                this.propertyMovedHandler(this, new PropertyEventArgs(list));
            }
        }

        /// <summary>
        /// Feeds propertyUpdatedHandler, which RaiseListRefreshed raises.
        /// </summary>
        public void AddRefreshedHandler(EventHandler<PropertyEventArgs> handler)
        {
            EventHandler<PropertyEventArgs> current = this.propertyUpdatedHandler;
            EventHandler<PropertyEventArgs> oldEvent;
            do
            {
                oldEvent = current;
                var newEvent = (EventHandler<PropertyEventArgs>)Delegate.Combine(oldEvent, handler);
                current = System.Threading.Interlocked.CompareExchange(ref this.propertyUpdatedHandler, newEvent, oldEvent);
            }
            while (!ReferenceEquals(current, oldEvent));
        }

        /// <summary>
        /// Removes from propertyUpdatedHandler, the list RaiseListRefreshed raises.
        /// </summary>
        public void RemoveRefreshedHandler(EventHandler<PropertyEventArgs> handler)
        {
            EventHandler<PropertyEventArgs> current = this.propertyUpdatedHandler;
            EventHandler<PropertyEventArgs> oldEvent;
            do
            {
                oldEvent = current;
                var newEvent = (EventHandler<PropertyEventArgs>)Delegate.Remove(oldEvent, handler);
                current = System.Threading.Interlocked.CompareExchange(ref this.propertyUpdatedHandler, newEvent, oldEvent);
            }
            while (!ReferenceEquals(current, oldEvent));
        }

        /// <summary>
        /// Raises propertyUpdatedHandler the same way as the other list raises, with one new args
        /// object per raise.
        /// </summary>
        private void RaiseListRefreshed(ListDefinition list)
        {
            if ((this.propertyUpdatedHandler != null))
            {
                this.propertyUpdatedHandler(this, new PropertyEventArgs(list));
            }
        }

        /// <summary>
        /// Hides the "CapacityChanged" event from event-name lists when ResourceLogic is false; in
        /// every other case the base class decides. For example, CapacityChanged with ResourceLogic
        /// true goes to the base, and so does any other event name with ResourceLogic false. The
        /// name match uses NameComparer.isEqual, not ==.
        /// </summary>
        public override Boolean CanShowInEventNameLists(EventDefinition eventDefinition)
        {
            if ((NameComparer.isEqual(eventDefinition.Name, "CapacityChanged") && (this.ResourceLogic == false)))
            {
                return false;
            }
            return base.CanShowInEventNameLists(eventDefinition);
        }
#endregion
#region Capacity
#region Functions
        /// <summary>
        /// Current capacity of the object's resource state, exposed as "Capacity" and also carrying
        /// a FunctionNamespaceAttribute for "Capacity". The owner is cast directly to
        /// ObjectRunSpace, so a run space of another type throws InvalidCastException here.
        /// </summary>
        [FunctionNamespaceAttribute("Capacity", 42)]
        [ElementFunctionAttribute("Capacity", IsResourceFunction=true)]
        public static double GetCapacity(ElementRunSpace _ownerObject, IRunSpaceContext context)
        {
            ObjectRunSpace oi = ((ObjectRunSpace)(_ownerObject));
            // An object with no resource state reports 0 instead of failing; GetResourceState() is
            // then called again for the value rather than held in a local.
            if ((oi.GetResourceState() == null))
            {
                return 0;
            }
            return oi.GetResourceState().GetCapacity();
        }
        
        /// <summary>
        /// "Capacity.Initial" gives the initial capacity from the resource state, or 0 without one.
        /// This value alone therefore can't tell a non-resource object from one that starts at zero
        /// capacity.
        /// </summary>
        [ElementFunctionAttribute("Capacity.Initial", IsResourceFunction=true)]
        public static double GetInitialCapacity(ElementRunSpace _ownerObject, IRunSpaceContext context)
        {
            ObjectRunSpace oi = ((ObjectRunSpace)(_ownerObject));
            if ((oi.GetResourceState() == null))
            {
                return 0;
            }
            return oi.GetResourceState().GetInitialCapacity();
        }
        
        /// <summary>
        /// "Capacity.Previous" gives the state's previous capacity; 0 when there is no resource
        /// state.
        /// </summary>
        [ElementFunctionAttribute("Capacity.Previous", IsResourceFunction=true)]
        public static double GetPreviousCapacity(ElementRunSpace _ownerObject, IRunSpaceContext context)
        {
            ObjectRunSpace oi = ((ObjectRunSpace)(_ownerObject));
            if ((oi.GetResourceState() == null))
            {
                return 0;
            }
            return oi.GetResourceState().GetPreviousCapacity();
        }
        
        /// <summary>
        /// "Capacity.Next" gives the state's next capacity; 0 when there is no resource state.
        /// </summary>
        [ElementFunctionAttribute("Capacity.Next", IsResourceFunction=true)]
        public static double GetNextCapacity(ElementRunSpace _ownerObject, IRunSpaceContext context)
        {
            ObjectRunSpace oi = ((ObjectRunSpace)(_ownerObject));
            if ((oi.GetResourceState() == null))
            {
                return 0;
            }
            return oi.GetResourceState().GetNextCapacity();
        }
        
        /// <summary>
        /// "Capacity.Average" is flagged IsStatisticFunction, like the other averages, minima,
        /// maxima and totals, the scheduled utilization and the two cost functions here. Returns 0
        /// without a resource state.
        /// </summary>
        [ElementFunctionAttribute("Capacity.Average", IsResourceFunction=true, IsStatisticFunction=true)]
        public static double GetAverageCapacity(ElementRunSpace _ownerObject, IRunSpaceContext context)
        {
            ObjectRunSpace oi = ((ObjectRunSpace)(_ownerObject));
            if ((oi.GetResourceState() == null))
            {
                return 0;
            }
            return oi.GetResourceState().GetAverageCapacity();
        }
        
        /// <summary>
        /// "Capacity.Minimum" comes from GetMinimumCapacity. Without a resource state it returns 0,
        /// which reads the same as a minimum of zero.
        /// </summary>
        [ElementFunctionAttribute("Capacity.Minimum", IsResourceFunction=true, IsStatisticFunction=true)]
        public static double GetMinimumCapacity(ElementRunSpace _ownerObject, IRunSpaceContext context)
        {
            ObjectRunSpace oi = ((ObjectRunSpace)(_ownerObject));
            if ((oi.GetResourceState() == null))
            {
                return 0;
            }
            return oi.GetResourceState().GetMinimumCapacity();
        }
        
        /// <summary>
        /// "Capacity.Maximum" comes from GetMaximumCapacity; 0 without a resource state.
        /// </summary>
        [ElementFunctionAttribute("Capacity.Maximum", IsResourceFunction=true, IsStatisticFunction=true)]
        public static double GetMaximumCapacity(ElementRunSpace _ownerObject, IRunSpaceContext context)
        {
            ObjectRunSpace oi = ((ObjectRunSpace)(_ownerObject));
            if ((oi.GetResourceState() == null))
            {
                return 0;
            }
            return oi.GetResourceState().GetMaximumCapacity();
        }
        
        /// <summary>
        /// "Capacity.Allocated" gives the units the state reports as allocated now, from
        /// GetAllocated; 0 without a resource state.
        /// </summary>
        [ElementFunctionAttribute("Capacity.Allocated", IsResourceFunction=true)]
        public static double Capacity_NumberAllocated(ElementRunSpace _ownerObject, IRunSpaceContext context)
        {
            ObjectRunSpace oi = ((ObjectRunSpace)(_ownerObject));
            if ((oi.GetResourceState() == null))
            {
                return 0;
            }
            return oi.GetResourceState().GetAllocated();
        }
        
        /// <summary>
        /// "Capacity.AllocatedTo" takes one argument, named owner in the attribute, read from
        /// _personalProperties[0]. An argument that is not an ObjectRunSpace element becomes null
        /// through the as cast and yields 0, as does a missing resource state.
        /// </summary>
        [ElementFunctionAttribute("Capacity.AllocatedTo", new String[] {
                "owner"}, IsResourceFunction=true)]
        public static double Capacity_NumberAllocatedTo(ElementRunSpace _ownerObject, IRunSpaceContext context, ExpressionValue[] _personalProperties)
        {
            ObjectRunSpace oi = ((ObjectRunSpace)(_ownerObject));
            ObjectRunSpace localOwner = (_personalProperties[0].GetElement() as ObjectRunSpace);
            if (((localOwner == null) 
                        || (oi.GetResourceState() == null)))
            {
                return 0;
            }
            // Unlike the other capacity functions, the count comes from
            // SeizureQueries.TotalUnitsFor over the owner's SeizeRecordsView rather than from the
            // resource state. The state must still exist to get here.
            return SeizureQueries.TotalUnitsFor(oi, localOwner.SeizeRecordsView);
        }
        
        /// <summary>
        /// "Capacity.Allocated.Average" comes from the state's GetAverageAllocated; 0 without a
        /// resource state.
        /// </summary>
        [ElementFunctionAttribute("Capacity.Allocated.Average", IsResourceFunction=true, IsStatisticFunction=true)]
        public static double Capacity_NumberAllocatedAverage(ElementRunSpace _ownerObject, IRunSpaceContext context)
        {
            ObjectRunSpace oi = ((ObjectRunSpace)(_ownerObject));
            if ((oi.GetResourceState() == null))
            {
                return 0;
            }
            return oi.GetResourceState().GetAverageAllocated();
        }
        
        /// <summary>
        /// "Capacity.Allocated.Minimum" comes from GetMinimumAllocated; 0 without a resource state.
        /// </summary>
        [ElementFunctionAttribute("Capacity.Allocated.Minimum", IsResourceFunction=true, IsStatisticFunction=true)]
        public static double Capacity_NumberAllocatedMinimum(ElementRunSpace _ownerObject, IRunSpaceContext context)
        {
            ObjectRunSpace oi = ((ObjectRunSpace)(_ownerObject));
            if ((oi.GetResourceState() == null))
            {
                return 0;
            }
            return oi.GetResourceState().GetMinimumAllocated();
        }
        
        /// <summary>
        /// "Capacity.Allocated.Maximum" comes from GetMaximumAllocated; 0 without a resource state.
        /// </summary>
        [ElementFunctionAttribute("Capacity.Allocated.Maximum", IsResourceFunction=true, IsStatisticFunction=true)]
        public static double Capacity_NumberAllocatedMaximum(ElementRunSpace _ownerObject, IRunSpaceContext context)
        {
            ObjectRunSpace oi = ((ObjectRunSpace)(_ownerObject));
            if ((oi.GetResourceState() == null))
            {
                return 0;
            }
            return oi.GetResourceState().GetMaximumAllocated();
        }
        
        /// <summary>
        /// "Capacity.Allocated.Total" comes from GetTotalAllocated; 0 without a resource state.
        /// </summary>
        [ElementFunctionAttribute("Capacity.Allocated.Total", IsResourceFunction=true, IsStatisticFunction=true)]
        public static double Capacity_NumberAllocatedTotal(ElementRunSpace _ownerObject, IRunSpaceContext context)
        {
            ObjectRunSpace oi = ((ObjectRunSpace)(_ownerObject));
            if ((oi.GetResourceState() == null))
            {
                return 0;
            }
            return oi.GetResourceState().GetTotalAllocated();
        }
        
        /// <summary>
        /// "Capacity.Remaining" comes from GetRemaining; 0 without a resource state.
        /// </summary>
        [ElementFunctionAttribute("Capacity.Remaining", IsResourceFunction=true)]
        public static double Capacity_NumberRemaining(ElementRunSpace _ownerObject, IRunSpaceContext context)
        {
            ObjectRunSpace oi = ((ObjectRunSpace)(_ownerObject));
            if ((oi.GetResourceState() == null))
            {
                return 0;
            }
            return oi.GetResourceState().GetRemaining();
        }
        
        /// <summary>
        /// "Capacity.Utilized" comes from GetUtilized and, unlike its average, minimum and maximum,
        /// is not flagged IsStatisticFunction; 0 without a resource state.
        /// </summary>
        [ElementFunctionAttribute("Capacity.Utilized", IsResourceFunction=true)]
        public static double Capacity_NumberUtilized(ElementRunSpace _ownerObject, IRunSpaceContext context)
        {
            ObjectRunSpace oi = ((ObjectRunSpace)(_ownerObject));
            if ((oi.GetResourceState() == null))
            {
                return 0;
            }
            return oi.GetResourceState().GetUtilized();
        }
        
        /// <summary>
        /// "Capacity.Utilized.Average" comes from GetAverageUtilized; 0 without a resource state.
        /// </summary>
        [ElementFunctionAttribute("Capacity.Utilized.Average", IsResourceFunction=true, IsStatisticFunction=true)]
        public static double Capacity_NumberUtilizedAverage(ElementRunSpace _ownerObject, IRunSpaceContext context)
        {
            ObjectRunSpace oi = ((ObjectRunSpace)(_ownerObject));
            if ((oi.GetResourceState() == null))
            {
                return 0;
            }
            return oi.GetResourceState().GetAverageUtilized();
        }
        
        /// <summary>
        /// "Capacity.Utilized.Minimum" comes from GetMinimumUtilized; 0 without a resource state.
        /// </summary>
        [ElementFunctionAttribute("Capacity.Utilized.Minimum", IsResourceFunction=true, IsStatisticFunction=true)]
        public static double Capacity_NumberUtilizedMinimum(ElementRunSpace _ownerObject, IRunSpaceContext context)
        {
            ObjectRunSpace oi = ((ObjectRunSpace)(_ownerObject));
            if ((oi.GetResourceState() == null))
            {
                return 0;
            }
            return oi.GetResourceState().GetMinimumUtilized();
        }
        
        /// <summary>
        /// "Capacity.Utilized.Maximum" comes from GetMaximumUtilized; 0 without a resource state.
        /// </summary>
        [ElementFunctionAttribute("Capacity.Utilized.Maximum", IsResourceFunction=true, IsStatisticFunction=true)]
        public static double Capacity_NumberUtilizedMaximum(ElementRunSpace _ownerObject, IRunSpaceContext context)
        {
            ObjectRunSpace oi = ((ObjectRunSpace)(_ownerObject));
            if ((oi.GetResourceState() == null))
            {
                return 0;
            }
            return oi.GetResourceState().GetMaximumUtilized();
        }
        
        /// <summary>
        /// "Capacity.ScheduledUtilization" comes from the state's GetScheduledUtilization; 0
        /// without a resource state.
        /// </summary>
        [ElementFunctionAttribute("Capacity.ScheduledUtilization", IsResourceFunction=true, IsStatisticFunction=true)]
        public static double GetScheduledUtilization(ElementRunSpace _ownerObject, IRunSpaceContext context)
        {
            ObjectRunSpace oi = ((ObjectRunSpace)(_ownerObject));
            if ((oi.GetResourceState() == null))
            {
                return 0;
            }
            return oi.GetResourceState().GetScheduledUtilization();
        }
        
        /// <summary>
        /// "Capacity.IdleCost" is tagged UnitType.Currency, so the value is a currency amount; 0
        /// without a resource state.
        /// </summary>
        [ElementFunctionAttribute("Capacity.IdleCost", IsResourceFunction=true, IsStatisticFunction=true, UnitType=UnitType.Currency)]
        public static double GetCapacityIdleCost(ElementRunSpace _ownerObject, IRunSpaceContext context)
        {
            ObjectRunSpace oi = ((ObjectRunSpace)(_ownerObject));
            if ((oi.GetResourceState() == null))
            {
                return 0;
            }
            return oi.GetResourceState().GetIdleCost();
        }
        
        /// <summary>
        /// "Capacity.UsageCostCharged" is also tagged as currency; 0 without a resource state.
        /// </summary>
        [ElementFunctionAttribute("Capacity.UsageCostCharged", IsResourceFunction=true, IsStatisticFunction=true, UnitType=UnitType.Currency)]
        public static double GetUsageCostCharged(ElementRunSpace _ownerObject, IRunSpaceContext context)
        {
            ObjectRunSpace oi = ((ObjectRunSpace)(_ownerObject));
            if ((oi.GetResourceState() == null))
            {
                return 0;
            }
            return oi.GetResourceState().GetUsageCostCharged();
        }
        
        /// <summary>
        /// "Capacity.TimeOfLastChange" is tagged UnitType.Time. With no resource state, this and
        /// the three time functions below return NaN instead of 0, so the missing case can't be
        /// confused with time zero.
        /// </summary>
        [ElementFunctionAttribute("Capacity.TimeOfLastChange", IsResourceFunction=true, UnitType=UnitType.Time)]
        public static double GetCapacityTimeOfLastChange(ElementRunSpace _ownerObject, IRunSpaceContext context)
        {
            ObjectRunSpace oi = ((ObjectRunSpace)(_ownerObject));
            if ((oi.GetResourceState() == null))
            {
                return double.NaN;
            }
            return oi.GetResourceState().GetTimeOfLastChange();
        }
        
        /// <summary>
        /// "Capacity.TimeOfNextChange" comes from the state; NaN without one.
        /// </summary>
        [ElementFunctionAttribute("Capacity.TimeOfNextChange", IsResourceFunction=true, UnitType=UnitType.Time)]
        public static double GetCapacityTimeOfNextChange(ElementRunSpace _ownerObject, IRunSpaceContext context)
        {
            ObjectRunSpace oi = ((ObjectRunSpace)(_ownerObject));
            if ((oi.GetResourceState() == null))
            {
                return double.NaN;
            }
            return oi.GetResourceState().GetTimeOfNextChange();
        }
        
        /// <summary>
        /// "Capacity.TimeSinceLastChange" comes from the state; NaN without one.
        /// </summary>
        [ElementFunctionAttribute("Capacity.TimeSinceLastChange", IsResourceFunction=true, UnitType=UnitType.Time)]
        public static double GetCapacityTimeSinceLastChange(ElementRunSpace _ownerObject, IRunSpaceContext context)
        {
            ObjectRunSpace oi = ((ObjectRunSpace)(_ownerObject));
            if ((oi.GetResourceState() == null))
            {
                return double.NaN;
            }
            return oi.GetResourceState().GetTimeSinceLastChange();
        }
        
        /// <summary>
        /// "Capacity.TimeUntilNextChange" comes from the state; NaN without one.
        /// </summary>
        [ElementFunctionAttribute("Capacity.TimeUntilNextChange", IsResourceFunction=true, UnitType=UnitType.Time)]
        public static double GetCapacityTimeUntilNextChange(ElementRunSpace _ownerObject, IRunSpaceContext context)
        {
            ObjectRunSpace oi = ((ObjectRunSpace)(_ownerObject));
            if ((oi.GetResourceState() == null))
            {
                return double.NaN;
            }
            return oi.GetResourceState().GetTimeUntilNextChange();
        }
        
        /// <summary>
        /// "Capacity.Reserved" comes from GetReserved; 0 without a resource state.
        /// </summary>
        [ElementFunctionAttribute("Capacity.Reserved", IsResourceFunction=true)]
        public static double Capacity_NumberReserved(ElementRunSpace _ownerObject, IRunSpaceContext context)
        {
            ObjectRunSpace oi = ((ObjectRunSpace)(_ownerObject));
            if ((oi.GetResourceState() == null))
            {
                return 0;
            }
            return oi.GetResourceState().GetReserved();
        }
        
        /// <summary>
        /// "Capacity.ReservedTo" gives the reserved units for one owner argument. It asks the
        /// resource state through GetReservedTo, rather than going through the owner's seize
        /// records as Capacity.AllocatedTo does. The owner run space here is taken with an as cast
        /// instead of a direct cast. A non-object argument or a missing state gives 0.
        /// </summary>
        [ElementFunctionAttribute("Capacity.ReservedTo", new String[] {
                "owner"}, IsResourceFunction=true)]
        public static double Capacity_NumberReservedTo(ElementRunSpace _ownerObject, IRunSpaceContext context, ExpressionValue[] _personalProperties)
        {
            ObjectRunSpace oi = (_ownerObject as ObjectRunSpace);
            ObjectRunSpace localOwner = (_personalProperties[0].GetElement() as ObjectRunSpace);
            if (((localOwner == null) 
                        || (oi.GetResourceState() == null)))
            {
                return 0;
            }
            return oi.GetResourceState().GetReservedTo(localOwner);
        }
#endregion
#endregion
#region ResourceOwners
#region Functions
        /// <summary>
        /// The bare "ResourceOwners" name, which also carries a FunctionNamespaceAttribute, returns
        /// the same count as "ResourceOwners.NumberItems" by delegating to it.
        /// </summary>
        [FunctionNamespaceAttribute("ResourceOwners", 9)]
        [ElementFunctionAttribute("ResourceOwners", IsResourceFunction=true)]
        public static double ResourceOwners_NumItems(ElementRunSpace _ownerObject, IRunSpaceContext context)
        {
            return FacilityModel.ResourceOwners_NumberItems(_ownerObject, context);
        }
        
        [ElementFunctionAttribute("ResourceOwners.NumberItems", IsResourceFunction=true)]
        public static double ResourceOwners_NumberItems(ElementRunSpace _ownerObject, IRunSpaceContext context)
        {
            ObjectRunSpace oi = ((ObjectRunSpace)(_ownerObject));
            if ((oi.GetResourceState() == null))
            {
                return 0;
            }
            // Number of entries in the state's owner list; 0 without a resource state.
            return oi.GetResourceState().GetOwners().Count;
        }
        
        /// <summary>
        /// "ResourceOwners.FirstItem" returns the element given by SeizedResource() on owner entry
        /// 0, cast to ElementRunSpace and converted to an ExpressionValue. An empty list or a
        /// missing state returns ExpressionValue.ElementReferenceValue instead.
        /// </summary>
        [ElementFunctionAttribute("ResourceOwners.FirstItem", IsResourceFunction=true, ElementReferenceReturnType=typeof(FacilityModel))]
        public static ExpressionValue ResourceOwners_FirstItem(ElementRunSpace _ownerObject, IRunSpaceContext context)
        {
            ObjectRunSpace oi = ((ObjectRunSpace)(_ownerObject));
            if (((oi.GetResourceState() != null) 
                        && (oi.GetResourceState().GetOwners().Count > 0)))
            {
                // GetOwners() is fetched again for the read rather than kept from the check above;
                // the list is indexed from 0.
                return ((ExpressionValue)((ElementRunSpace)(oi.GetResourceState().GetOwners()[0].SeizedResource())));
            }
            return ExpressionValue.ElementReferenceValue;
        }
        
        [ElementFunctionAttribute("ResourceOwners.LastItem", IsResourceFunction=true, ElementReferenceReturnType=typeof(FacilityModel))]
        public static ExpressionValue ResourceOwners_LastItem(ElementRunSpace _ownerObject, IRunSpaceContext context)
        {
            ObjectRunSpace oi = ((ObjectRunSpace)(_ownerObject));
            if (((oi.GetResourceState() != null) 
                        && (oi.GetResourceState().GetOwners().Count > 0)))
            {
                // Count - 1 is the last entry's 0-based index; with one owner that is entry 0.
                return ((ExpressionValue)((ElementRunSpace)(oi.GetResourceState().GetOwners()[(oi.GetResourceState().GetOwners().Count - 1)].SeizedResource())));
            }
            return ExpressionValue.ElementReferenceValue;
        }
        
        /// <summary>
        /// "ResourceOwners.ItemAtIndex" takes a 1-based index. With 3 owners, index 1 returns entry
        /// 0 and index 3 returns entry 2; index 0, index 4 or a missing state is out of range. Out
        /// of range either throws an ExpressionException or returns
        /// ExpressionValue.ElementReferenceValue. Which one depends on ReportsIndexErrors() of the
        /// owner's own run-space context, not the context parameter.
        /// </summary>
        [ElementFunctionAttribute("ResourceOwners.ItemAtIndex", new String[] {
                "index"}, IsResourceFunction=true, ElementReferenceReturnType=typeof(FacilityModel))]
        public static ExpressionValue ResourceOwners_ItemAtIndex(ElementRunSpace _ownerObject, IRunSpaceContext context, ExpressionValue[] _personalProperties)
        {
            ObjectRunSpace oi = ((ObjectRunSpace)(_ownerObject));
            // The cast truncates toward zero: 2.9 becomes 2, and -0.5 becomes 0, which then fails
            // the iInt < 1 test.
            int iInt = ((int)(_personalProperties[0].GetNumber()));
            if (((oi.GetResourceState() == null) 
                        || ((oi.GetResourceState().GetOwners().Count < iInt) 
                        || (iInt < 1))))
            {
                if (((ElementRunSpace)oi).GetRunSpaceContext().ReportsIndexErrors())
                {
                    // The message is the resource index-out-of-range text with this function's
                    // name filled in.
                    throw new ExpressionException(String.Format(ResourceStrings.IndexOutOfRangeMessage(), "ResourceOwners.ItemAtIndex"));
                }
                return ExpressionValue.ElementReferenceValue;
            }
            // Subtracting 1 maps the caller's 1-based index to the list's 0-based position.
            return ((ExpressionValue)((ElementRunSpace)(oi.GetResourceState().GetOwners()[(iInt - 1)].SeizedResource())));
        }
        
        /// <summary>
        /// "ResourceOwners.IndexOfItem" gives the 1-based position of the owner argument in the
        /// state's owner list, from SeizureQueries.IndexOfSeizedResource plus 1. A null owner or a
        /// missing state returns 0. ResourceOwners.Contains treats a negative index as absent, so
        /// an index of -1 also comes out as 0 here.
        /// </summary>
        [ElementFunctionAttribute("ResourceOwners.IndexOfItem", new String[] {
                "owner"}, IsResourceFunction=true)]
        public static double ResourceOwners_IndexOfItem(ElementRunSpace _ownerObject, IRunSpaceContext context, ExpressionValue[] _personalProperties)
        {
            ObjectRunSpace oi = ((ObjectRunSpace)(_ownerObject));
            ObjectRunSpace localOwner = (_personalProperties[0].GetElement() as ObjectRunSpace);
            if (((localOwner == null) 
                        || (oi.GetResourceState() == null)))
            {
                return 0;
            }
            return (SeizureQueries.IndexOfSeizedResource(localOwner, oi.GetResourceState().GetOwners()) + 1);
        }
        
        /// <summary>
        /// "ResourceOwners.Contains" returns 1 when IndexOfSeizedResource finds the owner in the
        /// state's owner list (index 0 or above). Otherwise it returns 0, including for a
        /// non-object argument or a missing state.
        /// </summary>
        [ElementFunctionAttribute("ResourceOwners.Contains", new String[] {
                "owner"}, IsResourceFunction=true)]
        public static double ResourceOwners_Contains(ElementRunSpace _ownerObject, IRunSpaceContext context, ExpressionValue[] _personalProperties)
        {
            ObjectRunSpace oi = ((ObjectRunSpace)(_ownerObject));
            ObjectRunSpace localOwner = (_personalProperties[0].GetElement() as ObjectRunSpace);
            if (((localOwner == null) 
                        || ((oi.GetResourceState() == null) 
                        || (SeizureQueries.IndexOfSeizedResource(localOwner, oi.GetResourceState().GetOwners()) < 0))))
            {
                return 0;
            }
            return 1;
        }
        
        /// <summary>
        /// "ResourceOwners.AllProcessingSuspended" returns 1 only if there is at least one owner
        /// entry and every entry passes a check. An entry passes if the entity queue of its
        /// SeizedResource() holds a token that IsActive(), or a token whose associated object
        /// IsRoot() while the context does not IgnoresParentSuspension(). The first entry that
        /// fails returns 0, as do an empty owner list and a missing state. Example: two entries,
        /// the first queue holding an active token and the second queue empty, gives 0.
        /// </summary>
        [ElementFunctionAttribute("ResourceOwners.AllProcessingSuspended", IsResourceFunction=true)]
        public static double ResourceOwners_AllProcessingSuspended(ElementRunSpace _ownerObject, IRunSpaceContext context)
        {
            ObjectRunSpace oi = ((ObjectRunSpace)(_ownerObject));
            if (((oi.GetResourceState() != null) 
                        && (oi.GetResourceState().GetOwners().Count > 0)))
            {
                // The using blocks dispose both item enumerators, including when a return leaves
                // them early.
                using (ReadOnlyList<ResourceSeizure>.ItemEnumerator enumerator = oi.GetResourceState().GetOwners().GetItemEnumerator())
                {
                    while (enumerator.MoveNext())
                    {
                        ResourceSeizure currentAssigned = enumerator.Current;
                        Boolean check1 = false;
                        using (ReadOnlyList<TokenRunSpace>.ItemEnumerator enumerator2 = currentAssigned.SeizedResource().EntityQueueView.GetItemEnumerator())
                        {
                            while (enumerator2.MoveNext())
                            {
                                TokenRunSpace currentAssignment = enumerator2.Current;
                                // The IgnoresParentSuspension flag comes from the run-space
                                // context of oi, the resource object, not from the token's own.
                                if ((currentAssignment.IsActive() 
                                            || (((ElementRunSpace)currentAssignment.GetAssociatedObject()).IsRoot() && (((ElementRunSpace)oi).GetRunSpaceContext().IgnoresParentSuspension() == false))))
                                {
                                    check1 = true;
                                    // One matching token is enough for this entry, so the scan of
                                    // its queue stops here.
                                    break;
                                }
                            }
                        }
                        if ((check1 == false))
                        {
                            // One entry without a matching token decides the result; the remaining
                            // entries are not examined.
                            return 0;
                        }
                    }
                }
                // Reached only after every entry had a matching token.
                return 1;
            }
            return 0;
        }
#endregion
#endregion
#region ReservationOwners
#region Functions
        /// <summary>
        /// Follows the same pattern as ResourceOwners, but the ReservationOwners functions read the
        /// state's GetReservationOwners() list; this bare name delegates to NumberItems.
        /// </summary>
        [FunctionNamespaceAttribute("ReservationOwners", 9)]
        [ElementFunctionAttribute("ReservationOwners", IsResourceFunction=true)]
        public static double ReservationOwners_NumItems(ElementRunSpace _ownerObject, IRunSpaceContext context)
        {
            return FacilityModel.ReservationOwners_NumberItems(_ownerObject, context);
        }
        
        [ElementFunctionAttribute("ReservationOwners.NumberItems", IsResourceFunction=true)]
        public static double ReservationOwners_NumberItems(ElementRunSpace _ownerObject, IRunSpaceContext context)
        {
            ObjectRunSpace oi = ((ObjectRunSpace)(_ownerObject));
            if ((oi.GetResourceState() == null))
            {
                return 0;
            }
            // Count of reservation owners; 0 without a resource state.
            return oi.GetResourceState().GetReservationOwners().Count;
        }
        
        /// <summary>
        /// "ReservationOwners.FirstItem" returns SeizedResource() of the first reservation-owner
        /// entry, or ExpressionValue.ElementReferenceValue when the list is empty or there is no
        /// state.
        /// </summary>
        [ElementFunctionAttribute("ReservationOwners.FirstItem", IsResourceFunction=true, ElementReferenceReturnType=typeof(FacilityModel))]
        public static ExpressionValue ReservationOwners_FirstItem(ElementRunSpace _ownerObject, IRunSpaceContext context)
        {
            ObjectRunSpace oi = ((ObjectRunSpace)(_ownerObject));
            if (((oi.GetResourceState() != null) 
                        && (oi.GetResourceState().GetReservationOwners().Count > 0)))
            {
                return ((ExpressionValue)((ElementRunSpace)(oi.GetResourceState().GetReservationOwners()[0].SeizedResource())));
            }
            return ExpressionValue.ElementReferenceValue;
        }
        
        /// <summary>
        /// "ReservationOwners.LastItem" returns entry Count - 1, guarded by the Count &gt; 0 check,
        /// with the same fallback as FirstItem.
        /// </summary>
        [ElementFunctionAttribute("ReservationOwners.LastItem", IsResourceFunction=true, ElementReferenceReturnType=typeof(FacilityModel))]
        public static ExpressionValue ReservationOwners_LastItem(ElementRunSpace _ownerObject, IRunSpaceContext context)
        {
            ObjectRunSpace oi = ((ObjectRunSpace)(_ownerObject));
            if (((oi.GetResourceState() != null) 
                        && (oi.GetResourceState().GetReservationOwners().Count > 0)))
            {
                return ((ExpressionValue)((ElementRunSpace)(oi.GetResourceState().GetReservationOwners()[(oi.GetResourceState().GetReservationOwners().Count - 1)].SeizedResource())));
            }
            return ExpressionValue.ElementReferenceValue;
        }
        
        /// <summary>
        /// "ReservationOwners.ItemAtIndex" follows the same 1-based rules as
        /// ResourceOwners.ItemAtIndex. With 2 reservation owners, index 2 returns entry 1. Index 3
        /// either throws or returns ExpressionValue.ElementReferenceValue, depending on
        /// ReportsIndexErrors() on the owner's context.
        /// </summary>
        [ElementFunctionAttribute("ReservationOwners.ItemAtIndex", new String[] {
                "index"}, IsResourceFunction=true, ElementReferenceReturnType=typeof(FacilityModel))]
        public static ExpressionValue ReservationOwners_ItemAtIndex(ElementRunSpace _ownerObject, IRunSpaceContext context, ExpressionValue[] _personalProperties)
        {
            ObjectRunSpace oi = ((ObjectRunSpace)(_ownerObject));
            // Truncating cast, as in ResourceOwners.ItemAtIndex: 1.9 becomes 1.
            int iInt = ((int)(_personalProperties[0].GetNumber()));
            if (((oi.GetResourceState() == null) 
                        || ((oi.GetResourceState().GetReservationOwners().Count < iInt) 
                        || (iInt < 1))))
            {
                if (((ElementRunSpace)oi).GetRunSpaceContext().ReportsIndexErrors())
                {
                    throw new ExpressionException(String.Format(ResourceStrings.IndexOutOfRangeMessage(), "ReservationOwners.ItemAtIndex"));
                }
                return ExpressionValue.ElementReferenceValue;
            }
            return ((ExpressionValue)((ElementRunSpace)(oi.GetResourceState().GetReservationOwners()[(iInt - 1)].SeizedResource())));
        }
        
        /// <summary>
        /// "ReservationOwners.IndexOfItem" differs from ResourceOwners.IndexOfItem: the lookup is
        /// done by the resource state's IndexOfReservationOwner. Adding 1 makes the position
        /// 1-based, and ReservationOwners.Contains reads a negative index as absent.
        /// </summary>
        [ElementFunctionAttribute("ReservationOwners.IndexOfItem", new String[] {
                "owner"}, IsResourceFunction=true)]
        public static double ReservationOwners_IndexOfItem(ElementRunSpace _ownerObject, IRunSpaceContext context, ExpressionValue[] _personalProperties)
        {
            ObjectRunSpace oi = ((ObjectRunSpace)(_ownerObject));
            ObjectRunSpace localOwner = (_personalProperties[0].GetElement() as ObjectRunSpace);
            if (((localOwner == null) 
                        || (oi.GetResourceState() == null)))
            {
                return 0;
            }
            return (oi.GetResourceState().IndexOfReservationOwner(localOwner) + 1);
        }
        
        /// <summary>
        /// "ReservationOwners.Contains" returns 1 when IndexOfReservationOwner returns 0 or more.
        /// Otherwise it returns 0, including for a non-object argument or a missing state.
        /// </summary>
        [ElementFunctionAttribute("ReservationOwners.Contains", new String[] {
                "owner"}, IsResourceFunction=true)]
        public static double ReservationOwners_Contains(ElementRunSpace _ownerObject, IRunSpaceContext context, ExpressionValue[] _personalProperties)
        {
            ObjectRunSpace oi = ((ObjectRunSpace)(_ownerObject));
            ObjectRunSpace localOwner = (_personalProperties[0].GetElement() as ObjectRunSpace);
            if (((localOwner == null) 
                        || ((oi.GetResourceState() == null) 
                        || (oi.GetResourceState().IndexOfReservationOwner(localOwner) < 0))))
            {
                return 0;
            }
            return 1;
        }
#endregion
#endregion
#region Properties
#region Functions
        /// <summary>
        /// "ID" returns IsReportable() of the owner object. It has no resource-state check and no
        /// IsResourceFunction flag, but still casts the owner directly to ObjectRunSpace.
        /// </summary>
        [ElementFunctionAttribute("ID")]
        public static double GetId(ElementRunSpace _ownerObject, IRunSpaceContext context)
        {
            return ((ObjectRunSpace)(_ownerObject)).IsReportable();
        }
#endregion
#endregion
#region SeizedResources
#region Functions
        /// <summary>
        /// "SeizedResources" and "SeizedResources.NumberItems" count the object's own seize
        /// records, not the resource state, and neither is flagged IsResourceFunction. The bare
        /// name delegates to NumberItems.
        /// </summary>
        [FunctionNamespaceAttribute("SeizedResources", 7)]
        [ElementFunctionAttribute("SeizedResources")]
        public static double SeizedResources_NumItems(ElementRunSpace _ownerObject, IRunSpaceContext context)
        {
            return FacilityModel.SeizedResources_NumberItems(_ownerObject, context);
        }
        
        [ElementFunctionAttribute("SeizedResources.NumberItems")]
        public static double SeizedResources_NumberItems(ElementRunSpace _ownerObject, IRunSpaceContext context)
        {
            ObjectRunSpace oi = ((ObjectRunSpace)(_ownerObject));
            // An object whose SeizeRecordsView is null reports 0 seized resources.
            if ((oi.SeizeRecordsView == null))
            {
                return 0;
            }
            return oi.SeizeRecordsView.Count;
        }
#endregion
#endregion
    }
}
