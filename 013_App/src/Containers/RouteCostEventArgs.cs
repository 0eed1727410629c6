/*
 * Event data holding two cost values fixed at construction: the uniqueVehicleNumber argument is
 * returned by PrimaryCost and the tokenId argument by SecondaryCost.
 */
using System;

namespace Containers
{
    internal class RouteCostEventArgs : EventArgs
    {
        private readonly double primaryCost;
        private readonly double secondaryCost;

        public RouteCostEventArgs(double uniqueVehicleNumber, double tokenId)
        {
            primaryCost = uniqueVehicleNumber;
            secondaryCost = tokenId;
        }

        public double PrimaryCost()
        {
            return primaryCost;
        }

        public double SecondaryCost()
        {
            return secondaryCost;
        }
    }
}
