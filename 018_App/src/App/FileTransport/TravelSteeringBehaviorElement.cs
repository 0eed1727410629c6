using System;

namespace App.FileTransport
{
    internal class TravelSteeringBehaviorElement : Rules.GridRuleBase
    {
        internal TravelSteeringBehaviorElement(Domain.ITravelSteeringProvider provider, string name)
            : base(provider, name)
        {
        }

        public GalteZa.Extensions.ITravelSteeringBehavior CreateTravelSteeringBehavior(GalteZa.Extensions.ITravelSteeringBehaviorCreationContext context)
        {
            // The 'as' cast yields null when the held object is not an ITravelSteeringProvider, so
            // this call then throws NullReferenceException.
            return (this.Cou as Domain.ITravelSteeringProvider).A(this.Cov, context);
        }

        [System.Runtime.CompilerServices.SpecialName]
        public new System.Guid GetOwner()
        {
            return (this.Cou as Domain.ITravelSteeringProvider).at();
        }
    }
}
