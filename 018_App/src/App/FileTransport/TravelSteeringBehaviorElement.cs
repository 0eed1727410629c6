using System;

namespace App.Inventory
{
    internal class BehaviorRule : global::App.Tables.RulePropertyBase
    {
        internal BehaviorRule(global::App.Experimentation.TravelSteeringType provider, string name)
            : base(provider, name)
        {
        }

        public GalteZa.Extensions.ITravelSteeringBehavior CreateBehavior(GalteZa.Extensions.ITravelSteeringBehaviorCreationContext context)
        {
            // The 'as' cast yields null when the held object is not a TravelSteeringType, so
            // this call then throws NullReferenceException.
            return (this.definition as global::App.Experimentation.TravelSteeringType).CreateBehavior(this.propertyGroup, context);
        }

        [System.Runtime.CompilerServices.SpecialName]
        public System.Guid GetGuid()
        {
            return (this.definition as global::App.Experimentation.TravelSteeringType).UniqueId;
        }
    }
}
