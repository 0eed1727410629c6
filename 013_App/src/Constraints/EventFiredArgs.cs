/*
 * Carries the data of one firing from EventTrigger.Fire to the trigger's handler. It holds the
 * firing ElementEvent, the EventTrigger itself, the associated, context and parent run spaces, the
 * table and a position. Every field is readonly, set once in the constructor and exposed through
 * getter methods, so a handler cannot repoint any of them.
 */
using System;
using App.Facility;
using App.Tables;
//////////////////////////////////////////////////////////////////////////////////////////////////////////
namespace Constraints
{
    internal class EventFiredArgs : EventArgs
    {
        /// <summary>
        /// The event that fired; Fire also passes this same object as the handler's sender.
        /// </summary>
        private readonly ElementEvent trigger;
        /// <summary>
        /// The EventTrigger that raised this firing, which lets a handler read its counter or index
        /// or call Disable.
        /// </summary>
        private readonly EventTrigger subscriber;
        private readonly ObjectRunSpace associatedRunSpace;
        private readonly ObjectRunSpace contextRunSpace;
        /// <summary>
        /// The table passed to Fire, exposed through TableRowReferences.
        /// </summary>
        private readonly Table2 tableRowReferences;
        private readonly ObjectRunSpace parentRunSpace;
        /// <summary>
        /// The position argument given to Fire, which is not the trigger's own index.
        /// </summary>
        private readonly int index;
        //////////////////////////////////////////////////////////////////////////////////////////
        public EventFiredArgs(ElementEvent trigger, EventTrigger subscriber, ObjectRunSpace associatedRunSpace, ObjectRunSpace contextRunSpace, Table2 table, ObjectRunSpace parentRunSpace, int index)
        {
            this.trigger = trigger;
            this.subscriber = subscriber;
            // Run-space arguments are stored exactly as given to Fire and may be null. Fire
            // substitutes its own fallbacks only when it evaluates the condition, not here.
            this.associatedRunSpace = associatedRunSpace;
            this.contextRunSpace = contextRunSpace;
            tableRowReferences = table;
            this.parentRunSpace = parentRunSpace;
            this.index = index;
        }
        //////////////////////////////////////////////////////////////////////////////////////////
        public ElementEvent Trigger()
        {
            return trigger;
        }
        //////////////////////////////////////////////////////////////////////////////////////////
        public EventTrigger Subscriber()
        {
            return subscriber;
        }
        //////////////////////////////////////////////////////////////////////////////////////////
        public ObjectRunSpace AssociatedRunSpace()
        {
            return associatedRunSpace;
        }
        //////////////////////////////////////////////////////////////////////////////////////////
        public ObjectRunSpace ContextRunSpace()
        {
            return contextRunSpace;
        }
        //////////////////////////////////////////////////////////////////////////////////////////
        public Table2 TableRowReferences()
        {
            return tableRowReferences;
        }
        //////////////////////////////////////////////////////////////////////////////////////////
        public ObjectRunSpace ParentRunSpace()
        {
            return parentRunSpace;
        }
        //////////////////////////////////////////////////////////////////////////////////////////
        public int Index()
        {
            return index;
        }
    }
}
