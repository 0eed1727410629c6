/*
 * Offers the names of an element's events, leaving out those whose definition is private.
 */
using System;
using System.Collections.Generic;
using App.Bindings;
using App.Elements;
using Constraints;

namespace App.Model
{
    /// <summary>
    /// Harvests the names of the non-private events of an element.
    /// </summary>
    internal class ReferenceNameHarvester : HarvesterBase
    {
        protected override String[] HarvestNamesFrom(Element current)
        {
            List<EventDefinitionBinding>? currentEvents = current.Events;
            // Private events are filtered out before the names are taken; the rest keep their
            // order.
            List<EventDefinitionBinding>? publicEvents = currentEvents.FindAll(binding => !binding.definition.IsPrivate());

            List<String> eventNames = publicEvents.ConvertAll(binding => binding.definition.Name);

            return eventNames.ToArray();
        }
    }
}
