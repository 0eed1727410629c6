/*
 * Ties a routing group to an element event for the lifetime of the subscription. The constructor
 * subscribes with the trigger condition, its definer and the token id, and each time the event
 * fires the group's queue watch is activated. Dispose unsubscribes the group and drops both
 * references, so Owner and Trigger return null afterwards.
 */
using System;
using App.Storage;
using Constraints;
using App.Bindings;
using App.Definitions;

namespace Containers
{
    internal class TriggerSubscription : IDisposable
    {
        private RouterRunSpace owner;
        private ElementEvent trigger;

        public TriggerSubscription(RouterRunSpace associatedObject, ElementEvent jobContext, ResolvedSlot<ExpressionProperty> triggerConditionPropertyInstance, TableSource triggerConditionDefiner, int globalTokenId)
        {
            this.SetOwner(associatedObject);
            this.SetTrigger(jobContext);
            Trigger().Subscribe(associatedObject, triggerConditionPropertyInstance, triggerConditionDefiner, globalTokenId,
                new EventHandler<EventFiredArgs>(OnTriggerFired), false);
        }

        public RouterRunSpace Owner()
        {
            return owner;
        }

        private void SetOwner(RouterRunSpace value)
        {
            owner = value;
        }

        public ElementEvent Trigger()
        {
            return trigger;
        }

        private void SetTrigger(ElementEvent value)
        {
            trigger = value;
        }

        private void OnTriggerFired(object sender, EventFiredArgs e)
        {
            Owner().ActivateQueueWatch();
        }

        public void Dispose()
        {
            // Unsubscribing reads Owner() and Trigger(), so it has to run before both are cleared.
            Trigger().UnsubscribeFor(Owner());
            SetOwner(null);
            SetTrigger(null);
        }
    }
}
