namespace App.Support
{
    using System;
    using System.Collections.Generic;
    using GalteZa;
    using App.Elements;
    using App.FunctionBases;

    /// <summary>
    /// Ordered event definitions of a model. Each event's ownerLink points back at the collection
    /// that holds it, and the owning model (CkY) is told of every insert, removal, move and
    /// replacement.
    /// </summary>
    internal class EventCollection
    : IEnumerable<EventDefinition>
    , IEventDefinitions
    , INamedDorvetecCollection<IEventDefinition>
    , IDorvetecCollection<IEventDefinition>
    , IEnumerable<IEventDefinition>
    {
        /// <summary>
        /// The model that owns these events.
        /// </summary>
        public ElementDefinitionBase CkY;

        /// <summary>
        /// The events in order.
        /// </summary>
        public readonly ObservableItemList Cky = new ObservableItemList();

        public EventCollection(ElementDefinitionBase model)
        {
            CkY = model;
        }

        public ElementDefinitionBase ReferencedChild => CkY;

        public int Count
        {
            get { return Cky.Count; }
        }

        public EventDefinition this[int index]
        {
            get { return Cky[index]; }
        }

        public EventDefinition A(int index) => this[index];

        public IEnumerator<EventDefinition> GetEnumerator()
        {
            return Cky.GetEnumerator();
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        IEnumerator<IEventDefinition> IEnumerable<IEventDefinition>.GetEnumerator()
        {
            foreach (EventDefinition eventDefinition in Cky)
            {
                yield return eventDefinition;
            }
        }

        IEventDefinition IDorvetecCollection<IEventDefinition>.this[int index]
        {
            get { return Cky[index]; }
        }

        IEventDefinition INamedDorvetecCollection<IEventDefinition>.this[string name]
        {
            get { return Find(name); }
        }

        /// <summary>
        /// The first event with this name (private events included), or null.
        /// </summary>
        public EventDefinition Find(string name)
        {
            foreach (EventDefinition eventDefinition in Cky)
            {
                if (global::Csv.NameComparer.a(eventDefinition.Name, name))
                {
                    return eventDefinition;
                }
            }
            return null;
        }

        /// <summary>
        /// Adds an event while the model defines its own schema (owned here) or takes in its
        /// base's (which stay the base's), but nobody is notified.
        /// </summary>
        public void Add(EventDefinition eventDefinition)
        {
            if (eventDefinition.ownerLink == null)
            {
                eventDefinition.ownerLink = this;
            }
            Cky.Add(eventDefinition);
        }

        /// <summary>
        /// Appends an event owned here and tells the model.
        /// </summary>
        public void AddEvent(EventDefinition eventDefinition)
        {
            eventDefinition.ownerLink = this;
            Insert(Cky.Count, eventDefinition);
        }

        /// <summary>
        /// Adds a new public event with this name; a name the model already has is refused.
        /// </summary>
        public IEventDefinition AddEvent(string Name)
        {
            if (Find(Name) != null)
            {
                throw new ArgumentException(string.Format("An event named '{0}' already exists.", Name), nameof(Name));
            }
            EventDefinition eventDefinition = new EventDefinition(Name, false);
            AddEvent(eventDefinition);
            return eventDefinition;
        }

        public void B(EventDefinition eventDefinition) => AddEvent(eventDefinition);

        public void A(int index, EventDefinition eventDefinition) => Insert(index, eventDefinition);

        public void b(EventDefinition eventDefinition) => Remove(eventDefinition);

        public void Insert(int index, EventDefinition eventDefinition)
        {
            if (eventDefinition.ownerLink == null)
            {
                eventDefinition.ownerLink = this;
            }
            Cky.Insert(index, eventDefinition);
            CkY.NotifyEventAdded(this, eventDefinition, index);
        }

        public void Remove(EventDefinition eventDefinition)
        {
            if (!Cky.Remove(eventDefinition))
            {
                return;
            }
            // Ownership is cleared only when it was this collection.
            if (eventDefinition.ownerLink == this)
            {
                eventDefinition.ownerLink = null;
            }
            CkY.NotifyEventRemoved(this, eventDefinition);
        }

        public void RemoveAt(int index)
        {
            Remove(Cky[index]);
        }

        public void Move(int fromIndex, int toIndex)
        {
            // Reading the item first throws for an out-of-range fromIndex before anything changes.
            EventDefinition eventDefinition = Cky[fromIndex];
            Cky.RemoveAt(fromIndex);
            Cky.Insert(toIndex, eventDefinition);
            CkY.NotifyEventMoved(this, eventDefinition, fromIndex, toIndex);
        }

        public void Replace(int index, EventDefinition eventDefinition)
        {
            EventDefinition previous = Cky[index];
            // Replacing an event with itself does nothing and sends no notification.
            if (previous == eventDefinition)
            {
                return;
            }
            if (eventDefinition.ownerLink == null)
            {
                eventDefinition.ownerLink = this;
            }
            Cky[index] = eventDefinition;
            CkY.NotifyEventReplaced(this, index, previous, eventDefinition);
        }
    }
}
