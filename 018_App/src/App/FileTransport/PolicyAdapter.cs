/*
 * Adapts a PolicySource to the grid rule base, answering owner and identifier requests by casting
 * the base's Cou back to PolicySource.
 */
using System;
using Domain;
using GalteZa.Extensions;

namespace App.FileTransport
{
    internal class PolicyAdapter : Rules.GridRuleBase
    {
        internal PolicyAdapter(PolicySource v, string w) : base(v, w)
        {
        }

        public IReplenishmentPolicy GetOwner()
        {
            return (Cou as PolicySource).a(Cov);
        }

        public Guid GetIdentifier()
        {
            return (Cou as PolicySource).at();
        }
    }
}
