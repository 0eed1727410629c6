using System.Collections.Generic;
using System.ComponentModel;
using AgentModel;
using App.Facility;

namespace App.ListViews
{
    /// <summary>
    /// The running instances of one agent definition, as the entity states grid shows them.
    /// Loading another definition replaces the rows; ClearAll also forgets the definition.
    /// </summary>
    internal class EntityBindingList : BindingList<ObjectRunSpace>
    {
        private AgentDefinition definition;

        /// <summary>
        /// The definition whose instances the list holds, or null when it is cleared.
        /// </summary>
        public AgentDefinition Definition => definition;

        /// <summary>
        /// Replaces the rows with the instances, raising one reset for the whole change.
        /// </summary>
        public void Load(AgentDefinition agentDefinition, IEnumerable<ObjectRunSpace> instances)
        {
            definition = agentDefinition;
            bool raise = RaiseListChangedEvents;
            RaiseListChangedEvents = false;
            try
            {
                ClearItems();
                foreach (ObjectRunSpace instance in instances)
                {
                    Add(instance);
                }
            }
            finally
            {
                RaiseListChangedEvents = raise;
            }
            ResetBindings();
        }

        public void ClearAll()
        {
            definition = null;
            Clear();
        }
    }
}
