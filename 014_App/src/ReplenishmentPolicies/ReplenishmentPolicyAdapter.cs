using System;
using GalteZa;
using GalteZa.Extensions;
using GalteZa.Graphics;
using E=Dorvetec.DorvetecEnums;

namespace ReplenishmentPolicies
{
    internal class ReplenishmentPolicyAdapter : App.Validation.ValidatedItem
    {
        /// <summary>
        /// The model and name go unchanged to the base item.
        /// </summary>
        internal ReplenishmentPolicyAdapter(TempDirectories.DorvetecModel y, string z) : base(y, z) { }

        public IReplenishmentPolicy GetReplenishmentPolicy()
        {
            // The cast yields null if Ctu is not a DorvetecModel, so the call throws
            // NullReferenceException rather than InvalidCastException.
            return (this.Ctu as TempDirectories.DorvetecModel).a(this.Ctv);
        }

        [System.Runtime.CompilerServices.SpecialName]
        public Guid Identifier()
        {
            return (this.Ctu as TempDirectories.DorvetecModel).Bq();
        }

    }
}
